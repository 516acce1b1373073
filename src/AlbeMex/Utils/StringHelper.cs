/*
 * String utilities: a hex hash of the current time, culture-aware parenthesized supplements, and
 * generated meeting titles.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AlbeMex.Assets;

namespace AlbeMex.Utils;

public static class StringHelper
{
    public static string TimestampHash()
    {
        // SHA-256 of the current UTC time's binary form gives 32 bytes, written as 64 lowercase
        // hex characters.
        byte[] hashed = SHA256.HashData(BitConverter.GetBytes(DateTime.UtcNow.ToBinary()));
        var stringBuilder = new StringBuilder();

        foreach (var b in hashed)
        {
            stringBuilder.Append(b.ToString("x2"));
        }

        return stringBuilder.ToString();
    }

    public static string FormatWithSupplement(this string str, string supplement)
    {
        if (str == supplement)
        {
            return str;
        }
        
        // en-US gets a space and ASCII parentheses, while any other culture, or none set, gets
        // full-width parentheses with no space.
        if (Resources.Culture?.Name == "en-US")
        {
            return $"{str} ({supplement})";
        }
        
        return $"{str}（{supplement}）";
    }

    public static string CreateMeetingTitle()
    {
        string date = DateTime.UtcNow.ToString("yyyy-MM-dd");
        // The random file name is eight characters, a dot and three more; with the dot removed,
        // its first six characters form the suffix.
        string nameSuffix = Path.GetRandomFileName().Replace(".", "")[..6];
        return $"Meeting_Record_{date}_{nameSuffix}";
    }
}
