// Game code missing from the first commit: time stamps (seconds since 1970 UTC) and local dates.
using System;

/// <summary>
/// Real time from the device clock; the "stable" time adds the offset to the server's clock
/// learnt at login (SyncServerTime).
/// </summary>
public static class ZTimeUtils
{
    public static readonly DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static long s_serverOffset;

    /// <summary>
    /// The server's time now (seconds): later stable times follow the server's clock.
    /// </summary>
    public static void SyncServerTime(long serverTime)
    {
        s_serverOffset = serverTime - GetLocalNowTime();
    }

    /// <summary>
    /// The device's time now, in seconds.
    /// </summary>
    public static long GetLocalNowTime()
    {
        return LocalTimeToTimeStamp(DateTime.UtcNow);
    }

    /// <summary>
    /// The time now on the server's clock, in seconds.
    /// </summary>
    public static long GetLocalStableTime()
    {
        return GetLocalNowTime() + s_serverOffset;
    }

    public static long StableServerTime
    {
        get { return GetLocalStableTime(); }
    }

    public static long LocalTimeToTimeStamp(DateTime time)
    {
        return (long)(time.ToUniversalTime() - epochStart).TotalSeconds;
    }

    public static DateTime TimeStampToLocalTime(long timeStamp)
    {
        return epochStart.AddSeconds(timeStamp).ToLocalTime();
    }

    /// <summary>
    /// The date as yyyyMMdd, e.g. 20240131.
    /// </summary>
    public static int TimeToDateInt(DateTime time)
    {
        return time.Year * 10000 + time.Month * 100 + time.Day;
    }

    /// <summary>
    /// The local time now on the server's clock: its date changes at local midnight (day refresh).
    /// </summary>
    public static DateTime GetNormalRefreshTime()
    {
        return TimeStampToLocalTime(StableServerTime);
    }
}
