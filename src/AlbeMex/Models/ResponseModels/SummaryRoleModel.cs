/*
 * Maps a summary role entry from JSON and builds its display text the same way SummaryPurposeModel
 * does, over fourteen role aliases. ToString asks GetValue for a formatted label and falls back to
 * Name when GetValue returns null. The abbreviation resources here are the ones
 * SummaryModel.GetRole returns for ids 1 to 14, here combined with the matching full-name
 * resources.
 */
using AlbeMex.Utils;
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryRoleModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("alias")]
        public string Alias { get; set; } = string.Empty;

        /// <summary>
        /// If Alias is empty or unknown, the result is Name unchanged, which is an empty string
        /// when the JSON gave no name.
        /// </summary>
        public override string ToString()
        {
            return GetValue(Alias) ?? Name;
        }

        /// <summary>
        /// Each arm pairs an abbreviation resource with its full-name resource and passes both to
        /// StringHelper.FormatWithSupplement. For example, "common.it_manager" uses
        /// CommonItManagerAbbr and CommonItManager. The match is exact and case-sensitive, so
        /// "Common.IT_Manager" gets null and ToString falls back to Name.
        /// </summary>
        private static string? GetValue(string alias)
        {
            return alias switch
            {
                "common.meeting_assistant" => StringHelper.FormatWithSupplement(Assets.Resources.CommonMeetingAssistantAbbr, Assets.Resources.CommonMeetingAssistant),
                "common.sales_representative" => StringHelper.FormatWithSupplement(Assets.Resources.CommonSalesRepresentativeAbbr, Assets.Resources.CommonSalesRepresentative),
                "common.product_manager" => StringHelper.FormatWithSupplement(Assets.Resources.CommonProductManagerAbbr, Assets.Resources.CommonProductManager),
                "common.project_manager" => StringHelper.FormatWithSupplement(Assets.Resources.CommonProjectManagerAbbr, Assets.Resources.CommonProjectManager),
                "common.administrative_staff" => StringHelper.FormatWithSupplement(Assets.Resources.CommonAdministrativeStaffAbbr, Assets.Resources.CommonAdministrativeStaff),
                "common.marketing_specialist" => StringHelper.FormatWithSupplement(Assets.Resources.CommonMarketingSpecialistAbbr, Assets.Resources.CommonMarketingSpecialist),
                "common.human_resources" => StringHelper.FormatWithSupplement(Assets.Resources.CommonHumanResourcesAbbr, Assets.Resources.CommonHumanResources),
                "common.sales_manager" => StringHelper.FormatWithSupplement(Assets.Resources.CommonSalesManagerAbbr, Assets.Resources.CommonSalesManager),
                "common.researcher" => StringHelper.FormatWithSupplement(Assets.Resources.CommonResearcherAbbr, Assets.Resources.CommonResearcher),
                "common.journalist" => StringHelper.FormatWithSupplement(Assets.Resources.CommonJournalistAbbr, Assets.Resources.CommonJournalist),
                "common.operations_manager" => StringHelper.FormatWithSupplement(Assets.Resources.CommonOperationsManagerAbbr, Assets.Resources.CommonOperationsManager),
                "common.legal_advisor" => StringHelper.FormatWithSupplement(Assets.Resources.CommonLegalAdvisorAbbr, Assets.Resources.CommonLegalAdvisor),
                "common.financial_manager" => StringHelper.FormatWithSupplement(Assets.Resources.CommonFinancialManagerAbbr, Assets.Resources.CommonFinancialManager),
                "common.it_manager" => StringHelper.FormatWithSupplement(Assets.Resources.CommonItManagerAbbr, Assets.Resources.CommonItManager),
                _ => null,
            };
        }
    }
}
