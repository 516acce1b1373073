/*
 * Maps a summary purpose entry from JSON and turns it into display text. ToString looks the alias
 * up among six known keys. On a match, it builds the text with StringHelper.FormatWithSupplement
 * from the abbreviation and full resource strings; for any other alias it falls back to the Name
 * read from JSON.
 */
using AlbeMex.Utils;
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryPurposeModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("alias")]
        public string Alias { get; set; } = string.Empty;


        public override string ToString()
        {
            return GetValue(Alias) ?? Name;
        }

        /// <summary>
        /// Returns null for unmatched aliases so that the ?? in ToString picks Name. For example,
        /// alias "common.personal_notes" uses the personal notes resources, while "other" yields
        /// Name. Matching is exact and case-sensitive.
        /// </summary>
        private static string? GetValue(string alias)
        {
            return alias switch
            {
                "common.meeting_minutes" => StringHelper.FormatWithSupplement(Assets.Resources.CommonMeetingMinutesAbbr, Assets.Resources.CommonMeetingMinutes),
                "common.business_development" => StringHelper.FormatWithSupplement(Assets.Resources.CommonBusinessDevelopmentAbbr, Assets.Resources.CommonBusinessDevelopment),
                "common.requirement_meetings" => StringHelper.FormatWithSupplement(Assets.Resources.CommonRequirementMeetingsAbbr, Assets.Resources.CommonRequirementMeetings),
                "common.interview_records" => StringHelper.FormatWithSupplement(Assets.Resources.CommonInterviewRecordsAbbr, Assets.Resources.CommonInterviewRecords),
                "common.personal_notes" => StringHelper.FormatWithSupplement(Assets.Resources.CommonPersonalNotesAbbr, Assets.Resources.CommonPersonalNotes),
                "common.interview_evaluation_meeting" => StringHelper.FormatWithSupplement(Assets.Resources.CommonInterviewEvaluationMeetingAbbr, Assets.Resources.CommonInterviewEvaluationMeeting),
                _ => null,
            };
        }
    }
}
