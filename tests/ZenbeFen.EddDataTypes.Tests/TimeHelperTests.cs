/*
 * Checks TimeHelper conversions between raw values of the EDD types named by VariableType, text in
 * caller-given date and time formats, and comparisons. Set refuses a raw value of the wrong CLR
 * type. Parse returns false on text it cannot read or that lies outside the type's range. HasDate
 * follows the DateUsage passed to the constructor.
 */
using System;
using Xunit;
using ZenbeFen.EddDataTypes;

namespace ZenbeFen.EddDataTypes.Tests
{
	/// <summary>
	/// Tests of the <c>TimeHelper</c> conversions
	/// </summary>
	public class TimeHelperTests
	{
		/// <summary>
		/// 1974-01-01 01:00:00.5 as TIME_VALUE since 1972
		/// </summary>
		const long _TimeValue1974 = (731L * 86400 + 3600) * 32000 + 16000;

		/// <summary>
		/// 2026-12-10 13:45:30 as TIME_VALUE since 1972
		/// </summary>
		const long _TimeValue2026 = 55482826560000L;

		/// <summary>
		/// Each type has one raw CLR type: uint for Date, ulong for DateTime, Duration and Time,
		/// and long for both TIME_VALUE kinds. Get must return that type, since Assert.Equal on
		/// objects also compares types. Negative TimeValue values round-trip.
		/// </summary>
		[Theory]
		[InlineData(TimeHelper.VariableType.Date, 0x0A0C7Eu)]
		[InlineData(TimeHelper.VariableType.DateTime, 0x76C0140A0F0718UL)]
		[InlineData(TimeHelper.VariableType.Duration, (3600500UL << 16) | 2)]
		[InlineData(TimeHelper.VariableType.Time, (3600500UL << 16) | 2)]
		[InlineData(TimeHelper.VariableType.TimeValue, 3600L * 32000 + 16000)]
		[InlineData(TimeHelper.VariableType.TimeValue, -(3600L * 32000 + 16000))]
		[InlineData(TimeHelper.VariableType.TimeValueIEC, _TimeValue1974)]
		public void SetAndGet_RoundTripRawValue(TimeHelper.VariableType type, object raw)
		{
			TimeHelper helper = new TimeHelper();

			Assert.True(helper.Set(type, raw));
			Assert.Equal(raw, helper.Get(type));
		}

		/// <summary>
		/// Each raw value here has a CLR type other than the one its VariableType takes, so Set
		/// returns false.
		/// </summary>
		[Theory]
		[InlineData(TimeHelper.VariableType.Time, 5)]
		[InlineData(TimeHelper.VariableType.DateTime, 5L)]
		[InlineData(TimeHelper.VariableType.Duration, 5u)]
		[InlineData(TimeHelper.VariableType.TimeValue, 5UL)]
		[InlineData(TimeHelper.VariableType.TimeValueIEC, 5)]
		public void Set_RefusesWrongType(TimeHelper.VariableType type, object raw)
		{
			Assert.False(new TimeHelper().Set(type, raw));
		}

		/// <summary>
		/// Date and time formats are .NET patterns. A TimeValue with a half second shows .500 after
		/// the seconds, a Duration keeps its d.hh:mm:ss form whatever the formats, and a Date
		/// prints only its date.
		/// </summary>
		[Theory]
		[InlineData(TimeHelper.VariableType.TimeValue, (13L * 3600 + 300) * 32000 + 16000, "hh:mm:ss tt", "01:05:00.500 PM")]
		[InlineData(TimeHelper.VariableType.TimeValue, 300L * 32000, "hh:mm tt", "12:05 AM")]
		[InlineData(TimeHelper.VariableType.Duration, (3600000UL << 16) | 2, "HH:mm:ss", "2.01:00:00")]
		[InlineData(TimeHelper.VariableType.TimeValueIEC, _TimeValue1974, "HH:mm:ss", "01.01.1974 01:00:00")]
		[InlineData(TimeHelper.VariableType.Date, 0x0A0C7Eu, "HH:mm:ss", "10.12.2026")]
		public void ToString_WritesDateAndTime(TimeHelper.VariableType type, object raw, string timeFormat, string expected)
		{
			TimeHelper helper = new TimeHelper(type, raw);

			Assert.Equal(expected, helper.ToString(type, "dd.MM.yyyy", timeFormat, "AM", "PM"));
		}

		/// <summary>
		/// The DateTime result holds 26 in its year byte for 2026 and no weekday bits beside day
		/// 10. The date may follow or precede the time, and a designator may lead, each giving the
		/// same value.
		/// </summary>
		[Theory]
		[InlineData(TimeHelper.VariableType.Date, "12/10/2026", "HH:mm:ss", 0x0A0C7Eu)]
		[InlineData(TimeHelper.VariableType.DateTime, "12/10/2026 13:45:30", "HH:mm:ss", 0x75302D0D0A0C1AUL)]
		[InlineData(TimeHelper.VariableType.DateTime, "13:45:30 12/10/2026", "HH:mm:ss", 0x75302D0D0A0C1AUL)]
		[InlineData(TimeHelper.VariableType.TimeValueIEC, "12/10/2026 01:45:30 PM", "hh:mm:ss tt", _TimeValue2026)]
		[InlineData(TimeHelper.VariableType.TimeValueIEC, "PM 01:45:30 12/10/2026", "hh:mm:ss tt", _TimeValue2026)]
		[InlineData(TimeHelper.VariableType.Duration, "1.10:00:00.5", "HH:mm:ss", (36000500UL << 16) | 1)]
		public void Parse_ReadsDateAndTime(TimeHelper.VariableType type, string text, string timeFormat, object expected)
		{
			TimeHelper helper = new TimeHelper();

			Assert.True(helper.Parse(type, text, "MM/dd/yyyy", timeFormat, ":", "AM", "PM"));
			Assert.Equal(expected, helper.Get(type));
		}

		[Fact]
		public void Parse_ReadsDateWithDashes()
		{
			TimeHelper helper = new TimeHelper();

			// The dashes in the date format are accepted as the date separator.
			Assert.True(helper.Parse(TimeHelper.VariableType.TimeValueIEC, "2026-12-10 13:45:30", "yyyy-MM-dd", "HH:mm:ss", ":", "AM", "PM"));
			Assert.Equal(_TimeValue2026, helper.Get(TimeHelper.VariableType.TimeValueIEC));
		}

		/// <summary>
		/// Refused cases are a year or month outside Date's range, 2072 for DateTime, an hour of 24
		/// for Duration, a Time before 1984, minute 60 and text that is no time.
		/// </summary>
		[Theory]
		[InlineData(TimeHelper.VariableType.Date, "12/10/1899")]
		[InlineData(TimeHelper.VariableType.Date, "13/10/2026")]
		[InlineData(TimeHelper.VariableType.DateTime, "12/10/2072 10:00:00")]
		[InlineData(TimeHelper.VariableType.Duration, "24:00:00")]
		[InlineData(TimeHelper.VariableType.Time, "12/10/1983 10:00:00")]
		[InlineData(TimeHelper.VariableType.TimeValue, "10:60:00")]
		[InlineData(TimeHelper.VariableType.TimeValue, "junk")]
		public void Parse_RefusesWrongTextOrRange(TimeHelper.VariableType type, string text)
		{
			Assert.False(new TimeHelper().Parse(type, text, "MM/dd/yyyy", "HH:mm:ss", ":", "AM", "PM"));
		}

		/// <summary>
		/// A bare Date sorts before 13:45:30 on the same day, and one 1/32000 s later sorts after.
		/// Results come out as exactly -1, 0 or 1.
		/// </summary>
		[Fact]
		public void Compare_OrdersByDateThenTime()
		{
			TimeHelper date = new TimeHelper(TimeHelper.VariableType.Date, 0x0A0C7Eu);
			TimeHelper afternoon = new TimeHelper(TimeHelper.VariableType.TimeValueIEC, _TimeValue2026);
			TimeHelper later = new TimeHelper(TimeHelper.VariableType.TimeValueIEC, _TimeValue2026 + 1);
			TimeHelper earlier = new TimeHelper(TimeHelper.VariableType.TimeValueIEC, _TimeValue1974 + 22 * 3600 * 32000L);

			Assert.Equal(-1, date.Compare(afternoon));
			Assert.Equal(1, later.Compare(afternoon));
			Assert.Equal(-1, earlier.Compare(date));
			Assert.Equal(0, afternoon.Compare(new TimeHelper(TimeHelper.VariableType.TimeValueIEC, _TimeValue2026)));
		}

		/// <summary>
		/// Automatic shows a date only for TimeValueIEC, while ShowDate and HideDate force it on or
		/// off for both types.
		/// </summary>
		[Theory]
		[InlineData(TimeHelper.DateUsage.Automatic, false, true)]
		[InlineData(TimeHelper.DateUsage.ShowDate, true, true)]
		[InlineData(TimeHelper.DateUsage.HideDate, false, false)]
		public void HasDate_FollowsDateUsage(TimeHelper.DateUsage usage, bool withoutDate, bool withDate)
		{
			Assert.Equal(withoutDate, new TimeHelper(TimeHelper.VariableType.TimeValue, 3600L * 32000, usage).HasDate);
			Assert.Equal(withDate, new TimeHelper(TimeHelper.VariableType.TimeValueIEC, _TimeValue1974, usage).HasDate);
		}
	}
}
