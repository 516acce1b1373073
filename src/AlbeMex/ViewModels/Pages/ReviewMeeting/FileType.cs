namespace AlbeMex.ViewModels.Pages.ReviewMeeting;

/// <summary>
/// The member name becomes the local file's base name in DownloadFileAsync. For example, Audio with
/// a link ending in ".m4a" gives "Audio.m4a", so renaming a member changes that file name.
/// </summary>
public enum FileType
{
    Audio,
    Transcript,
    Summary,
    Translation,
}
