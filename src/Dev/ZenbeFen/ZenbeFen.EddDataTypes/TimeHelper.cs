/*
 * Holds one date and time of day as separate fields and converts it among six packed numeric
 * encodings, formatted strings and parsed text, chosen by VariableType. Each Set path clears the
 * fields and unpacks the raw value into a full year, a 0-based month and day, hour, minute, second
 * and a fraction counted in 1/32000 s. It also records whether a date was present, and the
 * matching Get path packs the same fields back. Day counts move between encodings through
 * GetDayDate and SetDayDate, which map year, month and day to and from one day number. ToString
 * and Parse share the same format letters, and HasDate, driven by DateUsage and the decoded value,
 * decides whether a date or a plain day count is written.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZenbeFen.EddDataTypes
{
    /// <summary>
    /// Instances are mutable: Set and Parse write the shared fields that Get, ToString and Compare
    /// later read.
    /// </summary>
    public class TimeHelper
    {
        /// <summary>
        /// Selects the encoding used by Set, Get, ToString and Parse; TimeValue and TimeValueIEC
        /// differ only in the day offset applied to the day count.
        /// </summary>
        public enum VariableType
        {
            Date = 0,
            DateTime,
            Duration,
            Time,
            TimeValueIEC,
            TimeValue
        }

        /// <summary>
        /// Overrides the HasDate decision: ShowDate and HideDate force it, while Automatic follows
        /// whether the last Set or Parse found a date.
        /// </summary>
        public enum DateUsage
        {
            Automatic = 0,
            ShowDate,
            HideDate
        }

        /// <summary>
        /// Longest time portion, in characters, that ParseDateTimeString tries against its regular
        /// expressions; longer text fails.
        /// </summary>
        private const int _ciMaxParseLength = 50;
        private const int _ciMonthPerYear = 12;
        /// <summary>
        /// Two-digit DateTime years at or above this pivot map to 19xx and below it to 20xx, e.g.
        /// 72 becomes 1972 and 71 becomes 2071, the same range DateTimeParse accepts.
        /// </summary>
        private const int _ciDateTimeTypeCenturyHysteresis = 72;
        private const int _ciDateTimeTypeCenturyLow = 1900;
        private const int _ciDateTimeTypeCenturyHigh = 2000;
        private const int _ciDateTimeTypeYearMin = 1972;
        private const int _ciDateTimeTypeYearMax = 2071;
        /// <summary>
        /// The Date encoding stores the year as one byte above this base, so it spans 1900 to 2155
        /// (1900 + 255).
        /// </summary>
        private const int _ciDateTypeYearBase = 1900;
        private const int _ciDateTypeYearMax = 2155;
        private const int _ciDayPerYear = 365;
        /// <summary>
        /// Upper year bound that AssertDate accepts.
        /// </summary>
        private const int _ciYearMax = 999999;
        /// <summary>
        /// _frac counts 1/32000 of a second, so one millisecond is _ciFractionToMs (32) units;
        /// parsed fractions are read as up to six decimal digits and scaled by
        /// _ciFractionDigitsFactor.
        /// </summary>
        private const int _ciFractionSize = 32000;
        private const int _ciMillisecondsPerSecond = 1000;
        private const int _ciFractionToMs = 32;
        private const int _ciFractionDigitNumber = 6;
        private const int _ciFractionDigitsFactor = 1000000;
        private const int _ciMilliSecondsPerMinute = 60000;
        private const int _ciDay1900 = 693961;
        /// <summary>
        /// Day numbers on the GetDayDate scale that the TimeValueIEC and Time encodings count their
        /// days from.
        /// </summary>
        private const int _ciDay1972 = 720258;
        private const int _ciDay1984 = 724641;

        private const string _csTerminatorValue = "MagicEnd:42";
        private const string _csTerminatorParse = "MagicEnd:([0-9]+)";

        /// <summary>
        /// The letter M serves both as month in date formats and as minute in time formats; which
        /// one applies depends only on which format string is being read.
        /// </summary>
        private const char _ccDateElementYear = 'Y';
        private const char _ccDateElementMonth = 'M';
        private const char _ccDateElementDay = 'D';
        private const char _ccTimeElementHour24 = 'H';
        private const char _ccTimeElementHour12 = 'h';
        private const char _ccTimeElementMinute = 'M';
        private const char _ccTimeElementSecond = 'S';
        private const char _ccTimeElementAmPm = 'T';

        /// <summary>
        /// Indexed by the 0-based _month.
        /// </summary>
        private readonly int[] _ciDaysPerMonth = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        private readonly int[] _ciDaysPerMonthLeapYear = { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

        /// <summary>
        /// Full calendar year, e.g. 2020; a value without a date keeps it at 0 unless its day count
        /// reaches past year 0.
        /// </summary>
        private int _year = 0;
        // Month - 0-11
        private int _month = 0;
        // Day - 0-30
        private int _day = 0;
        /// <summary>
        /// Normally 0-23, but DurationSet does not reduce hours modulo 24, and TimeValueSet stores
        /// negated time fields for a negative input.
        /// </summary>
        private int _hour = 0;
        private int _min = 0;
        private int _sec = 0;
        /// <summary>
        /// Sub-second part in 1/32000 s units, 0 to 31999 for a valid value; Compare and every
        /// encoder read it directly.
        /// </summary>
        private int _frac = 0;

        /// <summary>
        /// Written by each Set and Parse path to say whether the decoded value carried a date;
        /// HasDate combines it with _dateUsage.
        /// </summary>
        private bool _haveDate = false;
        private DateUsage _dateUsage = DateUsage.Automatic;

        public TimeHelper()
        {
        }

        public TimeHelper( DateUsage dateUsage )
        {
            _dateUsage = dateUsage;
        }

        public TimeHelper( VariableType typeCode, object v )
        {
            Set( typeCode, v );
        }

        /// <summary>
        /// _dateUsage is assigned before Set because TimeSet and TimeValueSet consult HasDate while
        /// decoding.
        /// </summary>
        public TimeHelper( VariableType typeCode, object v, DateUsage dateUsage )
        {
            _dateUsage = dateUsage;
            Set( typeCode, v );
        }

        /// <summary>
        /// Orders two values field by field from year down to fraction and returns -1, 0 or 1.
        /// _haveDate and DateUsage are not considered, so a duration and a date with equal fields
        /// compare equal.
        /// </summary>
        public int Compare( TimeHelper other )
        {
            int result = 0;
            if (_year > other._year)
            {
                result = 1;
            }
            else if (_year < other._year)
            {
                result = -1;
            }

            else if (_month > other._month)
            {
                result = 1;
            }
            else if (_month < other._month)
            {
                result = -1;
            }

            else if (_day > other._day)
            {
                result = 1;
            }
            else if (_day < other._day)
            {
                result = -1;
            }

            else if (_hour > other._hour)
            {
                result = 1;
            }
            else if (_hour < other._hour)
            {
                result = -1;
            }

            else if (_min > other._min)
            {
                result = 1;
            }
            else if (_min < other._min)
            {
                result = -1;
            }

            else if (_sec > other._sec)
            {
                result = 1;
            }
            else if (_sec < other._sec)
            {
                result = -1;
            }

            else if (_frac > other._frac)
            {
                result = 1;
            }
            else if (_frac < other._frac)
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Dispatches to the decoder for typeCode and returns whether it ran. Date accepts any
        /// value Convert can turn into a uint. The other kinds need the boxed value to be exactly
        /// ulong (Time, DateTime, Duration) or long (both TimeValue kinds); a boxed int or uint
        /// then returns false and leaves the fields unchanged, and a null v throws at GetType.
        /// </summary>
        public bool Set( VariableType typeCode, object v )
        {
            bool success = false;
            switch (typeCode)
            {
            case VariableType.Date:
                DateSet( v );
                success = true;
                break;

            case VariableType.Time:
                if (v.GetType( ) == typeof ( ulong ))
                {
                    TimeSet( v );
                    success = true;
                }
                break;

            case VariableType.DateTime:
                if (v.GetType( ) == typeof ( ulong ))
                {
                    DateTimeSet( v );
                    success = true;
                }
                break;

            case VariableType.TimeValue:
                if (v.GetType( ) == typeof ( long ))
                {
                    TimeValueSet( v, false );
                    success = true;
                }
                break;

            case VariableType.TimeValueIEC:
                if (v.GetType( ) == typeof ( long ))
                {
                    TimeValueSet( v, true );
                    success = true;
                }
                break;

            case VariableType.Duration:
                if (v.GetType( ) == typeof ( ulong ))
                {
                    DurationSet( v );
                    success = true;
                }
                break;
            }
            return success;
        }

        /// <summary>
        /// Returns the packed value boxed as uint for Date, ulong for Time, DateTime and Duration,
        /// and long for both TimeValue kinds; an enum value outside these cases returns null.
        /// </summary>
        public object Get( VariableType typeCode )
        {
            object value = null;
            switch (typeCode)
            {
            case VariableType.Date:
                value = DateGet( );
                break;

            case VariableType.Time:
                value = TimeGet( );
                break;

            case VariableType.DateTime:
                value = DateTimeGet( );
                break;

            case VariableType.TimeValue:
                value = TimeValueGet( false );
                break;

            case VariableType.TimeValueIEC:
                value = TimeValueGet( true );
                break;

            case VariableType.Duration:
                value = DurationGet( );
                break;
            }

            return value;
        }

        /// <summary>
        /// shortDateFormat uses the letters Y, M and D, and TimeFormat uses H, h, M, S and T.
        /// TimeValue and TimeValueIEC print alike because the IEC offset only affects the packed
        /// number.
        /// </summary>
        public string ToString( VariableType typeCode, string shortDateFormat, string TimeFormat,
            string amDesignator, string pmDesignator )
        {
            string stg = string.Empty;
            switch (typeCode)
            {
            case VariableType.Date:
                stg = DateString( shortDateFormat );
                break;

            case VariableType.Time:
                stg = TimeString( shortDateFormat, TimeFormat, amDesignator, pmDesignator );
                break;

            case VariableType.DateTime:
                stg = DateTimeString( shortDateFormat, TimeFormat, amDesignator, pmDesignator );
                break;

            case VariableType.TimeValue:
                stg = TimeValueString( shortDateFormat, TimeFormat, amDesignator, pmDesignator );
                break;

            case VariableType.TimeValueIEC:
                stg = TimeValueString( shortDateFormat, TimeFormat, amDesignator, pmDesignator );
                break;

            case VariableType.Duration:
                stg = DurationString( shortDateFormat, TimeFormat, amDesignator, pmDesignator );
                break;
            }
            return stg;
        }

        /// <summary>
        /// Returns false when the text does not fit the formats or the parsed value lies outside
        /// the range of the chosen encoding. Date reads only a date; the other kinds also accept a
        /// time, an AM/PM designator and a day-count prefix.
        /// </summary>
        public bool Parse( VariableType typeCode, string datetime, string shortDateFormat,
            string timeFormat, string timeSeparator, string amDesignator, string pmDesignator )
        {
            bool success = false;
            switch (typeCode)
            {
            case VariableType.Date:
                success = DateParse( datetime, shortDateFormat );
                break;

            case VariableType.Time:
                success = TimeParse( datetime, shortDateFormat, timeFormat, timeSeparator,
                    amDesignator, pmDesignator );
                break;

            case VariableType.DateTime:
                success = DateTimeParse( datetime, shortDateFormat, timeFormat, timeSeparator,
                    amDesignator, pmDesignator );
                break;

            case VariableType.TimeValue:
                success = TimeValueParse( false, datetime, shortDateFormat, timeFormat, timeSeparator,
                    amDesignator, pmDesignator );
                break;

            case VariableType.TimeValueIEC:
                success = TimeValueParse( true, datetime, shortDateFormat, timeFormat, timeSeparator,
                    amDesignator, pmDesignator );
                break;

            case VariableType.Duration:
                success = DurationParse( datetime, shortDateFormat, timeFormat, timeSeparator,
                    amDesignator, pmDesignator );
                break;
            }

            return success;
        }

        /// <summary>
        /// ShowDate always reports a date and HideDate never does; Automatic reports one only when
        /// the last decode or parse set _haveDate.
        /// </summary>
        public bool HasDate
        {
            get
            { return _dateUsage == DateUsage.ShowDate || (_dateUsage == DateUsage.Automatic && _haveDate); }
        }

        /// <summary>
        /// Unpacks a Date value laid out as a 1-based day in bits 16-23, a 1-based month in bits
        /// 8-15 and the year minus 1900 in bits 0-7. Example: 0x0F0564 gives day 15, month 5 and
        /// year 100 + 1900 = 2000, stored as _day 14 and _month 4. A value Convert cannot turn into
        /// a uint leaves the cleared fields, and _haveDate is still set.
        /// </summary>
        private void DateSet( object v )
        {
            Clear( );
            uint rawValue = 0;
            bool isNumber = true;

            try
            {
                rawValue = Convert.ToUInt32( v );
            }
            catch (Exception)
            {
                isNumber = false;
            }

            if (isNumber)
            {
                // The - 1 turns the 1-based encoded day and month into 0-based fields; a zero byte
                // yields -1, which AssertDate rejects by clearing everything.
                _day = (int)((rawValue >> 16) & 0xff) - 1;
                _month = (int)((rawValue >> 8) & 0xff) - 1;
                _year = (int)(rawValue & 0xff) + _ciDateTypeYearBase;
                AssertDate( );
            }
            _haveDate = true;
        }

        /// <summary>
        /// Reverses DateSet: for _day 14, _month 4 and _year 2000 it builds 15, then 15 * 256 + 5,
        /// then shifts and adds 100, giving 0x0F0564.
        /// </summary>
        private uint DateGet( )
        {
            uint value = (uint)(_day + 1);
            value <<= 8;
            value += (uint)(_month + 1);
            value <<= 8;
            value += (uint)(_year - _ciDateTypeYearBase);
            return value;
        }

        private string DateString( string shortDateFormat )
        {
            return GetShortDateString( shortDateFormat );
        }

        /// <summary>
        /// Accepts only years 1900 to 2155, so the result fits DateGet's year byte.
        /// </summary>
        private bool DateParse( string datetime, string shortDateFormat )
        {
            bool success = ParseDateString( datetime, shortDateFormat );
            success = success && _year >= _ciDateTypeYearBase && !(_year > _ciDateTypeYearMax);
            _haveDate = true;
            return success;
        }

        /// <summary>
        /// Unpacks, from the lowest byte upward, a two-digit year, month (6 bits), day, hour (5
        /// bits each), minute (6 bits) and a 16-bit millisecond-of-minute count; every field sits
        /// in its own byte because each step shifts by 8. Example: a top field of 12345 gives _sec
        /// 12 and _frac 345 * 32 = 11040.
        /// </summary>
        private void DateTimeSet( object v )
        {
            // Initialize clears all fields first, so any field not decoded here stays 0.
            long tempValue = Initialize( v );
            int tempYear = (int)(tempValue & 0xff);
            if (tempYear >= _ciDateTimeTypeCenturyHysteresis)
            {
                _year = tempYear + _ciDateTimeTypeCenturyLow;
            }
            else
            {
                _year = tempYear + _ciDateTimeTypeCenturyHigh;
            }
            tempValue >>= 8;
            _month = (int)(tempValue & 0x3f) - 1;
            tempValue >>= 8;
            _day = (int)(tempValue & 0x1f) - 1;
            tempValue >>= 8;
            _hour = (int)(tempValue & 0x1f);
            tempValue >>= 8;
            _min = (int)(tempValue & 0x3f);
            tempValue >>= 8;
            int intMilliseconds = (int)(tempValue & 0xffff);
            _sec = intMilliseconds / _ciMillisecondsPerSecond;
            _frac = _ciFractionToMs * (intMilliseconds % _ciMillisecondsPerSecond);

            AssertDate( );
            _haveDate = true;
        }

        private ulong DateTimeGet( )
        {
            // Packs in the reverse order of DateTimeSet. Only _year % 100 is kept, so 1999 becomes
            // 99 and 2005 becomes 5, and DateTimeSet's pivot at 72 restores the century only for
            // years 1972 to 2071.
            ulong tempValue = (ulong)_sec * _ciMillisecondsPerSecond;
            // _frac / 32 turns the fraction back into whole milliseconds, dropping any remainder.
            tempValue += (ulong)_frac / _ciFractionToMs;
            tempValue <<= 8;
            tempValue += (ulong)_min;
            tempValue <<= 8;
            tempValue += (ulong)_hour;
            tempValue <<= 8;
            tempValue += (ulong)_day + 1;
            tempValue <<= 8;
            tempValue += (ulong)_month + 1;
            tempValue <<= 8;
            tempValue += (ulong)(_year % 100);

            return tempValue;
        }

        private string DateTimeString( string shortDateFormat, string timeFormat,
            string amDesignator, string pmDesignator )
        {
            return GetString( shortDateFormat, timeFormat, true, true, true, amDesignator, pmDesignator );
        }

        private bool DateTimeParse( string datetime, string shortDateFormat, string timeFormat,
            string timeSeparator, string amDesignator, string pmDesignator )
        {
            bool success = ParseDateTimeString( datetime, shortDateFormat, timeFormat, timeSeparator,
                amDesignator, pmDesignator );
            if (success)
            {
                // The year check keeps the parsed value inside the range that DateTimeGet's
                // two-digit year can round-trip.
                success = _year >= _ciDateTimeTypeYearMin && !(_year > _ciDateTimeTypeYearMax);
            }
            _haveDate = true;
            return success;
        }

        /// <summary>
        /// Unpacks a Duration whose bits 0-15 hold a day count and whose 28 bits above hold
        /// milliseconds. The milliseconds split into fraction, seconds, minutes and a remaining
        /// hour count. Example: 90061001 ms gives 1 ms (_frac 32), 1 s, 1 min and 25 h.
        /// </summary>
        private void DurationSet( object v )
        {
            long temp = Initialize( v );
            _haveDate = false;

            int intDays = (int)(temp & 0xffff);
            temp >>= 16;
            // Keeps 28 bits of milliseconds, about 74.5 hours, so _hour can reach 74 here.
            temp &= 0xfffffff;
            _frac = (int)(temp % _ciMillisecondsPerSecond) * _ciFractionToMs;
            temp /= _ciMillisecondsPerSecond;
            _sec = (int)(temp % 60);
            temp /= 60;
            _min = (int)(temp % 60);
            temp /= 60;
            _hour = (int)temp;

            // A zero day count leaves the date fields at 0, which GetDayDate reads back as 0; a
            // non-zero count goes through SetDayDate so that DurationGet can read it back as the
            // same day number.
            if (intDays != 0)
            {
                SetDayDate( intDays );
            }
        }

        /// <summary>
        /// Rebuilds the millisecond total, shifts it above the 16-bit day field and adds the low 16
        /// bits of the day number from GetDayDate.
        /// </summary>
        private ulong DurationGet( )
        {
            ulong tempValue = (ulong)_hour;
            tempValue *= 60;
            tempValue += (ulong)_min;
            tempValue *= 60;
            tempValue += (ulong)_sec;
            tempValue *= _ciMillisecondsPerSecond;
            tempValue += (ulong)_frac / _ciFractionToMs;
            tempValue <<= 16;
            long ActDayDate = GetDayDate( );
            tempValue += (ulong)(ActDayDate & 0xffff);
            return tempValue;
        }

        private string DurationString( string shortDateFormat, string timeFormat,
            string amDesignator, string pmDesignator )
        {
            return GetString( shortDateFormat, timeFormat, false, true, false, amDesignator, pmDesignator );
        }

        private bool DurationParse( string datetime, string shortDateFormat, string timeFormat,
            string timeSeparator, string amDesignator, string pmDesignator )
        {
            bool success = ParseDateTimeString( datetime, shortDateFormat, timeFormat, timeSeparator,
                amDesignator, pmDesignator );
            if (success)
            {
                long ActDayDate = GetDayDate( );
                // At most 0xffff days fit the 16-bit day field, and the hour must stay below 24.
                success = ActDayDate >= 0 && ActDayDate <= 0xffff && _hour <= 23;
            }
            _haveDate = false;
            return success;
        }

        /// <summary>
        /// Same layout as Duration, but a non-zero day count is taken relative to _ciDay1984 and
        /// turned into a calendar date. The conversion depends on HasDate, so with
        /// DateUsage.HideDate the day count is dropped entirely.
        /// </summary>
        private void TimeSet( object v )
        {
            long tempValue = Initialize( v );

            int intDays = (int)(tempValue & 0xffff);
            _haveDate = (intDays != 0);
            tempValue >>= 16;
            tempValue &= 0xfffffff;
            _frac = (int)(tempValue % _ciMillisecondsPerSecond) * _ciFractionToMs;
            tempValue /= _ciMillisecondsPerSecond;
            _sec = (int)(tempValue % 60);
            tempValue /= 60;
            _min = (int)(tempValue % 60);
            tempValue /= 60;
            _hour = (int)tempValue;

            if (HasDate)
            {
                SetDayDate( intDays + _ciDay1984 );
            }
        }

        /// <summary>
        /// Subtracts _ciDay1984 only when the day number is at least that large, so a value without
        /// a date (day number 0) packs a zero day field.
        /// </summary>
        private ulong TimeGet( )
        {
            ulong tempValue = (ulong)_hour;
            tempValue *= 60;
            tempValue += (ulong)_min;
            tempValue *= 60;
            tempValue += (ulong)_sec;
            tempValue *= _ciMillisecondsPerSecond;
            tempValue += (ulong)_frac / _ciFractionToMs;
            tempValue <<= 16;

            long tempDays = GetDayDate( );
            if (tempDays >= _ciDay1984)
            {
                tempDays -= _ciDay1984;
            }
            tempValue += (ulong)(tempDays & 0xffff);

            return tempValue;
        }

        private string TimeString( string shortDateFormat, string timeFormat,
            string amDesignator, string pmDesignator )
        {
            return GetString( shortDateFormat, timeFormat, false, true, true, amDesignator, pmDesignator );
        }

        private bool TimeParse( string datetime, string shortDateFormat, string timeFormat,
            string timeSeparator, string amDesignator, string pmDesignator )
        {
            bool success = ParseDateTimeString( datetime, shortDateFormat, timeFormat, timeSeparator,
                amDesignator, pmDesignator );
            // A parsed day number of 0 means no date; otherwise it must lie within 0xffff days
            // after _ciDay1984 so that it fits TimeGet's 16-bit day field.
            success = success && _hour <= 23;
            _haveDate = false;

            if (success)
            {
                long tempDays = GetDayDate( );
                if (tempDays != 0)
                {
                    _haveDate = true;
                    tempDays -= _ciDay1984;
                    success = tempDays >= 0 && tempDays <= 0xffff;
                }
            }

            return success;
        }

        /// <summary>
        /// Decodes a signed count of 1/32000 s. The fraction, seconds, minutes and hours come from
        /// the magnitude of each remainder and the rest is a day count; for a negative input the
        /// time fields are negated afterwards. A value counts as dated when its upper 32 bits are
        /// non-zero, which for a positive value means roughly 1.55 days or more (2^32 / (32000 *
        /// 86400)).
        /// </summary>
        private void TimeValueSet( object v, bool typeIEC )
        {
            long tempValue = Initialize( v );
            _haveDate = ((tempValue >> 32) != 0);
            bool negative = (tempValue < 0);
            _frac = (int)Math.Abs( tempValue % _ciFractionSize );
            tempValue /= _ciFractionSize;
            _sec = (int)Math.Abs( tempValue % 60 );
            tempValue /= 60;
            _min = (int)Math.Abs( tempValue % 60 );
            tempValue /= 60;
            _hour = (int)Math.Abs( tempValue % 24 );
            tempValue /= 24;

            if (HasDate)
            {
                // TimeValueIEC counts days from _ciDay1972, so that offset is added to reach
                // GetDayDate's day number; TimeValue counts from day 0.
                if (typeIEC)
                {
                    tempValue += _ciDay1972;
                }
                SetDayDate( tempValue );
            }
            else
            {
                // Without a date, the day count is kept as a 0-based day in year 0, month 0, so
                // GetDayDate returns it unchanged and GetString prints it as a day prefix.
                _day = (int)tempValue;
            }

            if (negative)
            {
                _frac = -_frac;
                _sec = -_sec;
                _min = -_min;
                _hour = -_hour;
            }
        }

        /// <summary>
        /// Multiplies back up through days, hours, minutes and seconds into 1/32000 s units. The
        /// IEC offset is removed only when the day number is at least _ciDay1972, so values without
        /// a date keep their raw day count.
        /// </summary>
        private long TimeValueGet( bool isIEC )
        {
            long tempValue = GetDayDate( );
            if (tempValue >= _ciDay1972)
            {
                if (isIEC)
                {
                    tempValue -= _ciDay1972;
                }
            }
            tempValue *= 24;
            tempValue += _hour;
            tempValue *= 60;
            tempValue += _min;
            tempValue *= 60;
            tempValue += _sec;
            tempValue *= _ciFractionSize;
            tempValue += _frac;

            return tempValue;
        }

        private string TimeValueString( string shortDateFormat, string timeFormat,
            string amDesignator, string pmDesignator )
        {
            return GetString( shortDateFormat, timeFormat, false, true, true, amDesignator, pmDesignator );
        }

        private bool TimeValueParse( bool typeIEC, string datetime, string shortDateFormat, string timeFormat,
            string timeSeparator, string amDesignator, string pmDesignator )
        {
            bool success = ParseDateTimeString( datetime, shortDateFormat, timeFormat, timeSeparator,
                amDesignator, pmDesignator );
            _haveDate = false;

            if (success)
            {
                long tempDays = GetDayDate( );
                if (tempDays != 0)
                {
                    _haveDate = true;
                    if (typeIEC)
                    {
                        tempDays -= _ciDay1972;
                    }
                    // For IEC, a dated result must not fall before _ciDay1972; a non-IEC value
                    // only needs a non-negative day number.
                    success = tempDays >= 0;
                }
            }

            return success;
        }

        /// <summary>
        /// Resets every value field and _haveDate; _dateUsage is kept.
        /// </summary>
        private void Clear( )
        {
            _year = 0;
            _month = 0;
            _day = 0;
            _hour = 0;
            _min = 0;
            _sec = 0;
            _frac = 0;
            _haveDate = false;
        }

        /// <summary>
        /// Checks that the month is 0-11 and that the day fits that month using leap-year lengths,
        /// e.g. _day 28 in _month 1 passes only in a leap year. On failure every field is cleared,
        /// so callers see a zero value as well as false.
        /// </summary>
        private bool AssertDate( )
        {
            bool isValid = _year <= _ciYearMax
                && _month >= 0 && _month < _ciMonthPerYear
                && _day >= 0;
            if (isValid)
            {
                if (LeapYear( _year ))
                {
                    isValid = _day < _ciDaysPerMonthLeapYear[ _month ];
                }
                else
                {
                    isValid = _day < _ciDaysPerMonth[ _month ];
                }
            }

            if (!isValid)
            {
                Clear( );
            }
            return isValid;
        }

        /// <summary>
        /// Gregorian rule: divisible by 4, except centuries, unless divisible by 400; 1900 is not a
        /// leap year, 2000 is.
        /// </summary>
        private bool LeapYear( int year )
        {
            bool isLeapYear = (year % 4 == 0);
            if (isLeapYear)
            {
                isLeapYear = (year % 100 != 0);
                if (!isLeapYear)
                {
                    isLeapYear = (year % 400 == 0);
                }
            }

            return isLeapYear;
        }

        /// <summary>
        /// Inverse of GetDayDate. It guesses the year as daydate * 4 / 1461, steps the year until
        /// daydate falls within it, then walks through the months. Example: 730525 gives the guess
        /// 2000, whose first day is 730485; that leaves 40 days, 31 of which go to January, giving
        /// _month 1 and _day 9, i.e. 10 February 2000.
        /// </summary>
        private void SetDayDate( long daydate )
        {
            _year = (int)((daydate * 4) / 1461);
            // Month and day are zeroed so that the GetDayDate call below returns the first day of
            // the guessed year.
            _month = 0;
            _day = 0;

            long tempDays = GetDayDate( );
            int yearDays = _ciDayPerYear;
            if (LeapYear( _year ))
            {
                yearDays++;
            }

            while (tempDays > daydate || (tempDays + yearDays) <= daydate)
            {
                if (tempDays > daydate)
                {
                    _year--;
                }
                else
                {
                    _year++;
                }
                tempDays = GetDayDate( );
                yearDays = _ciDayPerYear;
                if (LeapYear( _year ))
                {
                    yearDays++;
                }
            }

            int[] ciMonthDays = _ciDaysPerMonth;
            if (LeapYear( _year ))
            {
                ciMonthDays = _ciDaysPerMonthLeapYear;
            }

            int monthExDays = (int)(daydate - tempDays);
            // Each pass consumes one whole month; monthExDays is below the year's length, so the
            // index stays within the 12 entries.
            while (monthExDays >= ciMonthDays[ _month ])
            {
                monthExDays -= ciMonthDays[ _month++ ];
            }

            _day = monthExDays;
        }

        /// <summary>
        /// Counts the days from year 0 to the start of _year with Gregorian leap corrections, then
        /// adds the months before _month and the _day. Example: 2000 gives 730000 + 2003 / 4 - 1999
        /// / 100 + 1999 / 400 = 730000 + 500 - 19 + 4 = 730485 for 1 January. Year 0 with month and
        /// day 0 gives 0, which callers treat as no date.
        /// </summary>
        private long GetDayDate( )
        {
            long tempDays = (long)_year * _ciDayPerYear;
            tempDays += (_year + 3) / 4; // julian leap years
            tempDays -= (_year - 1) / 100; // the 100's are not leap years
            tempDays += (_year - 1) / 400; // the 400's are leap years

            int[] ciMonthDays = _ciDaysPerMonth;
            if (LeapYear( _year ))
            {
                ciMonthDays = _ciDaysPerMonthLeapYear;
            }
            for (int i = 0; i < _month; i++)
            {
                tempDays += ciMonthDays[ i ];
            }
            tempDays += _day;

            return tempDays;
        }

        /// <summary>
        /// Clears the fields and converts v to long; any conversion exception yields 0 instead of
        /// propagating, so an unconvertible value decodes as all-zero fields.
        /// </summary>
        private long Initialize( object v )
        {
            Clear( );
            long rawValue = 0;
            try
            {
                rawValue = Convert.ToInt64( v );
            }
            catch (Exception)
            {
            }

            return rawValue;
        }

        /// <summary>
        /// With a date, it prints the date, a space and the time, and hideMillisecondsOnDate then
        /// forces the milliseconds off. Without a date, a positive day number is printed as a
        /// prefix such as "3." before the time, the same form ParseDateTimeString accepts as a day
        /// prefix.
        /// </summary>
        private string GetString( string shortDateFormat, string timeFormat, bool hideMilliseconds,
            bool hide0Milliseconds, bool hideMillisecondsOnDate, string amDesignator, string pmDesignator )
        {
            string strResult = string.Empty;
            if (HasDate)
            {
                strResult = GetShortDateString( shortDateFormat );
                strResult += " ";
                if (hideMillisecondsOnDate)
                {
                    hideMilliseconds = true;
                }
            }
            else
            {
                long days = GetDayDate( );
                if (days > 0)
                {
                    strResult = string.Format( "{0}.", days );
                }
            }
            strResult += GetShortTimeString( timeFormat, hideMilliseconds, hide0Milliseconds,
                amDesignator, pmDesignator );

            return strResult;
        }

        /// <summary>
        /// Uppercases the format, so "mm" means month here, then collapses each run of Y, M or D
        /// into one element whose run length sets its zero-padded width; other characters are
        /// copied. Example: "dd.MM.yyyy" for 5 November 2020 gives "05.11.2020"; a "yy" run still
        /// prints 2020 because the d format pads but does not truncate.
        /// </summary>
        private string GetShortDateString( string shortDateFormat )
        {
            string strResult = string.Empty;
            int len = 0; // Number of elements so far
            char lastChar = (char)0;

            shortDateFormat = shortDateFormat.ToUpper( CultureInfo.InvariantCulture );

            for (int i = 0; i < shortDateFormat.Length; i++)
            {
                char thisChar = shortDateFormat[ i ];
                if (thisChar == _ccDateElementDay || thisChar == _ccDateElementMonth
                    || thisChar == _ccDateElementYear)
                {
                    if (len == 0)
                    {
                        lastChar = thisChar;
                        len = 1;
                    }
                    else if (lastChar == thisChar)
                    {
                        len++;
                    }
                    else
                    {
                        // A different element letter ends the current run, e.g. "DDMM" emits the
                        // day before starting the month.
                        strResult += DatePartString( lastChar, len );
                        lastChar = thisChar;
                        len = 1;
                    }
                }
                else
                {
                    // Ordinary string literal
                    if (len > 0)
                    {
                        strResult += DatePartString( lastChar, len );
                        len = 0;
                    }
                    strResult += thisChar;
                }
            }
            // Flushes a run that reaches the end of the format.
            if (len > 0)
            {
                strResult += DatePartString( lastChar, len );
            }
            return strResult;
        }

        /// <summary>
        /// Uses the same run grouping as the date version, but H and h are compared
        /// case-sensitively, so 24-hour and 12-hour runs differ, while m, s and t count as M, S and
        /// T. The run's original letter is passed on, so TimePartString can tell h from H.
        /// </summary>
        private string GetShortTimeString( string timeFormat, bool hideMilliseconds,
            bool hide0Milliseconds, string amDesignator, string pmDesignator )
        {
            string strResult = string.Empty;
            int len = 0; // Number of elements so far
            char lastChar = (char)0;

            for (int i = 0; i < timeFormat.Length; i++)
            {
                char thisChar = timeFormat[ i ];
                if (thisChar == _ccTimeElementHour24 || thisChar == _ccTimeElementHour12
                    || thisChar.ToString( ).ToUpper( CultureInfo.InvariantCulture )[ 0 ] == _ccTimeElementMinute
                    || thisChar.ToString( ).ToUpper( CultureInfo.InvariantCulture )[ 0 ] == _ccTimeElementSecond
                    || thisChar.ToString( ).ToUpper( CultureInfo.InvariantCulture )[ 0 ] == _ccTimeElementAmPm)
                {
                    if (len == 0)
                    {
                        lastChar = thisChar;
                        len = 1;
                    }
                    else if (lastChar == thisChar)
                    {
                        len++;
                    }
                    else
                    {
                        strResult += TimePartString( lastChar, len, hideMilliseconds, hide0Milliseconds,
                            amDesignator, pmDesignator );
                        lastChar = thisChar;
                        len = 1;
                    }
                }
                else
                {
                    // Ordinary string literal - add it
                    if (len > 0)
                    {
                        strResult += TimePartString( lastChar, len, hideMilliseconds, hide0Milliseconds,
                            amDesignator, pmDesignator );
                        len = 0;
                    }
                    strResult += thisChar;
                }
            }
            if (len > 0)
            {
                strResult += TimePartString( lastChar, len, hideMilliseconds, hide0Milliseconds,
                    amDesignator, pmDesignator );
            }
            return strResult;
        }

        /// <summary>
        /// Any letter other than M or D prints the year. Month and day are shifted back to 1-based,
        /// and the run length becomes the d format width, e.g. len 2 builds "{0:d2}".
        /// </summary>
        private string DatePartString( char element, int len )
        {
            int value = _year;
            if (element == _ccDateElementMonth)
            {
                value = _month + 1;
            }
            else if (element == _ccDateElementDay)
            {
                value = _day + 1;
            }

            string format = string.Format( "{{0:d{0}}}", len );
            return string.Format( format, value );
        }

        private string TimePartString( char element, int len, bool hideMilliseconds,
            bool hide0Milliseconds, string amDesignator, string pmDesignator )
        {
            int value = 0;
            // The letter is uppercased for the switch, so h reaches the hour case, and element
            // itself then tells h apart from H.
            char upperChar = element.ToString( ).ToUpper( CultureInfo.InvariantCulture )[ 0 ];
            string valueString = null;
            bool isNumeric = true;

            switch (upperChar)
            {
            case _ccTimeElementMinute:
                value = _min;
                break;
            case _ccTimeElementSecond:
                value = _sec;
                break;
            case _ccTimeElementHour24:
                value = _hour;
                // Lowercase h maps 0 to 12 and 13-23 to 1-11, e.g. hour 0 prints 12 and hour 15
                // prints 3; 12 stays 12.
                if (element == _ccTimeElementHour12)
                {
                    if (value == 0)
                    {
                        value = 12;
                    }
                    else if (value > 12)
                    {
                        value -= 12;
                    }
                }
                break;
            case _ccTimeElementAmPm:
                isNumeric = false;
                // Hours 0-11 use the AM designator and hours 12-23 use the PM one.
                if (_hour < 12)
                {
                    valueString = amDesignator;
                }
                else
                {
                    valueString = pmDesignator;
                }
                break;
            }

            if (isNumeric)
            {
                string format = string.Format( "{{0:d{0}}}", len );
                valueString = string.Format( format, value );

                if (upperChar == _ccTimeElementSecond)
                {
                    if (!hideMilliseconds)
                    {
                        // hide0Milliseconds drops the suffix only when the fraction is exactly
                        // zero.
                        if ((_frac != 0) || !hide0Milliseconds)
                        {
                            // Rounds 1/32000 s units to the nearest millisecond by adding half of
                            // 32. The cap makes e.g. 31999, which rounds to 1000, print as .999
                            // instead of carrying into the seconds.
                            int millis = (_frac + _ciFractionToMs / 2) / _ciFractionToMs;
                            if (millis >= _ciMillisecondsPerSecond)
                            {
                                millis = _ciMillisecondsPerSecond - 1;
                            }
                            valueString += string.Format( ".{0:d3}", millis );
                        }
                    }
                }
            }

            return valueString;
        }

        /// <summary>
        /// Walks the uppercased format once: each run of Y, M or D consumes one optionally signed
        /// integer, and every other format character must equal the next input character. It
        /// succeeds only when the input is used up, all three elements were read and AssertDate
        /// accepts the result. Example: "DD.MM.YYYY" with "05.11.2020" reads 5, 11 and 2020. The
        /// fields are not cleared first.
        /// </summary>
        private bool ParseDateString( string date, string shortDateFormat )
        {
            bool haveYear = false;
            bool haveMonth = false;
            bool haveDay = false;
            bool success = true; // Optimist
            Match match = null;

            date = date.Trim( );
            shortDateFormat = shortDateFormat.Trim( );
            shortDateFormat = shortDateFormat.ToUpper( CultureInfo.InvariantCulture );

            int pos = 0;
            for (int loop = 0; success && loop < shortDateFormat.Length && pos < date.Length; loop++)
            {
                char thisChar = shortDateFormat[ loop ];
                if (thisChar == _ccDateElementYear || thisChar == _ccDateElementMonth
                    || thisChar == _ccDateElementDay)
                {
                    int number = 0;
                    // Reads an optional "-" and digits at the current position; format letters
                    // only ever match numbers, never month names.
                    match = Regex.Match( date.Substring( pos ), "^(-{0,1}[0-9]+)" );
                    success = match.Success && ParseNumber( match.Captures[ 0 ].Value, out number );
                    if (success)
                    {
                        if (thisChar == _ccDateElementYear)
                        {
                            _year = number;
                            haveYear = true;
                        }
                        else if (thisChar == _ccDateElementMonth)
                        {
                            _month = number - 1;
                            haveMonth = true;
                        }
                        else
                        {
                            _day = number - 1;
                            haveDay = true;
                        }
                        while (++loop < shortDateFormat.Length && thisChar == shortDateFormat[ loop ]) ;
                        loop--;
                        // Steps past the first matched character, which may be a "-" sign, then
                        // over the remaining digits.
                        pos++;

                        while (pos < date.Length && date[ pos ] >= '0' && date[ pos ] <= '9')
                        {
                            pos++;
                        }
                    }
                }
                else
                {
                    if (date.Length > pos)
                    {
                        // A literal format character must appear exactly at this position; extra
                        // separators are not skipped.
                        success = (date[ pos++ ] == thisChar);
                    }
                    else
                    {
                        success = false;
                    }
                }
            }
            // The loop also stops when the input runs out, so leftover input is caught here, and a
            // missing element is caught by the have flags below.
            if (pos != date.Length)
            {
                success = false;
            }
            success = success && haveYear && haveMonth && haveDay;
            if (success)
            {
                success = AssertDate( );
            }
            return success;
        }

        /// <summary>
        /// Clears the fields, splits the trimmed text at spaces into at most three parts and
        /// assigns them to a date, a time (any part containing timeSeparator) and an AM/PM
        /// designator, in any order. The time is tried against four patterns: day prefix with
        /// fraction, fraction, day prefix, plain. A day prefix such as "3." is added to the parsed
        /// date's day number. Failure or an out-of-range field clears everything.
        /// </summary>
        private bool ParseDateTimeString( string datetime, string shortDateFormat, string timeFormat,
            string timeSeparator, string amDesignator, string pmDesignator )
        {
            bool success = true; // Optimist
            Clear( );
            datetime = datetime.Trim( );
            string dateString = string.Empty;
            string timeString = string.Empty;

            string part1 = string.Empty;
            string part2 = string.Empty;
            string part3 = string.Empty;

            // Any comma fails the parse outright.
            int indexComma = datetime.IndexOf( ',' );
            if (indexComma >= 0)
            {
                success = false;
            }
            else
            {
                indexComma = datetime.IndexOf( ' ' );
                if (indexComma > 0)
                {
                    part1 = datetime.Substring( 0, indexComma );
                    part2 = datetime.Substring( indexComma + 1 );
                    part2 = part2.TrimStart( );
                    indexComma = part2.IndexOf( ' ' );
                    if (indexComma > 0)
                    {
                        part3 = part2.Substring( indexComma + 1 );
                        part3 = part3.TrimStart( );
                        part2 = part2.Substring( 0, indexComma );
                        // A fourth space-separated part fails the parse.
                        if (part3.IndexOf( ' ' ) > 0)
                        {
                            success = false;
                        }
                        else if (!IsDesignator( part1, amDesignator, pmDesignator ) && !IsTime( part1, timeSeparator ))
                        {
                            // Try part1 as date
                            dateString = part1;
                            // part1 is the date here; the time and designator are joined time
                            // first, e.g. "PM 3:15" becomes "3:15 PM", so the time pattern sees
                            // the same order whichever way they arrived.
                            if (IsTime( part2, timeSeparator ) && IsDesignator( part3, amDesignator, pmDesignator ))
                            {
                                timeString = part2 + ' ' + part3;
                            }
                            else if (IsTime( part3, timeSeparator ) && IsDesignator( part2, amDesignator, pmDesignator ))
                            {
                                timeString = part3 + ' ' + part2;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                        else if (!IsDesignator( part3, amDesignator, pmDesignator ) && !IsTime( part3, timeSeparator ))
                        {
                            // Try part3 as date
                            dateString = part3;
                            // Same arrangement, with part3 as the date.
                            if (IsTime( part1, timeSeparator ) && IsDesignator( part2, amDesignator, pmDesignator ))
                            {
                                timeString = part1 + ' ' + part2;
                            }
                            else if (IsTime( part2, timeSeparator ) && IsDesignator( part1, amDesignator, pmDesignator ))
                            {
                                timeString = part2 + ' ' + part1;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                    }
                    else
                    {
                        // Timestamp parts are 2
                        if (!IsDesignator( part1, amDesignator, pmDesignator ) && !IsTime( part1, timeSeparator )
                            && IsTime( part2, timeSeparator ))
                        {
                            // With two parts, either they are a date and a time in either order,
                            // or they are a time and a designator with no date.
                            dateString = part1;
                            timeString = part2;
                        }
                        else if (!IsDesignator( part2, amDesignator, pmDesignator )
                            && !IsTime( part2, timeSeparator ) && IsTime( part1, timeSeparator ))
                        {
                            dateString = part2;
                            timeString = part1;
                        }
                        else if ((IsDesignator( part1, amDesignator, pmDesignator ) && IsTime( part2, timeSeparator ))
                            || (IsTime( part1, timeSeparator ) && IsDesignator( part2, amDesignator, pmDesignator )))
                        {
                            // No date part here; the two parts are joined in their original order.
                            timeString = part1 + ' ' + part2;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }
                else
                {
                    // Timestamp parts is one (or zero)
                    if (IsTime( datetime, timeSeparator ))
                    {
                        // A single part that contains the time separator is a time; anything else
                        // that is not a designator is a date.
                        timeString = datetime;
                    }
                    else if (!IsDesignator( datetime, amDesignator, pmDesignator ))
                    {
                        dateString = datetime;
                    }
                    else
                    {
                        success = false;
                    }
                }
            }

            if (success && dateString.Length > 0)
            {
                success = ParseDateString( dateString, shortDateFormat );
            }

            if (success && timeString.Length > 0)
            {
                string hideFractionFormat = null;
                string hideFractionMatch = null;
                string useFractionFormat = null;
                string useFractionMatch = null;

                // Builds two patterns from the same time format, one with a fraction group after
                // the seconds and one without.
                success = SetupTimeMatch( timeFormat, false, timeSeparator, amDesignator,
                    pmDesignator, out hideFractionMatch, out hideFractionFormat ) &&
                    SetupTimeMatch( timeFormat, true, timeSeparator, amDesignator,
                    pmDesignator, out useFractionMatch, out useFractionFormat );
                if (success)
                {
                    Match match = null;
                    long days = 0;
                    bool haveFrac = false;
                    string fracString = string.Empty;

                    // Text longer than _ciMaxParseLength fails before any regular expression runs.
                    if (timeString.Length > _ciMaxParseLength)
                    {
                        success = false;
                    }
                    else
                    {
                        // Date prefix
                        match = Regex.Match( timeString, "^(-?[0-9]+)\\." + useFractionMatch + "$",
                            RegexOptions.IgnoreCase );
                        // Group 1 is the day prefix, so MatchTime starts reading time groups at
                        // offset 1.
                        if (match.Success && ParseNumber( match.Groups[ 1 ].Value, out days ) &&
                            MatchTime( match, 1, useFractionFormat, amDesignator, pmDesignator ))
                        {
                            // Adds the prefix days to the day number of any date parsed above, or
                            // to 0, and rewrites year, month and day from the sum; e.g.
                            // "2.10:00:00" with no date gives day number 2.
                            days += GetDayDate( );
                            SetDayDate( days );
                        }
                        else
                        {
                            // When the fraction forms fail, it falls back to the forms without a
                            // fraction, trying the day prefix first.
                            match = Regex.Match( timeString, "^" + useFractionMatch + "$", RegexOptions.IgnoreCase );
                            if (!match.Success || !MatchTime( match, 0, useFractionFormat, amDesignator, pmDesignator ))
                            {
                                // No fraction - try with date prefix first
                                match = Regex.Match( timeString, "^(-?[0-9]+)\\." + hideFractionMatch + "$",
                                    RegexOptions.IgnoreCase );
                                if (match.Success && ParseNumber( match.Groups[ 1 ].Value, out days ) &&
                                    MatchTime( match, 1, hideFractionFormat, amDesignator, pmDesignator ))
                                {
                                    days += GetDayDate( );
                                    SetDayDate( days );
                                }
                                else
                                {
                                    match = Regex.Match( timeString, "^" + hideFractionMatch + "$",
                                        RegexOptions.IgnoreCase );
                                    // Only this last attempt sets success; an earlier match leaves
                                    // it true.
                                    success = match.Success && MatchTime( match, 0, hideFractionFormat, amDesignator,
                                        pmDesignator );
                                }
                            }
                        }

                        if (haveFrac)
                        {
                            long fraction = 0;
                            for (int i = 0; i < _ciFractionDigitNumber; i++)
                            {
                                fraction *= 10;
                                if (i < fracString.Length)
                                {
                                    if (fracString[ i ] < '0' || fracString[ i ] > '9')
                                    {
                                        success = false;
                                        break;
                                    }
                                    fraction += fracString[ i ] - '0';
                                }
                            }
                            fraction = fraction * _ciFractionSize + _ciFractionSize - 1;
                            fraction /= _ciFractionDigitsFactor;
                            _frac = (int)fraction;
                        }
                    }
                }
            }

            // The final range check covers every path, and Clear on failure keeps a half-parsed
            // value from remaining in the fields.
            success = success && _hour < 24 && _min < 60 && _sec < 60 && _frac < _ciFractionSize;
            if (!success)
            {
                Clear( );
            }

            return success;
        }

        /// <summary>
        /// Turns a time format into a regex string plus a letter list in group order. Each run of
        /// H, M or S, in either case, becomes a signed-number group, T becomes an alternation of
        /// the two designators, "." is escaped, other characters are copied and repeated spaces
        /// collapse into one. With fraction set, an F group follows the seconds.
        /// </summary>
        private bool SetupTimeMatch( string timeFormat, bool fraction, string timeSeparator,
            string amDesignator, string pmDesignator, out string match, out string format )
        {
            bool success = false;

            match = string.Empty;
            format = string.Empty;

            timeFormat = timeFormat.Trim( );
            char lastChar = (char)0;
            for (int loop = 0; loop < timeFormat.Length; loop++)
            {
                char thisChar = timeFormat[ loop ].ToString( ).ToUpper( CultureInfo.InvariantCulture )[ 0 ];
                if (thisChar == _ccTimeElementHour24 || thisChar == _ccTimeElementMinute
                    || thisChar == _ccTimeElementSecond || thisChar == _ccTimeElementAmPm)
                {
                    if (lastChar != thisChar)
                    {
                        format += thisChar;
                        if (thisChar == _ccTimeElementAmPm)
                        {
                            match += '(' + amDesignator + '|' + pmDesignator + ')';
                        }
                        else
                        {
                            match += "(-?[0-9]+)";
                            if (fraction && thisChar == _ccTimeElementSecond)
                            {
                                format += 'F'; // Fraction
                                match += "\\.(-?[0-9]+)";
                            }
                        }
                    }
                }
                else
                {
                    if (thisChar == '.')
                    {
                        match += "\\.";
                    }
                    else if (thisChar != ' ' || lastChar != ' ')
                    {
                        // Plain text - copy this
                        match += thisChar;
                    }
                }
                lastChar = thisChar;
            }
            // A format with only hours and minutes gets a seconds group after timeSeparator.
            // Example: "HH:mm" with ":" yields the letters HMS, or HMSF with fraction, so the
            // parsed text must still include seconds.
            if (format.Length == 2 && format.IndexOf( _ccTimeElementHour24 ) >= 0
                && format.IndexOf( _ccTimeElementMinute ) >= 0)
            {
                if (timeSeparator == ".")
                {
                    match += "\\.";
                }
                else
                {
                    match += timeSeparator;
                }
                match += "(-?[0-9]+)";
                format += _ccTimeElementSecond;
                if (fraction)
                {
                    format += 'F'; // Fraction
                    match += "\\.(-?[0-9]+)";
                }
            }
            // Valid only with hours, minutes and seconds and at most five letters, the longest
            // list being H, M, S, F and T.
            success = format.Length <= 5
                    && format.IndexOf( _ccTimeElementHour24 ) >= 0
                    && format.IndexOf( _ccTimeElementMinute ) >= 0
                    && format.IndexOf( _ccTimeElementSecond ) >= 0;
            return success;
        }

        /// <summary>
        /// Reads the regex groups after matchOffset, in the order of timeElements, into the time
        /// fields, checking each number's range. A designator then requires an hour of 1-12 and
        /// converts it, e.g. 12 AM becomes 0 and 3 PM becomes 15.
        /// </summary>
        private bool MatchTime( Match m, int matchOffset, string timeElements,
            string amDesignator, string pmDesignator )
        {
            bool isGood = false;
            // Group 0 is the whole match, hence the + 1 on the count.
            if (m.Success && m.Groups.Count >= timeElements.Length + matchOffset + 1)
            {
                bool gotAmPm = false;
                bool isPm = false;

                // Extract each part based on matched length
                isGood = true;

                for (int loop = 0; isGood && loop < timeElements.Length; loop++)
                {
                    string partString = m.Groups[ matchOffset + loop + 1 ].Value;
                    char thisChar = timeElements[ loop ];
                    thisChar = thisChar.ToString( ).ToUpper( CultureInfo.InvariantCulture )[ 0 ];

                    switch (thisChar)
                    {
                    case _ccTimeElementHour24:
                        isGood = ParseNumber( partString, out _hour ) && _hour < 24;
                        break;
                    case _ccTimeElementMinute:
                        isGood = ParseNumber( partString, out _min ) && _min < 60;
                        break;
                    case _ccTimeElementSecond:
                        isGood = ParseNumber( partString, out _sec ) && _sec < 60;
                        break;
                    // Reads up to six digits as decimal places and scales them to 1/32000 s.
                    // Example: ".5" reads 500000, times 32000 plus 31999, divided by 1000000,
                    // giving 16000; ".001" gives 32, one millisecond. A sign or other non-digit
                    // fails the match.
                    case 'F':
                        {
                            long fraction = 0;
                            int i = 0;
                            for (; i < _ciFractionDigitNumber; i++)
                            {
                                fraction *= 10;
                                if (i < partString.Length)
                                {
                                    if (partString[ i ] < '0' || partString[ i ] > '9')
                                    {
                                        isGood = false;
                                        break;
                                    }
                                    fraction += partString[ i ] - '0';
                                }
                            }
                            fraction = fraction * _ciFractionSize + _ciFractionSize - 1;
                            fraction /= _ciFractionDigitsFactor;
                            _frac = (int)fraction;
                        }
                        break;
                    case _ccTimeElementAmPm:
                        isGood = IsDesignator( partString, amDesignator, pmDesignator );
                        // PM is recognised ignoring case; any other accepted designator counts as
                        // AM.
                        if (string.Compare( partString, pmDesignator, true, CultureInfo.InvariantCulture ) == 0)
                        {
                            isPm = true;
                        }
                        gotAmPm = true;
                        break;
                    }
                }
                if (isGood)
                {
                    if (gotAmPm)
                    {
                        isGood = _hour > 0 && _hour <= 12;
                        if (isGood)
                        {
                            if (isPm)
                            {
                                if (_hour < 12)
                                {
                                    _hour += 12;
                                }
                            }
                            else if (_hour == 12)
                            {
                                _hour = 0;
                            }
                        }
                    }
                }
            }
            return isGood;
        }

        /// <summary>
        /// Parses as long first, then fails rather than truncating when the value does not fit an
        /// int.
        /// </summary>
        private bool ParseNumber( string text, out int number )
        {
            long longnumber = 0;
            number = 0;
            bool success = ParseNumber( text, out longnumber );
            if (success && longnumber <= int.MaxValue && longnumber >= int.MinValue)
            {
                number = (int)longnumber;
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Uses long.Parse with the current culture; any exception, such as for empty text or
        /// overflow, becomes false with number 0.
        /// </summary>
        private bool ParseNumber( string text, out long number )
        {
            bool success = true;
            number = 0;
            try
            {
                number = long.Parse( text ); // text might not be convertible to an integer
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// A part counts as a time whenever it contains timeSeparator anywhere.
        /// </summary>
        private bool IsTime( string text, string timeSeparator )
        {
            bool isTime = false;
            if (text != null)
            {
                isTime = text.IndexOf( timeSeparator ) >= 0;
            }
            return isTime;
        }

        /// <summary>
        /// True when the text contains a non-empty AM or PM designator as a case-sensitive
        /// substring, so "10PM" also counts as a designator.
        /// </summary>
        private bool IsDesignator( string text, string amDesignator, string pmDesignator )
        {
            bool isDesignator = false;
            if (text != null)
            {
                isDesignator = (amDesignator != null && amDesignator.Length > 0
                    && text.IndexOf( amDesignator ) >= 0)
                    || (pmDesignator != null && pmDesignator.Length > 0
                    && text.IndexOf( pmDesignator ) >= 0);
            }
            return isDesignator;
        }
    }
}
