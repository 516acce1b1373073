using System.Threading.Tasks;

namespace AlbeMex.Utils.FileLoaders;

/// <summary>
/// Audio file check plus length in seconds.
/// </summary>
public interface IAudioFileReader
{
    Task<string> LoadFileAsync(string filePath);

    double GetTotalSeconds(string fileName);
}
