/*
 * Converts floats to text with a dot as the decimal mark and parses text that uses either a dot or
 * a comma. It also escapes tabs and line breaks with backslashes.
 */
using System;
using System.Globalization;

public static class ExtensionTools
{
    private const NumberStyles c_FloatStyles = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign;

    private static readonly CultureInfo c_EnglishCulture = CultureInfo.GetCultureInfo("EN-US");

    public static string ToEnglishString(this float FloatValue)
    {
        // Formats with the current culture, then turns any comma into a dot, so 1,5 comes out as
        // 1.5.
        return FloatValue.ToString().Replace(',', '.');
    }

    public static bool ToFloat(this string StringValue, out float FloatValue)
    {
        return float.TryParse(StringValue.Replace(',', '.'), c_FloatStyles, c_EnglishCulture, out FloatValue);
    }

    public static float FromEnglishString(this string StringValue, float DefaultValue)
    {
        float Value;
        if (float.TryParse(StringValue.Replace(',', '.'), c_FloatStyles, c_EnglishCulture, out Value)) return Value;
        return DefaultValue;
    }

    public static string ToEscapedString(this string StringValue)
    {
        // Backslashes are doubled before the other escapes are added. CRLF, LF and CR all become
        // the same \n escape.
        return StringValue.Replace("\\", "\\\\").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n").Replace("\t", "\\t");
    }

    public static string FromEscapedString(this string StringValue)
    {
        return StringValue.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
    }
}
