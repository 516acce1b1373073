/*
 * Holds two flags read from JSON; either one reads false when its key is absent.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class EligibilitiesModel
    {
        [JsonProperty("to_get_personal_studio")]
        public bool ToGetPersonalStudio { get; set; }

        [JsonProperty("to_create_workspace")]
        public bool ToCreateWorkspace { get; set; }
    }
}
