/*
 * A server response about app versions and maintenance, bound by Newtonsoft.Json from snake_case
 * keys. The maintenance times are nullable, so absent or null values stay null, while the strings
 * default to empty.
 */
using System;
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels;

public class AppVersionModel
{
    [JsonProperty("maint_code")] public string MaintenanceCode { get; set; } = string.Empty;
    [JsonProperty("version_mandatory")] public string VersionMandatory { get; set; } = string.Empty;
    [JsonProperty("version_recommend")] public string VersionRecommend { get; set; } = string.Empty;
    [JsonProperty("maint_start_time")] public DateTime? MaintenanceStartTime { get; set; }
    [JsonProperty("maint_end_time")] public DateTime? MaintenanceEndTime { get; set; }
    [JsonProperty("is_maintenance")] public bool IsMaintenance { get; set; }
}
