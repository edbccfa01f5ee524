using System;

/// <summary>
/// Date helpers for the campaign's timeline.
/// </summary>
public static class DateTimeExtensions
{
	/// <summary>
	/// A date the given number of years and months after this one, moved on by a random number
	/// of days (0 to 27) and a random time of day, so dates made from the same start differ.
	/// </summary>
	public static DateTime RandomDateYearsAndMonthsInFuture(this DateTime date, int years, int months)
	{
		return RandomiseWithinMonth(date.AddYears(years).AddMonths(months));
	}

	/// <summary>
	/// A date the given number of months after this one, moved on by a random number of days
	/// (0 to 27) and a random time of day.
	/// </summary>
	public static DateTime RandomDateMonthsInFuture(this DateTime date, int months)
	{
		return RandomiseWithinMonth(date.AddMonths(months));
	}

	private static DateTime RandomiseWithinMonth(DateTime date)
	{
		int days = UnityEngine.Random.Range(0, 28);
		int minutes = UnityEngine.Random.Range(0, 24 * 60);
		return date.AddDays(days).AddMinutes(minutes);
	}
}
