/*
 * Builds localized duration strings from a TimeSpan. TimeStringForSeconds takes a run of day,
 * hour, minute and second components, starting at the largest non-zero one, and labels each with a
 * localization term. TimeAgo reduces that output to its single largest unit for "ago" texts. Every
 * label goes through Text, which falls back to a built-in English string when the term yields
 * nothing.
 */
using System;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Countdown and "time ago" texts for the menus.
    /// </summary>
    public static class UIStringUtils
    {
        /// <summary>
        /// With twoUnitsOnly, only the two largest non-zero units are shown ("2d 5h", "3m 10s");
        /// with shortUnits the unit names are single letters.
        /// </summary>
        public static string TimeStringForSeconds(TimeSpan time, bool twoUnitsOnly, bool shortUnits)
        {
            // Negative spans, such as a deadline already passed, are shown as zero.
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }

            // Components, not totals, so fractional seconds are dropped. For example, 1 day 2
            // hours 3 minutes gives 1, 2, 3, 0.
            int[] values = { time.Days, time.Hours, time.Minutes, time.Seconds };
            string[] terms = shortUnits
                ? new[] { "DaysShort", "HoursShort", "MinutesShort", "SecondsShort" }
                : new[] { "Days", "Hours", "Minutes", "Seconds" };
            string[] fallbacks = shortUnits
                ? new[] { "d", "h", "m", "s" }
                : new[] { " days", " hours", " minutes", " seconds" };

            int first = 0;
            // Stops at the seconds slot, so a zero span still prints "0s" rather than an empty
            // string.
            while (first < values.Length - 1 && values[first] == 0)
            {
                first++;
            }
            // For example, 2 d 0 h 5 m 0 s with twoUnitsOnly gives first 0 and last 1. The zero
            // hours are skipped below, so the result is just "2d". Without twoUnitsOnly it is "2d
            // 0h 5m 0s".
            int last = twoUnitsOnly ? Math.Min(first + 1, values.Length - 1) : values.Length - 1;

            string result = string.Empty;
            for (int i = first; i <= last; i++)
            {
                if (i > first && values[i] == 0 && twoUnitsOnly)
                {
                    continue;
                }
                if (result.Length > 0)
                {
                    result += " ";
                }
                // The label is appended straight after the number. The short fallback "d" gives
                // "2d" and the long fallback " days" gives "2 days".
                result += values[i] + Unit(terms[i], fallbacks[i]);
            }
            return result;
        }

        public static string TimeAgo(DateTime time)
        {
            // Compared against a UTC clock, so time is expected in UTC.
            DateTime now = GameMaster.instance != null ? GameMaster.instance.ClientTimeUTC() : DateTime.UtcNow;
            TimeSpan elapsed = now - time;
            if (elapsed < TimeSpan.FromMinutes(1))
            {
                return Text("JustNow", "just now");
            }
            // Only the first token of the short two-unit string is kept. For example, 3 h 20 m
            // elapsed gives "3h", which is formatted as "3h ago".
            return string.Format(Text("TimeAgo", "{0} ago"), TimeStringForSeconds(elapsed, true, true).Split(' ')[0]);
        }

        static string Unit(string term, string fallback)
        {
            return Text(term, fallback);
        }

        /// <summary>
        /// The term's text, or fallback for a term that has none.
        /// </summary>
        public static string Text(string term, string fallback)
        {
            string text = ScriptLocalization.Get(term);
            // A null or empty translation counts as a missing term.
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }
}
