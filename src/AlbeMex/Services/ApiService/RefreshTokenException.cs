using System;

namespace AlbeMex.Services.ApiService;

/// <summary>
/// The refresh token was refused: the user must log in again.
/// </summary>
public class RefreshTokenException : Exception
{
    /// <summary>
    /// Thrown by RefreshTokenAsync when the refresh response carries no access token.
    /// </summary>
    public RefreshTokenException(string message) : base(message)
    {
    }
}
