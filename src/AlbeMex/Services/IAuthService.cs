using System.Threading.Tasks;

namespace AlbeMex.Services;

/// <summary>
/// FetchAllInfoAsync takes the installed UI culture name as given.
/// </summary>
public interface IAuthService
{
    bool IsInit { get; set; }

    bool CheckIsAuth();

    bool CheckIsInfoReady();

    Task FetchAllInfoAsync(string nameOfInstalledUICulture);
}
