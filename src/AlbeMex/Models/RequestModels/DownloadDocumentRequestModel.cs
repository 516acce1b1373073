/*
 * JSON body describing a document to download: record id, creation time, file type, download type
 * and file name.
 */
using Newtonsoft.Json;
using System;

namespace AlbeMex.Models.RequestModels;

public class DownloadDocumentRequestModel
{
    [JsonProperty("id")]
    public int Id { get; set; }

    /// <summary>
    /// Written in Newtonsoft's default ISO date format; it holds DateTime.MinValue when never set.
    /// </summary>
    [JsonProperty("create_at")]
    public DateTime CreateAt { get; set; }

    [JsonProperty("fileType")]
    public string FileType { get; set; } = string.Empty;

    [JsonProperty("downloadType")]
    public string DownloadType { get; set; } = string.Empty;

    [JsonProperty("filename")]
    public string FileName { get; set; } = string.Empty;
}
