/*
 * Maps quota figures from JSON: total, used and available amounts in seconds, a summary quota
 * count, a used member count, an owner flag and a name. It only stores these numbers and computes
 * nothing from them.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class QuotaModel
    {
        [JsonProperty("quota_seconds")]
        public int QuotaSeconds { get; set; }

        [JsonProperty("total_quota_seconds")]
        public int TotalQuotaSeconds { get; set; }

        [JsonProperty("total_summary_quota_count")]
        public int TotalSummaryQuotaCount { get; set; }

        [JsonProperty("used_seconds")]
        public int UsedSeconds { get; set; }

        [JsonProperty("used_member_count")]
        public int UsedMemberCount { get; set; }

        [JsonProperty("available_quota_seconds")]
        public int AvailableQuotaSeconds { get; set; }

        [JsonProperty("is_owner")]
        public bool IsOwner { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }
}
