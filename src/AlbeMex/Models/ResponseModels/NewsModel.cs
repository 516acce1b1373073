/*
 * Wraps a page of NewsItemModel entries with a total count; Data is null when absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.ResponseModels
{
    public class NewsModel
    {
        [JsonProperty("data")]
        public IEnumerable<NewsItemModel>? Data { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }
    }
}
