/*
 * Converts a duration in seconds into a display value and unit: whole minutes below one hour,
 * hours above it.
 */
using AlbeMex.Models;
using System;

namespace AlbeMex.Utils
{
    public static class TimeUtil
    {
        public static TimeValue SecondsToHours(int seconds)
        {
            //hand case about seconds less than 1h
            if (seconds < 3600)
            {
                // Partial minutes round up, so 61 s gives 2 min.
                var minutes = Math.Ceiling((double)seconds / 60);
                return new TimeValue
                {
                    Value = minutes.ToString("N0"),
                    Unit = Assets.Resources.CommonUnitMin,
                };
            }

            // 5500 s gives about 1.53 h, which N0 formats as 2.
            var hours = seconds / 3600.0;
            return new TimeValue
            {
                Value = hours.ToString("N0"),
                Unit = Assets.Resources.CommonUnitH,
            };
        }
    }
}
