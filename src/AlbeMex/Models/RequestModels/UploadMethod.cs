namespace AlbeMex.Models.RequestModels;

public enum UploadMethod
{
    /// <summary>
    /// The values are 0, 1 and 2. File shares 2 with Bidirectional, so the two compare equal.
    /// </summary>
    Batch,
    Stream,
    Bidirectional,

    /// <summary>
    /// The bilingual (stream-bidi) meeting: same as Bidirectional.
    /// </summary>
    File = Bidirectional,
}
