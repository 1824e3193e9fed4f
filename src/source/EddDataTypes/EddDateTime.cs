using System;

namespace ZenbeFen.EddDataTypes
{
	/// <summary>
	/// The <c>DATE_AND_TIME</c> data type is represented on the EDD by the <c>EddDateTime</c> type.
	/// </summary>
	public class EddDateTime
	{
        #region Private fields

        /// <summary>
        /// Constant offset for year values
        /// </summary>
        const int _ConstantYearOffset = 1900;

        /// <summary>
        /// Internal <c>DateTime</c> value
        /// </summary>
        private readonly DateTime _Value;

        /// <summary>
        /// Format settings that determine ways of formatting of <c>EddDateTime</c>
        /// </summary>
        EddVariableValueFormatSettings _formatSettings;

        /// <summary>
        /// values of year offset
        /// </summary>
        private int _yearOffset;

        #endregion
        // end private fields

        #region Constructors

        /// <summary>
        /// Creates instance of <c>EddDateTime</c>
        /// </summary>
        /// <param name="year">Year</param>
        /// <param name="month">Month</param>
        /// <param name="day">Day</param>
        /// <param name="hour">Hours</param>
        /// <param name="minute">Minutes</param>
        /// <param name="second">Seconds</param>
        /// <param name="millisecond">Milliseconds</param>
        /// <param name="formatSettings">Format settings to apply during conversion from <c>EddDateTime</c> to string representation</param>
        public EddDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second, int millisecond, EddVariableValueFormatSettings formatSettings)
		{
            // Initialize must run first because CreateDateTime reads _yearOffset and
            // _formatSettings; formatSettings must not be null.
            Initialize(formatSettings);
            this._Value = this.CreateDateTime(year, month, day, hour, minute, second, millisecond);
		}

        /// <summary>
        /// Constructs <c>EddDateTime</c> from <c>DateTime</c>
        /// </summary>
        /// <param name="date">Source <c>DateTime</c></param>
        /// <param name="formatSettings">Format settings to apply during conversion from <c>EddDateTime</c> to string representation</param>
        public EddDateTime(DateTime date, EddVariableValueFormatSettings formatSettings)
        {
            Initialize(formatSettings);
            // In UTC mode the input is split into UTC fields, and CreateDateTime turns the result
            // back into local time, so _Value then holds local time.
            if (_formatSettings.DateTimeKind == EddVariableValueFormatSettings.EddDateTimeKind.UTC)
                date = date.ToUniversalTime();

            // convert to byte according to specs
            byte year = date.Year < _yearOffset ? (byte)0 : date.Year > _yearOffset + 255 ? (byte)255 : (byte)(date.Year - _yearOffset);
            byte month = (byte)date.Month;
            byte day = (byte)date.Day;
            byte hour = (byte)date.Hour;
            byte minute = (byte)date.Minute;
            byte second = (byte)date.Second;
            int millisecond = date.Millisecond;

            this._Value = this.CreateDateTime(year, month, day, hour, minute, second, millisecond);
        }

        /// <summary>
        /// Constructs <c>EddDateTime</c> from raw date data and <paramref name="formatSettings">formatSettings</paramref>
        /// </summary>
        /// <param name="date">Raw data</param>
        /// <param name="formatSettings">Format settings to apply during conversion from <c>EddDateTime</c> to string representation</param>
        public EddDateTime(UInt64 date, EddVariableValueFormatSettings formatSettings)
        {
            Initialize(formatSettings);

            // convert to byte according to specs
            byte year = Convert.ToByte(date & 0xFF);
            // Raw layout from the low end: year offset, month, day in 5 bits, hour in 5 bits,
            // minute in 6 bits, then 16 bits of seconds*1000+milliseconds. The masks drop the
            // day-of-week and daylight-saving bits that ToUInt64 writes.
            byte month = Convert.ToByte((date >> 8) & 0xFF);
            byte day = Convert.ToByte((date >> 16) & 0x1F);
            byte hour = Convert.ToByte((date >> 24) & 0x1F);
            byte minute = Convert.ToByte((date >> 32) & 0x3F);
            UInt16 miliseconds = Convert.ToUInt16((date >> 40) & 0xFFFF);
            // E.g. 45123 gives 45 s and 123 ms; 60000 gives 60 s, which CreateDateTime clamps to
            // 59.
            byte seconds = (byte)(miliseconds / 1000);
            int millisecond = miliseconds % 1000;

            this._Value = this.CreateDateTime(year, month, day, hour, minute, seconds, millisecond);
        }

        #endregion
        // end constructors

        #region Public properties

        /// <summary>
        /// Gets the contained date
        /// </summary>
        public DateTime Value
        {
            get
            {
                // Reached when the UTC-to-local shift in CreateDateTime moves a value before the
                // base year, e.g. base-year 1 January 00:30 in a zone behind UTC.
                if (this._Value.Year >= _yearOffset)
                {
                    return this._Value;
                }

                // ensure that uninteresting values are stripped
                return new DateTime(_yearOffset, 1, 1);
            }
        }

        #endregion
        // end public properties

        #region Private helper methods

        /// <summary>
        /// Initializes object of <c>EddDateTime</c>
        /// </summary>
        /// <param name="formatSettings">Format settings to apply during conversion from <c>EddDateTime</c> to string representation</param>
        private void Initialize(EddVariableValueFormatSettings formatSettings)
        {
            _formatSettings = formatSettings;
            if (formatSettings.CenturyFormat == EddVariableValueFormatSettings.EddCenturyFormat.Current)
                _yearOffset = (DateTime.Now.Year / 100) * 100;
            else
                _yearOffset = _ConstantYearOffset;
        }

        /// <summary>
        /// Ensures parameter values are within the boundaries.
        /// </summary>
        /// <param name="year">Year</param>
        /// <param name="month">Month</param>
        /// <param name="day">Day</param>
        /// <returns>Constructed datetime</returns>
        private DateTime CreateDateTime(byte year, byte month, byte day, byte hour, byte minute, byte second, int millisecond)
        {
            // ensure month is in a valid range
            month = month < 1 ? (byte)1 : (month > 12 ? (byte)12 : month);

            // ensure day is in a month range
            int daysInMonth = DateTime.DaysInMonth(_yearOffset + year, month);
            day = day < 1 ? (byte)1 : day > daysInMonth ? (byte)daysInMonth : day;

            if (hour > 23) hour = 23;
            if (minute > 59) minute = 59;
            if (second > 59) second = 59;
            if (millisecond > 999) millisecond = 999;

            DateTime retval = new DateTime(_yearOffset + year, month, day, hour, minute, second, millisecond);

            // Stored as local time; ToUInt64 undoes this before encoding.
            if (_formatSettings.DateTimeKind == EddVariableValueFormatSettings.EddDateTimeKind.UTC)
                retval = retval.ToLocalTime();

            return retval;
        }

        #endregion
        // end private helper methods

        #region Public static methods

        /// <summary>
        /// Parses the string value and return its <c>EddDateTime</c> representation
        /// </summary>
        /// <param name="value">Value in string</param>
        /// <param name="formatSettings">Format settings to apply during conversion from <c>EddDateTime</c> to string representation</param>
        /// <returns><c>EddDateTime</c> representation</returns>
        public static EddDateTime Parse(string value, EddVariableValueFormatSettings formatSettings)
        {
            return new EddDateTime(DateTime.Parse(value), formatSettings);
        }

        #endregion
        // end public static methods

        #region Public methods

        /// <summary>
        /// Converts to string
        /// </summary>
        /// <returns>String representation of the value</returns>
        public override string ToString()
        {
            // "G" follows the current culture's short date and long time patterns.
            return this.Value.ToString("G");
        }

        /// <summary>
        /// Returns the raw value stored in the EddDateTime
        /// </summary>
        /// <returns>Raw data</returns>
        public UInt64 ToUInt64()
        {
            DateTime orig = this.Value;
            if (_formatSettings.DateTimeKind == EddVariableValueFormatSettings.EddDateTimeKind.UTC)
                orig = orig.ToUniversalTime();

            // Seconds and milliseconds share 16 bits: at most 59*1000+999 = 59999, which is below
            // 0xFFFF.
            UInt64 retVal = (UInt64)orig.Second * 1000 + (UInt64)orig.Millisecond;
            retVal <<= 8;
            retVal |= (byte)orig.Minute;
            retVal <<= 8;
            retVal |= (byte)orig.Hour;
            // Bit 7 of the hour byte flags daylight saving, and only in Local mode; the hour
            // itself needs only 5 bits.
            if (System.TimeZone.CurrentTimeZone.IsDaylightSavingTime(orig) && _formatSettings.DateTimeKind == EddVariableValueFormatSettings.EddDateTimeKind.Local)
                retVal |= 0x80;
            retVal <<= 8;
            retVal |= (byte)orig.Day;
            // Day of week is 1 = Monday .. 7 = Sunday in bits 5-7 of the day byte. E.g. Sunday the
            // 15th gives (7 << 5) | 15 = 0xEF.
            byte dow = 1;
            switch (orig.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    dow = 7;
                    break;
                case DayOfWeek.Monday:
                    dow = 1;
                    break;
                case DayOfWeek.Tuesday:
                    dow = 2;
                    break;
                case DayOfWeek.Wednesday:
                    dow = 3;
                    break;
                case DayOfWeek.Thursday:
                    dow = 4;
                    break;
                case DayOfWeek.Friday:
                    dow = 5;
                    break;
                case DayOfWeek.Saturday:
                    dow = 6;
                    break;
            }
            retVal |= (byte)(dow << 5);
            retVal <<= 8;
            retVal |= (byte)orig.Month;
            retVal <<= 8;
            // The year byte is relative to this instance's own offset, so raw values round-trip
            // only between instances with the same century setting.
            retVal |= (byte)(orig.Year - _yearOffset);

            return retVal;
        }

        #endregion
    }
}
