/*
 * Checks that raw EDD DATE, TIME, DURATION and DATE_AND_TIME numbers convert to DateTime or
 * TimeSpan values, back to the same raw numbers, and to and from text. Raw fields that are out of
 * range are clamped, not refused. DATE_AND_TIME results depend on the settings passed in. Those
 * settings choose whether the fields are read as UTC or local time and how the year byte maps to a
 * century.
 */
using System;
using System.Globalization;
using Xunit;
using ZenbeFen.EddDataTypes;

namespace ZenbeFen.EddDataTypes.Tests
{
	/// <summary>
	/// Tests of the DATE, TIME, DURATION and DATE_AND_TIME types
	/// </summary>
	public class EddDateAndTimeTests
	{
		/// <summary>
		/// 2024-07-15 10:20:30.400, a Monday: milliseconds, minute, hour, day of week | day, month, year - 1900
		/// </summary>
		const UInt64 _RawMonday = 0x76C0140A2F077CUL;

		/// <summary>
		/// Settings under which DATE_AND_TIME raw fields are read and written as universal time.
		/// </summary>
		static readonly EddVariableValueFormatSettings _Utc = new EddVariableValueFormatSettings(true, false, true);

		[Fact]
		public void EddDate_RawValueRoundTripsThroughDateTimeAndText()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// From the low byte up the fields are year - 1900 (0x7E, 126), month (0x0C) and day
			// (0x0A), which gives 2026-12-10.
			EddDate date = new EddDate(0x0A0C7Eu);

			Assert.Equal(new DateTime(2026, 12, 10), date.Value);
			Assert.Equal(0x0A0C7Eu, date.ToUInt32());
			Assert.Equal("12/10/2026", date.ToString());
			Assert.Equal(0x0A0C7Eu, EddDate.Parse("12/10/2026").ToUInt32());
		}

		/// <summary>
		/// 0x200D7E holds day 32, month 13 and year 126, and each field is clamped. The day limit
		/// follows the month and leap year, so 0x1E0278 ends on 29 February 2020.
		/// </summary>
		[Theory]
		[InlineData(0x200D7Eu, 2026, 12, 31)]	// month 13 and day 32 are clamped
		[InlineData(0x00007Eu, 2026, 1, 1)]	// month 0 and day 0 are clamped
		[InlineData(0x1E0278u, 2020, 2, 29)]	// day 30 in a leap February
		public void EddDate_ClampsRawMonthAndDay(uint raw, int year, int month, int day)
		{
			Assert.Equal(new DateTime(year, month, day), new EddDate(raw).Value);
		}

		/// <summary>
		/// The year byte spans 1900 to 2155, so years outside that span are clamped to the nearer
		/// end while month and day stay.
		/// </summary>
		[Theory]
		[InlineData(1800, 1900)]
		[InlineData(2200, 2155)]
		public void EddDate_ClampsYearOfDateTime(int year, int expected)
		{
			Assert.Equal(new DateTime(expected, 3, 4), new EddDate(new DateTime(year, 3, 4)).Value);
		}

		[Fact]
		public void EddTime_RawValueRoundTripsThroughDateTimeAndText()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// Day 100 after 1984-01-01 is 10 April, as January and a leap February take 60 days
			// and March 31 more. The text has whole seconds only, so parsing it drops the 5 ms.
			UInt64 raw = (13UL * 3600000 + 5) << 16 | 100;
			EddTime time = new EddTime(raw);

			Assert.Equal(new DateTime(1984, 4, 10, 13, 0, 0, 5), time.Value);
			Assert.Equal(raw, time.ToUInt64());
			Assert.Equal("04/10/1984 13:00:00", time.ToString());
			Assert.Equal((13UL * 3600000) << 16 | 100, EddTime.Parse("04/10/1984 13:00:00").ToUInt64());
		}

		[Fact]
		public void EddTime_DateBefore1984GivesZero()
		{
			// Dates before 1984-01-01 cannot be held, so this gives raw 0, which reads back as
			// that first day.
			EddTime time = new EddTime(new DateTime(1983, 12, 31, 23, 0, 0));

			Assert.Equal(0UL, time.ToUInt64());
			Assert.Equal(new DateTime(1984, 1, 1), time.Value);
		}

		[Fact]
		public void EddDuration_RawValueRoundTripsThroughTimeSpanAndText()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// 3661005 ms is 1 h 1 min 1 s 5 ms, and the low 16 bits hold 2 days.
			UInt64 raw = (3661005UL << 16) | 2;
			EddDuration duration = new EddDuration(raw);

			Assert.Equal(new TimeSpan(2, 1, 1, 1, 5), duration.Value);
			Assert.Equal(raw, duration.ToUInt64());
			Assert.Equal("2.01:01:01.0050000", duration.ToString());
			Assert.Equal(raw, EddDuration.Parse("2.01:01:01.005").ToUInt64());
		}

		[Fact]
		public void EddDateTime_LocalRawValueRoundTripsThroughDateTimeAndText()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			DateTime local = new DateTime(2024, 7, 15, 10, 20, 30, 400);
			// Bit 7 of the hour byte marks daylight saving time, so the expected raw value depends
			// on the machine's time zone on that date.
			UInt64 raw = _RawMonday | (local.IsDaylightSavingTime() ? 0x80UL << 24 : 0);
			EddDateTime dateTime = new EddDateTime(raw, EddVariableValueFormatSettings.Default);

			Assert.Equal(local, dateTime.Value);
			Assert.Equal(raw, dateTime.ToUInt64());
			Assert.Equal(raw, new EddDateTime(local, EddVariableValueFormatSettings.Default).ToUInt64());
			Assert.Equal("07/15/2024 10:20:30", dateTime.ToString());
			Assert.Equal(local.AddMilliseconds(-400), EddDateTime.Parse("07/15/2024 10:20:30", EddVariableValueFormatSettings.Default).Value);
		}

		[Fact]
		public void EddDateTime_UtcRawValueIsReadAsUniversalTime()
		{
			// Read as UTC, the same fields give 10:20:30.400 UTC shifted to local time, and
			// writing that local time back with the same settings restores them.
			DateTime local = new DateTime(2024, 7, 15, 10, 20, 30, 400, DateTimeKind.Utc).ToLocalTime();
			EddDateTime dateTime = new EddDateTime(_RawMonday, _Utc);

			Assert.Equal(local, dateTime.Value);
			Assert.Equal(_RawMonday, dateTime.ToUInt64());
			Assert.Equal(_RawMonday, new EddDateTime(local, _Utc).ToUInt64());
		}

		[Fact]
		public void EddDateTime_CurrentCenturyOffsetsYearFromThisCentury()
		{
			EddVariableValueFormatSettings current = new EddVariableValueFormatSettings(
				EddVariableValueFormatSettings.EddDateTimeKind.Local,
				EddVariableValueFormatSettings.EddCenturyFormat.Current,
				EddVariableValueFormatSettings.EddTimeValueDateFormat.millisecondsSince1972);
			// Under Current the year byte counts from the start of this century, so 0x18 (24)
			// becomes century + 24. Default counts from 1900 and gives 1924, and writing back
			// follows the same rule.
			int century = DateTime.Now.Year / 100 * 100;
			DateTime date = new DateTime(century + 24, 7, 15);
			UInt64 raw = 0x0F0718UL;

			Assert.Equal(date, new EddDateTime(raw, current).Value);
			Assert.Equal(new DateTime(1924, 7, 15), new EddDateTime(raw, EddVariableValueFormatSettings.Default).Value);
			Assert.Equal(24UL, new EddDateTime(date, current).ToUInt64() & 0xFF);
			Assert.Equal((UInt64)(century + 24 - 1900), new EddDateTime(date, EddVariableValueFormatSettings.Default).ToUInt64() & 0xFF);
		}

		[Theory]
		[InlineData(15, 1)]	// Monday
		[InlineData(20, 6)]	// Saturday
		[InlineData(21, 7)]	// Sunday
		public void EddDateTime_WritesDayOfWeekBits(int day, int dayOfWeek)
		{
			// The day byte keeps the weekday, Monday 1 to Sunday 7, above the day's five bits. For
			// example, 15 July 2024 gives 1 << 5 | 15.
			EddDateTime dateTime = new EddDateTime(new DateTime(2024, 7, day, 12, 0, 0, DateTimeKind.Utc), _Utc);

			Assert.Equal((UInt64)(dayOfWeek << 5 | day), (dateTime.ToUInt64() >> 16) & 0xFF);
		}

		/// <summary>
		/// From the low byte up the fields are year since 1900, month, day and hour. Month 13
		/// becomes 12, day 31 is cut to the month's last day (29 in leap 1924, 30 in April) and
		/// hour 29 becomes 23.
		/// </summary>
		[Theory]
		[InlineData(0x00000A1E0D7CUL, 2024, 12, 30, 10)]	// month 13 is clamped to 12
		[InlineData(0x0000091F0218UL, 1924, 2, 29, 9)]	// day 31 in a leap February
		[InlineData(0x00001D1F0418UL, 1924, 4, 30, 23)]	// hour 29 is clamped to 23
		public void EddDateTime_ClampsRawFields(UInt64 raw, int year, int month, int day, int hour)
		{
			Assert.Equal(new DateTime(year, month, day, hour, 0, 0), new EddDateTime(raw, EddVariableValueFormatSettings.Default).Value);
		}
	}
}
