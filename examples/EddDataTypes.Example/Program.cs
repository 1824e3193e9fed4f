using System;
using System.Globalization;
using ZenbeFen.EddDataTypes;

namespace EddDataTypes.Example
{
	/// <summary>
	/// Shows how raw EDD date and time values are turned into .NET values and text, and back
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			EddVariableValueFormatSettings settings = EddVariableValueFormatSettings.Default;

			// DATE: day, month and year - 1900 in one byte each
			EddDate date = new EddDate(0x0A0C7Eu);
			Console.WriteLine("DATE          0x{0:X6} -> {1:yyyy-MM-dd} -> 0x{2:X6}", 0x0A0C7Eu, date.Value, new EddDate(date.Value).ToUInt32());

			// TIME: days since 1984-01-01 in the low 16 bits, milliseconds of the day above
			EddTime time = EddTime.Parse("2026-12-10 13:45:30");
			Console.WriteLine("TIME          {0} -> {1:o} -> {0}", time.ToUInt64(), new EddTime(time.ToUInt64()).Value);

			// DURATION: days in the low 16 bits, milliseconds above
			EddDuration duration = new EddDuration(new TimeSpan(2, 1, 30, 0));
			Console.WriteLine("DURATION      {0} -> {1} -> {0}", duration.ToUInt64(), new EddDuration(duration.ToUInt64()).Value);

			// DATE_AND_TIME: local time, years since 1900
			EddDateTime dateTime = new EddDateTime(new DateTime(2026, 12, 10, 13, 45, 30), settings);
			Console.WriteLine("DATE_AND_TIME 0x{0:X14} -> {1} -> 0x{2:X14}", dateTime.ToUInt64(), new EddDateTime(dateTime.ToUInt64(), settings), new EddDateTime(dateTime.Value, settings).ToUInt64());

			// TIME_VALUE in its three subtypes
			EddTimeValue formatted = EddTimeValue.Parse("01:45:30 PM", EddTimeValue.TimeValueSubType.Formatted, "%I:%M:%S %p", settings);
			Console.WriteLine("TIME_VALUE    Formatted {0} -> {1} / {2}", formatted.Value, formatted, formatted.ToString("%I:%M %p", settings));
			EddTimeValue scaled = EddTimeValue.Parse("2.5", EddTimeValue.TimeValueSubType.Scaled, null, settings);
			Console.WriteLine("TIME_VALUE    Scaled {0} -> {1}", scaled.Value, scaled.ToString("%+08.3f s", settings));
			EddTimeValue withDate = EddTimeValue.Parse("12/10/2026 13:45:30", EddTimeValue.TimeValueSubType.WithDate, null, settings);
			Console.WriteLine("TIME_VALUE    WithDate {0} -> {1}", withDate.Value, withDate);

			// TimeHelper: text to a raw value and back to text in another format
			TimeHelper helper = new TimeHelper();
			if (helper.Parse(TimeHelper.VariableType.Duration, "3.04:05:06.5", "MM/dd/yyyy", "HH:mm:ss", ":", "AM", "PM"))
			{
				Console.WriteLine("TimeHelper    Duration {0} -> {1}", helper.Get(TimeHelper.VariableType.Duration),
					helper.ToString(TimeHelper.VariableType.Duration, "MM/dd/yyyy", "HH:mm:ss", "AM", "PM"));
			}
		}
	}
}
