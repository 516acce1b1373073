/*
 * JSON body carrying one coupon number, which defaults to an empty string.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class CouponReceiveRequestModel
{
    [JsonProperty("coupon_no")]
    public string CouponNo { get; set; } = string.Empty;
}
