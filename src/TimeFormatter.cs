/*
 * Builds time strings. Localised format strings use the placeholders {S}, {M}, {H}, {D} and {W},
 * which are rewritten to positional indices before string.Format. Race and countdown times use
 * fixed minute and second patterns instead.
 */
using System;

public class TimeFormatter
{
	public enum TimeFormatPositions
	{
		Seconds,
		Minutes,
		Hours,
		Days,
		Weeks,
		Count,
	}

	private const string c_hoursMinutesSeconds = "id_time_hh_mm_ss";

	public static string DefaultRaceTime = "--:--.---";
	public static string DefaultCountdown = "--:--";

	/// <summary>
	/// Each placeholder is the first letter of a position name and maps to its index, e.g.
	/// "{M}:{S}" becomes "{1}:{0}"; the loop bound leaves out Count.
	/// </summary>
	private static string MapFormattingPositions(string originalFormat)
	{
		string newFormat = originalFormat;

		for (int i = 0; i < (int)TimeFormatPositions.Count; i++)
		{
			char positionChar = ((TimeFormatPositions)i).ToString()[0];
			newFormat = newFormat.Replace("{" + positionChar + "}", "{" + i + "}");
		}
		return newFormat;
	}

	/// <summary>
	/// Picks the largest nonzero unit: 9 days gives "W", 3 hours "H", and a zero span "S".
	/// </summary>
	private static string CalculateCorrectTimeSuffix(TimeSpan time)
	{
		string suffix = "S";

		if (time.Days >= 7)
		{
			suffix = "W";
		}
		else if (time.Days > 0)
		{
			suffix = "D";
		}
		else if (time.Hours > 0)
		{
			suffix = "H";
		}
		else if (time.Minutes > 0)
		{
			suffix = "M";
		}

		return suffix;
	}

	public static string GetMostAppropriateTimeString(string formatString, System.TimeSpan time)
	{
		string finalkey = formatString + CalculateCorrectTimeSuffix(time);

		return GetTimeString(finalkey, time, false);
	}


	static public string GetHoursMinutesSeconds(TimeSpan timeSpan)
	{
		return GetTimeString(c_hoursMinutesSeconds, timeSpan, true);
	}

	public static string GetTimeString(string formatString, System.TimeSpan timeSpan, bool totalHours)
	{
		string s = Localiser.Instance.GetString(formatString);

		s = MapFormattingPositions(s);

		// Only three arguments are passed here, so the string may use only {S}, {M} and {H}. {H}
		// gets whole total hours, so 1 day and 2 hours shows 26.
		if (totalHours)
		{
			s = string.Format(s, timeSpan.Seconds,
									timeSpan.Minutes,
									Math.Floor(timeSpan.TotalHours));
		}
		else
		{
			// Splits days into weeks and leftover days, e.g. 10 days gives 1 week and 3 days.
			int weeks = timeSpan.Days / 7;
			int days = timeSpan.Days - (weeks * 7);
			s = string.Format(s, timeSpan.Seconds,
							timeSpan.Minutes,
							timeSpan.Hours,
							days,
							weeks);
		}
		return s;
	}

	public static string FormatRaceTime(float milliseconds)
	{
		if (milliseconds < 0.0f)
		{
			return DefaultRaceTime;
		}
		else
		{
			// The cast applies before the division: 83456.7 ms gives 1 minute, 83 - 60 = 23
			// seconds and 456, so "01:23.456".
			int minutes = (int)milliseconds / 60000;
			int seconds = (int)(milliseconds / 1000.0f) - minutes * 60;
			int fractions = (int)(milliseconds % 1000.0f);

			return StringExtensions.GarbageFreeStringBuilder.Format("{0:00}:{1:00}.{2:000}", minutes, seconds, fractions);
		}
	}

	public static string FormatCountdownTime(float milliseconds)
	{
		if (milliseconds < 0.0f)
		{
			return DefaultCountdown;
		}
		else
		{
			int minutes = (int)milliseconds / 60000;
			int seconds = (int)(milliseconds / 1000.0f) - minutes * 60;

			return StringExtensions.GarbageFreeStringBuilder.Format("{0:00}:{1:00}", minutes, seconds);
		}
	}
}
