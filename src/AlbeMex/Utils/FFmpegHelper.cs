/*
 * Bridges FFmpeg's integer return codes to .NET: negative codes become an ApplicationException
 * carrying FFmpeg's own error text.
 */
using System;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace AlbeMex.Utils;

internal static class FFmpegHelper
{
    public static unsafe string AVStrError(int error)
    {
        const int bufferSize = 1024;
        var buffer = stackalloc byte[bufferSize];
        ffmpeg.av_strerror(error, buffer, bufferSize);
        return Marshal.PtrToStringAnsi((IntPtr)buffer)!;
    }

    /// <summary>
    /// Returns the code unchanged when it is non-negative, so a native call can be chained as
    /// call(...).ThrowExceptionIfError().
    /// </summary>
    public static int ThrowExceptionIfError(this int error)
    {
        if (error < 0) throw new ApplicationException(AVStrError(error));
        return error;
    }
}
