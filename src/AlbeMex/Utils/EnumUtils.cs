using System;
using System.ComponentModel;
using System.Reflection;

namespace AlbeMex.Utils;

public static class EnumUtils
{
    public static string GetDescription(this Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        // Falls back to the member name when there is no Description.
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }

    /// <summary>
    /// Matching ignores case. No match returns default(T), the value 0.
    /// </summary>
    public static T GetEnumFromDescription<T>(string description) where T : struct, Enum
    {
        foreach (var value in Enum.GetValues<T>())
        {
            if (string.Equals(value.GetDescription(), description, StringComparison.OrdinalIgnoreCase))
            {
                return value;
            }
        }

        return default;
    }
}
