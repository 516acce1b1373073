using System.Threading.Tasks;

namespace AlbeMex.Utils;

/// <summary>
/// Loads the file at a path into a T.
/// </summary>
public interface IFileLoader<T>
{
    Task<T> LoadFileAsync(string filePath);
}
