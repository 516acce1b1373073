/*
 * Server file storage kinds; each Description attribute holds an uppercase, underscored name.
 */
using System.ComponentModel;

namespace AlbeMex.Models.RequestModels;

/// <summary>
/// 伺服器的檔案儲存類型。
/// </summary>
public enum StorageType
{
    [Description("AWS_S3")]
    AwsS3,

    [Description("AZURE_BLOB")]
    AzureBlob,
}
