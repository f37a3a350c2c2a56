/*
 * Converts DateTime values to DateTimeOffset and formats offsets as second- or
 * millisecond-precision UTC strings ending in Z.
 */
namespace Jalsavo.SeltaVex.Helpers;

public static class DateTimeHelper
{
    public static DateTimeOffset ConvertToDateTimeOffset(this DateTime dateTime)
    {
        if (dateTime.Kind == DateTimeKind.Utc)
        {
            return new DateTimeOffset(dateTime);
        }

        // Local and Unspecified kinds are both treated as local time, so the offset comes from the
        // machine's time zone.
        return new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Local));
    }

    public static string ToUtcString(this DateTimeOffset dateTimeOffset)
    {
        // Converting first makes the literal Z correct, e.g. 10:00+02:00 prints as 08:00:00Z.
        return dateTimeOffset.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
    }

    public static string ToUtcStringWithMilliseconds(this DateTimeOffset dateTimeOffset)
    {
        return dateTimeOffset.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
    }
}
