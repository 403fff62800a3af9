/*
 * Formats numbers with the current Localiser culture, picking a .NET custom format string from the
 * Format value. The culture decides the group and decimal separators, and the single-argument
 * overload uses grouped whole numbers.
 */
using System;
public class NumberFormatter
{
	public enum Format
	{
		SimpleNumberNoDecimal,
		SimpleNumberNoDecimalGrouped,
		DecimalNumber1Place,
		DecimalNumber1PlaceGrouped,
		DecimalNumber2Place,
		DecimalNumber2PlaceGrouped,
		DecimalNumber3Place,
		DecimalNumber3PlaceGrouped,
	}

	private const string c_simpleNumberNoDecimal = "0";
	private const string c_simpleNumberNoDecimalGrouped = "0,0";
	private const string c_decimalNumber1Place = "0.0";
	private const string c_decimalNumber1PlaceGrouped = "#,0.0";
	private const string c_decimalNumber2Place = "0.00";
	private const string c_decimalNumber2PlaceGrouped = "#,0.00";
	private const string c_decimalNumber3Place = "0.000";
	private const string c_decimalNumber3PlaceGrouped = "#,0.000";

	/// <summary>
	/// Only the grouped whole-number case looks at the value. "0,0" needs at least two digits, so 5
	/// would print as "05"; values between -10 and 10 therefore use "0", while 12345 prints as
	/// "12,345" with comma grouping. SimpleNumberNoDecimal and any unlisted value fall to the
	/// default "0".
	/// </summary>
	private static string GetNumberFormatString<T>(T number, Format format) where T : System.IFormattable
	{
		switch (format)
		{
			case Format.SimpleNumberNoDecimalGrouped:
			{
				// Convert.ToInt64 rounds fractional values, so 9.6 becomes 10 and takes the
				// grouped format.
				long num = Convert.ToInt64(number);
				bool isLessThanTen = (num < 10 && num > -10);

				return isLessThanTen ? c_simpleNumberNoDecimal : c_simpleNumberNoDecimalGrouped;
			}
			case Format.DecimalNumber1Place:
			{
				return c_decimalNumber1Place;
			}
			case Format.DecimalNumber1PlaceGrouped:
			{
				return c_decimalNumber1PlaceGrouped;
			}
			case Format.DecimalNumber2Place:
			{
				return c_decimalNumber2Place;
			}
			case Format.DecimalNumber2PlaceGrouped:
			{
				return c_decimalNumber2PlaceGrouped;
			}
			case Format.DecimalNumber3Place:
			{
				return c_decimalNumber3Place;
			}
			case Format.DecimalNumber3PlaceGrouped:
			{
				return c_decimalNumber3PlaceGrouped;
			}
			default:
			{
				return c_simpleNumberNoDecimal;
			}
		}
	}

	/// <summary>
	/// Decimal formats round to their place count, e.g. 2.345 with DecimalNumber1Place gives "2.3".
	/// </summary>
	public static string GetCultureFormattedNumber<T>(T number, Format format) where T : System.IFormattable
	{
		return number.ToString(GetNumberFormatString(number, format), Localiser.Instance.CurrentCulture);
	}

	public static string GetCultureFormattedNumber<T>(T number) where T : System.IFormattable
	{
		return GetCultureFormattedNumber(number, Format.SimpleNumberNoDecimalGrouped);
	}
}
