using System;

public static class SystemUtils
{
    /// <summary>
    /// The input is the server clock's Unix seconds.
    /// </summary>
    public static DateTime ConvertFromPSTSecondsToUTCTicks(uint seconds)
    {
        return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
    }
}
