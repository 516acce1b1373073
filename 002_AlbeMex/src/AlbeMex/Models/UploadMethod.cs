namespace AlbeMex.Models.RequestModels;

public enum UploadMethod
{
    Batch,
    Stream,
    Bidirectional,
}
