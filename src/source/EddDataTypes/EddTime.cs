using System;

namespace ZenbeFen.EddDataTypes
{
    /// <summary>
    /// The <c>TIME</c> data type is represented on the EDD by the <c>EddTime</c> type.
    /// </summary>
    public struct EddTime
    {
        #region Private fields

        /// <summary>
        /// Internal <c>DateTime</c> value
        /// </summary>
        private readonly DateTime _Value;

        #endregion
        // end private fields

        #region Constructors

        /// <summary>
        /// Creates instance of <c>EddTime</c>
        /// </summary>
        /// <param name="days">Days</param>
        /// <param name="miliseconds">Miliseconds</param>
        public EddTime(int days, int miliseconds)
        {
            this._Value = EddTime.CreateTime(days, miliseconds);
        }

        /// <summary>
        /// Constructs <c>EddTime</c> from <c>DateTime</c>
        /// </summary>
        /// <param name="time">Source <c>DateTime</c></param>
        public EddTime(DateTime time)
        {
            int days = 0;
            int miliseconds = 0;

            // The epoch is 1984-01-01; earlier times encode as zero, which is the epoch itself.
            if (time.Year >= 1984)
            {
                TimeSpan diff = time.Subtract(new DateTime(1984, 1, 1));
                // Days saturate at 65535 (about 179 years); surplus days stay in the remainder.
                days = diff.Days > ushort.MaxValue ? ushort.MaxValue : diff.Days;

                diff = diff.Subtract(TimeSpan.FromDays(days));
                // Rounds to the nearest millisecond.
                miliseconds = Convert.ToInt32(diff.TotalMilliseconds);
            }

            this._Value = EddTime.CreateTime(days, miliseconds);
        }

        /// <summary>
        /// Constructs <c>EddTime</c> from raw time data
        /// </summary>
        /// <param name="time">Raw data</param>
        public EddTime(UInt64 time)
        {
            // convert to byte according to specs
            int days = (int)(time & 0xFFFF);
            // Raw layout as in EddDuration: low 16 bits are days since 1984-01-01, the next 28
            // bits milliseconds. E.g. 0x2932E000001 is 1 day and 43,200,000 ms, which is
            // 1984-01-02 12:00.
            int miliseconds = (int)((time >> 16) & 0xFFFFFFF);

            this._Value = EddTime.CreateTime(days, miliseconds);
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
                // default(EddTime) holds year 1, which CreateTime never produces; it reads as the
                // epoch.
                if (this._Value.Year >= 1984)
                {
                    return this._Value;
                }

                // ensure that uninteresting values are stripped
                return new DateTime(1984, 1, 1);
            }
        }

        #endregion
        // end public properties

        #region Private helper methods

        /// <summary>
        /// Ensures parameter values are within the boundaries.
        /// </summary>
        /// <param name="days">Days</param>
        /// <param name="miliseconds">Miliseconds</param>
        /// <returns>Constructed datetime</returns>
        private static DateTime CreateTime(int days, int miliseconds)
        {
            // ensure values are in range
            days = days > ushort.MaxValue ? ushort.MaxValue : days;
            // Milliseconds are capped at 28 bits (about 74.5 hours), so they may spill past one
            // day into the date.
            miliseconds = miliseconds > 0xFFFFFFF ? 0xFFFFFFF : miliseconds;

            DateTime retval = new DateTime(1984, 1, 1);
            retval = retval.Add(TimeSpan.FromDays(days).Add(TimeSpan.FromMilliseconds(miliseconds)));

            return retval;
        }

        #endregion
        // end private helper methods

        #region Public static methods

        /// <summary>
        /// Parses the string value and return its <c>EddTime</c> representation
        /// </summary>
        /// <param name="value">Value in string</param>
        /// <returns><c>EddTime</c> representation</returns>
        public static EddTime Parse(string value)
        {
            // DateTime.Parse follows the current culture.
            return new EddTime(DateTime.Parse(value));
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
            return this.Value.ToString("G");
        }

        /// <summary>
        /// Returns the raw value stored in the EddTime
        /// </summary>
        /// <returns>Raw data</returns>
        public UInt64 ToUInt64()
        {
            UInt64 retVal = 0;

            if (this.Value.Year >= 1984)
            {
                TimeSpan orig = this.Value.Subtract(new DateTime(1984, 1, 1));
                UInt64 days = (UInt64)orig.Days;
                orig = orig.Subtract(TimeSpan.FromDays(days));
                // Only the sub-day remainder, below 86,400,000 ms, goes into the 28-bit field,
                // mirroring the raw constructor.
                retVal = Convert.ToUInt64(orig.TotalMilliseconds);
                retVal <<= 16;
                retVal |= days;
            }

            return retVal;
        }

        #endregion
    }
}
