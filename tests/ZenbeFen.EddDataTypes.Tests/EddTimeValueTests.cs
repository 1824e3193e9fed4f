/*
 * Checks the EDD TIME_VALUE type in its three subtypes. Formatted is a time of day held as UInt32
 * in 1/32000 s and written with strftime-style specifiers such as %I, %M, %p and %T. Scaled is a
 * float written with printf-style formats. WithDate is an Int64 count of 1/32000 s from an epoch
 * chosen by the settings. Tests fix the current culture first because the produced and parsed text
 * depends on it. The constructor picks the subtype from the runtime type or the content of its
 * argument.
 */
using System;
using System.Globalization;
using Xunit;
using ZenbeFen.EddDataTypes;

namespace ZenbeFen.EddDataTypes.Tests
{
	/// <summary>
	/// Tests of the TIME_VALUE type in its three subtypes
	/// </summary>
	public class EddTimeValueTests
	{
		/// <summary>
		/// 13:45:30 in 1/32000 s
		/// </summary>
		const uint _Afternoon = (13 * 3600 + 45 * 60 + 30) * 32000u;

		/// <summary>
		/// WithDate tests build their own settings to choose the epoch.
		/// </summary>
		static readonly EddVariableValueFormatSettings _Settings = EddVariableValueFormatSettings.Default;

		[Fact]
		public void Formatted_WritesAndReadsTwelveHourFormat()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			string text = new EddTimeValue(_Afternoon).ToString("%I:%M %p", _Settings);
			EddTimeValue parsed = EddTimeValue.Parse(text, EddTimeValue.TimeValueSubType.Formatted, "%I:%M %p", _Settings);

			Assert.Equal("01:45 PM", text);
			Assert.Equal(EddTimeValue.TimeValueSubType.Formatted, parsed.SubType);
			Assert.Equal(_Afternoon - 30 * 32000u, parsed.Value);
		}

		/// <summary>
		/// An empty format gives HH:MM:SS, and so does "xyz". %R drops the seconds, other
		/// characters are copied, and 5 minutes past midnight shows as 12 in 12-hour form.
		/// </summary>
		[Theory]
		[InlineData(_Afternoon, "", "13:45:30")]
		[InlineData(_Afternoon, "xyz", "13:45:30")]
		[InlineData(_Afternoon, "%R", "13:45")]
		[InlineData(_Afternoon, "%H.%M", "13.45")]
		[InlineData(5 * 60 * 32000u, "%I:%M %p", "12:05 AM")]
		public void Formatted_ToStringFormats(uint value, string format, string expected)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Assert.Equal(expected, new EddTimeValue(value).ToString(format, _Settings));
		}

		/// <summary>
		/// Parsing with an empty format reads HH:MM:SS. Text with a missing field, an hour of 25 or
		/// empty text returns null instead of throwing.
		/// </summary>
		[Theory]
		[InlineData("13:45:30", "", _Afternoon)]
		[InlineData("13:45", "%T", null)]
		[InlineData("25:00:00", "%T", null)]
		[InlineData("", "%T", null)]
		public void Formatted_ParseEmptyFormatMeansTimeAndMismatchGivesNull(string text, string format, uint? expected)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			EddTimeValue parsed = EddTimeValue.Parse(text, EddTimeValue.TimeValueSubType.Formatted, format, _Settings);

			Assert.Equal(expected, parsed == null ? null : (uint?)(UInt32)parsed.Value);
		}

		/// <summary>
		/// A lower-case or upper-case designator is accepted under both cultures and gives the
		/// afternoon value.
		/// </summary>
		[Theory]
		[InlineData("en-US", "01:45:30 pm")]
		[InlineData("en-GB", "01:45:30 PM")]
		public void Formatted_ParseIgnoresCaseOfPmDesignator(string culture, string text)
		{
			CultureInfo.CurrentCulture = new CultureInfo(culture);
			EddTimeValue parsed = EddTimeValue.Parse(text, EddTimeValue.TimeValueSubType.Formatted, "%I:%M:%S %p", _Settings);

			Assert.Equal(_Afternoon, parsed.Value);
		}

		/// <summary>
		/// The separator set on the culture is used both to write and to read %T.
		/// </summary>
		[Fact]
		public void Formatted_ParseReadsTheCultureTimeSeparator()
		{
			CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			culture.DateTimeFormat.TimeSeparator = ".";
			CultureInfo.CurrentCulture = culture;
			string text = new EddTimeValue(_Afternoon).ToString("%T", _Settings);
			EddTimeValue parsed = EddTimeValue.Parse(text, EddTimeValue.TimeValueSubType.Formatted, "%T", _Settings);

			Assert.Equal("13.45.30", text);
			Assert.Equal(_Afternoon, parsed.Value);
		}

		/// <summary>
		/// A boxed int takes the Formatted subtype and is kept as UInt32. 3600 × 32000 is one hour,
		/// which the formatless ToString shows as 01:00:00.
		/// </summary>
		[Fact]
		public void Formatted_IntIsStoredAsUInt32()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			EddTimeValue value = new EddTimeValue((object)(3600 * 32000));

			Assert.Equal(115200000u, value.Value);
			Assert.Equal("01:00:00", value.ToString());
		}

		/// <summary>
		/// Parsing the written Scaled text gives the float back.
		/// </summary>
		[Fact]
		public void Scaled_WritesAndReadsPrintfFormat()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			EddTimeValue value = new EddTimeValue(2.5f);
			string text = value.ToString("%.2f", _Settings);

			Assert.Equal("2.50", text);
			Assert.Equal(2.5f, EddTimeValue.Parse(text, EddTimeValue.TimeValueSubType.Scaled, null, _Settings).Value);
		}

		/// <summary>
		/// An empty format acts as %f with six decimals. + forces a sign, 0 pads to the width after
		/// the sign, - pads on the right, and a space stands in for a plus sign. This case expects
		/// %#.0f to give 3.0.
		/// </summary>
		[Theory]
		[InlineData(3.14159f, "", "3.141590")]
		[InlineData(3.14159f, "%+08.2f", "+0003.14")]
		[InlineData(-2.5f, "%08.2f", "-0002.50")]
		[InlineData(3.14159f, "%-8.1f|", "3.1     |")]
		[InlineData(3.14159f, "%8.3f", "   3.142")]
		[InlineData(3.14159f, "% f", " 3.141590")]
		[InlineData(3.14159f, "%#.0f", "3.0")]
		public void Scaled_ToStringFlags(float value, string format, string expected)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Assert.Equal(expected, new EddTimeValue(value).ToString(format, _Settings));
		}

		/// <summary>
		/// 731 days after 1972-01-01 is 1974-01-01, as 1972 is a leap year. The other epoch lies
		/// epochDays further back, so both settings give the same text and parse back to the same
		/// raw value.
		/// </summary>
		[Theory]
		[InlineData(true, 0L)]
		[InlineData(false, 720258L)]
		public void WithDate_WritesAndReadsCultureDateAndTime(bool since1972, long epochDays)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			EddVariableValueFormatSettings settings = new EddVariableValueFormatSettings(false, false, since1972);
			long raw = ((epochDays + 731) * 86400 + 13 * 3600 + 5) * 32000;
			string text = new EddTimeValue(raw).ToString(settings);

			Assert.Equal("01/01/1974 13:00:05", text);
			Assert.Equal(raw, EddTimeValue.Parse(text, EddTimeValue.TimeValueSubType.WithDate, null, settings).Value);
		}

		/// <summary>
		/// In these cases a uint, or integer text within UInt32, gives Formatted. A long, a ulong
		/// or larger integer text gives WithDate as Int64, and a double or decimal text gives
		/// Scaled as float. The last assert checks that the number itself is kept.
		/// </summary>
		[Theory]
		[InlineData(7u, EddTimeValue.TimeValueSubType.Formatted, typeof(UInt32))]
		[InlineData(5L, EddTimeValue.TimeValueSubType.WithDate, typeof(Int64))]
		[InlineData(5UL, EddTimeValue.TimeValueSubType.WithDate, typeof(Int64))]
		[InlineData(1.5, EddTimeValue.TimeValueSubType.Scaled, typeof(float))]
		[InlineData("0.25", EddTimeValue.TimeValueSubType.Scaled, typeof(float))]
		[InlineData("12345", EddTimeValue.TimeValueSubType.Formatted, typeof(UInt32))]
		[InlineData("63000000000001", EddTimeValue.TimeValueSubType.WithDate, typeof(Int64))]
		public void Constructor_PicksSubTypeFromValue(object value, EddTimeValue.TimeValueSubType subType, Type type)
		{
			EddTimeValue timeValue = new EddTimeValue(value);

			Assert.Equal(subType, timeValue.SubType);
			Assert.IsType(type, timeValue.Value);
			Assert.Equal(Convert.ToDouble(value, CultureInfo.InvariantCulture), Convert.ToDouble(timeValue.Value));
		}

		/// <summary>
		/// Text that is no number throws FormatException, and a type with no subtype, such as
		/// DateTime, throws NotSupportedException.
		/// </summary>
		[Fact]
		public void Constructor_RefusesTextThatIsNoNumberAndUnhandledTypes()
		{
			Assert.Throws<FormatException>(() => new EddTimeValue("abc"));
			Assert.Throws<NotSupportedException>(() => new EddTimeValue((object)DateTime.Now));
		}
	}
}
