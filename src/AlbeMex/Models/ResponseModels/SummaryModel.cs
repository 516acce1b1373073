/*
 * Adds summary JSON fields to the shared meeting fields and turns the numeric role and purpose ids
 * into short labels from Assets.Resources. GetRole and GetPurpose read SummaryRoleId and
 * SummaryPurposeId and return the matching abbreviation resource. Either returns an empty string
 * for a null or unknown id. IsFocused raises PropertyChanged through the base class helper.
 */
using AlbeMex.Assets;
using AlbeMex.Utils;
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryModel : MeetingModelBase
    {
        private bool _isFocused;

        [JsonProperty("file_id")]
        public int? FileId { get; set; }

        [JsonProperty("feedback_sentiment")]
        public bool? FeedbackSentiment { get; set; }

        [JsonProperty("feedback_comment")]
        public string? FeedbackComment { get; set; }

        [JsonProperty("is_pinned")]
        public bool IsPinned { get; set; }

        [JsonProperty("summary_role_id")]
        public int? SummaryRoleId { get; set; }

        [JsonProperty("summary_purpose_id")]
        public int? SummaryPurposeId { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;

        [JsonProperty("template_name")]
        public string TemplateName { get; set; }

        public int VersionNumber { get; set; } = 0;

        public bool IsFocused
        {
            get => _isFocused;
            // Raises the event on every assignment, even when the value does not change.
            set
            {
                _isFocused = value;
                OnPropertyChanged(nameof(IsFocused));
            }
        }

        /// <summary>
        /// Maps ids 1 to 14 to abbreviation resources. For example, SummaryRoleId 3 returns
        /// CommonProductManagerAbbr, while null or 15 falls to the discard arm and returns an empty
        /// string. SummaryRoleModel uses the same abbreviations, paired with full names.
        /// </summary>
        public string GetRole()
        {
            return this.SummaryRoleId switch
            {
                1 => Resources.CommonMeetingAssistantAbbr,
                2 => Resources.CommonSalesRepresentativeAbbr,
                3 => Resources.CommonProductManagerAbbr,
                4 => Resources.CommonProjectManagerAbbr,
                5 => Resources.CommonAdministrativeStaffAbbr,
                6 => Resources.CommonMarketingSpecialistAbbr,
                7 => Resources.CommonHumanResourcesAbbr,
                8 => Resources.CommonSalesManagerAbbr,
                9 => Resources.CommonResearcherAbbr,
                10 => Resources.CommonJournalistAbbr,
                11 => Resources.CommonOperationsManagerAbbr,
                12 => Resources.CommonLegalAdvisorAbbr,
                13 => Resources.CommonFinancialManagerAbbr,
                14 => Resources.CommonItManagerAbbr,
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Uses the same scheme for ids 1 to 6, so SummaryPurposeId 5 gives CommonPersonalNotesAbbr
        /// and anything else gives an empty string.
        /// </summary>
        public string GetPurpose()
        {
            return this.SummaryPurposeId switch
            {
                1 => Resources.CommonMeetingMinutesAbbr,
                2 => Resources.CommonBusinessDevelopmentAbbr,
                3 => Resources.CommonRequirementMeetingsAbbr,
                4 => Resources.CommonInterviewRecordsAbbr,
                5 => Resources.CommonPersonalNotesAbbr,
                6 => Resources.CommonInterviewEvaluationMeetingAbbr,
                _ => string.Empty,
            };
        }
    }
}
