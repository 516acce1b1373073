/*
 * One plan tier: its localized name, its badge image name without the .png extension, and its
 * numeric level. All three are fixed at construction.
 */
namespace AlbeMex.Models;

public class PlanType
{
    public PlanType(string name, string imageName, int level)
    {
        Name = name;
        ImageName = imageName;
        Level = level;
    }

    public string Name { get; init; }
    public string ImageName { get; init; }
    public int Level { get; init; }
}
