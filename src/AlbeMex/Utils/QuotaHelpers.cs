/*
 * Formats remaining quota seconds into localized "remaining" text and splits that text around its
 * number so the number can be shown separately. Under one hour the amount is in minutes, otherwise
 * in hours, both rounded to two decimals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AlbeMex.Assets;

namespace AlbeMex.Utils;

public static partial class QuotaHelpers
{
    public static List<string> GetQuotaContents(int availableQuotaSeconds)
    {
        string quotaContent = GetQuotaContent(availableQuotaSeconds);

        // The first number match is the split point: if the text were "Remaining 30 minutes",
        // splitting gives ["Remaining ", " minutes"], and the insert yields ["Remaining ", "30", "
        // minutes"].
        string quota = QuotaRegex().Match(quotaContent).Groups["quota"].Value;
        var quotaContents = quotaContent.Split(quota).ToList();
        quotaContents.Insert(1, quota);

        return quotaContents;
    }

    public static string GetQuotaContent(int availableQuotaSeconds)
    {
        (decimal normalizedQuota, string unit) = GetNormalizedQuotaAndUnit(availableQuotaSeconds);
        return string.Format(Resources.CommonQuotaRemaining, normalizedQuota, unit);
    }

    private static (decimal Quota, string Unit) GetNormalizedQuotaAndUnit(int availableQuotaSeconds)
    {
        // 5400 s is 1.5 hours and is shown in hours, while 1800 s is 0.5 hours, so it becomes 30
        // minutes.
        decimal availableQuotaHours = (decimal)availableQuotaSeconds / 3600;

        if (availableQuotaHours < 1)
        {
            return (decimal.Round((decimal)availableQuotaSeconds / 60, 2), Resources.CommonQuotaUnitOfMinute);
        }

        return (decimal.Round(availableQuotaHours, 2), Resources.CommonQuotaUnitOfHour);
    }

    [GeneratedRegex(@"(?<quota>\d+(.\d+)?)")]
    public static partial Regex QuotaRegex();
}
