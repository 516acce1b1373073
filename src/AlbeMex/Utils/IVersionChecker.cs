using System.Threading.Tasks;

namespace AlbeMex.Utils;

/// <summary>
/// Checks the app version asynchronously.
/// </summary>
public interface IVersionChecker
{
    Task<bool> CheckAppVersionAsync();
}
