/*
 * JSON body holding one URI to submit; it is null when unset.
 */
using Newtonsoft.Json;
using System;

namespace AlbeMex.Models.RequestModels
{
    public class ReurlRequestModel
    {
        [JsonProperty("uri")]
        public Uri? Uri { get; set; }

    }
}
