/*
 * A time amount as text plus a unit. Value defaults to "-1" and Unit to the CommonUnitH resource.
 */
using AlbeMex.Assets;

namespace AlbeMex.Models;

public class TimeValue
{
    public string Value { get; set; } = "-1";
    public string Unit { get; set; } = AlbeMex.Assets.Resources.CommonUnitH;
}
