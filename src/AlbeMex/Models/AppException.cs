/*
 * An exception that carries an ErrorCode along with its message. The second constructor also keeps
 * the causing exception as InnerException.
 */
using System;

namespace AlbeMex.Models;

public class AppException : Exception
{
    public ErrorCode Code { get; private set; }

    public AppException(string message, ErrorCode code) : base(message)
    {
        Code = code;
    }

    public AppException(string message, ErrorCode code, Exception inner) : base(message, inner)
    {
        Code = code;
    }
}
