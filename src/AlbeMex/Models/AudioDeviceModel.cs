/*
 * Describes one audio device. Index stays -1 until it is assigned, and Name can only be set from
 * within the assembly.
 */
namespace AlbeMex.Models;

public class AudioDeviceModel
{
    public int Index { get; set; } = -1;
    public string Name { get; internal set; } = string.Empty;
    public bool IsOutputDevice { get; set; }
    public bool IsDefaultDevice { get; set; }
}
