/*
 * Holds the total and used counts of a summary template quota; both read zero when their keys are
 * absent.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryTemplateQuotaModel
    {
        [JsonProperty("total_summary_template_quota_count")]
        public int TotalSummaryTemplateQuotaCount { get; set; }

        [JsonProperty("used_summary_template_quota_count")]
        public int UsedSummaryTemplateQuotaCount { get; set; }
    }
}
