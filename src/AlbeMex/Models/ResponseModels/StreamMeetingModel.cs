/*
 * Maps a JSON reply carrying an offer: session description text in SDP, its type string and a list
 * of ICE servers. Each server has a urls string and an optional username and credential.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.ResponseModels
{
    public class StreamMeetingModel
    {
        [JsonProperty("offer")]
        public OfferModel? Offer { get; set; }

        public class OfferModel
        {
            [JsonProperty("ice_servers")]
            public IEnumerable<IceServerModel>? IceServers { get; set; }

            [JsonProperty("sdp")]
            public string SDP { get; set; } = string.Empty;

            [JsonProperty("type")]
            public string Type { get; set; } = string.Empty;

            public class IceServerModel
            {
                [JsonProperty("urls")]
                public string Urls { get; set; } = string.Empty;

                [JsonProperty("username")]
                public string? UserName { get; set; }

                [JsonProperty("credential")]
                public string? Credential { get; set; }

                /// <summary>
                /// Its JSON key is camelCase, unlike the snake_case keys elsewhere, and it defaults
                /// to an empty string when absent.
                /// </summary>
                [JsonProperty("credentialType")]
                public string CredentialType { get; set; } = string.Empty;
            }
        }
    }
}
