using System;

namespace ZenbeFen.EddDataTypes
{
	/// <summary>
	/// The <c>DATE</c> data type is represented on the EDD by the <c>EddDate</c> type.
	/// </summary>
	public struct EddDate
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
		/// Creates instance of <c>EddDate</c>
		/// </summary>
		/// <param name="year">Year</param>
		/// <param name="month">Month</param>
		/// <param name="day">Day</param>
		public EddDate(byte year, byte month, byte day)
		{
			// Out-of-range month and day are clamped, not rejected; the year is an offset from
			// 1900, so 0..255 covers 1900..2155.
			this._Value = EddDate.CreateDate(year, month, day);
		}

		/// <summary>
		/// Constructs <c>EddDate</c> from <c>DateTime</c>
		/// </summary>
		/// <param name="date">Source <c>DateTime</c></param>
		public EddDate(DateTime date) 
		{
			// convert to byte according to specs
			byte year = date.Year < 1900 ? (byte)0 : date.Year > 2155 ? (byte)255 : (byte)(date.Year - 1900);
			// Years outside 1900..2155 saturate to 0 or 255 while month and day are kept, so
			// 2200-03-04 becomes 2155-03-04.
			byte month = (byte)date.Month;
			byte day = (byte)date.Day;

			this._Value = EddDate.CreateDate(year, month, day);
		}

		/// <summary>
		/// Constructs <c>EddDate</c> from raw date data
		/// </summary>
		/// <param name="date">Raw data</param>
		public EddDate(UInt32 date)
		{
			// convert to byte according to specs
			byte year = Convert.ToByte(date & 0xFF);
			// Byte 0 is the year offset, byte 1 the month and byte 2 the day; byte 3 is ignored.
			// E.g. 0x000F0C7B gives 2023-12-15.
			byte month = Convert.ToByte((date >> 8) & 0xFF);
			byte day = Convert.ToByte((date >> 16) & 0xFF);

            this._Value = EddDate.CreateDate(year, month, day);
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
				// default(EddDate) holds DateTime.MinValue, which CreateDate never produces; it
				// reads as 1900-01-01.
				if (this._Value.Year >= 1900)
				{
					return this._Value;
				}

				return new DateTime(1900, 1, 1);
			}
		}
		
		#endregion
		// end public properties

		#region Private static methods

		/// <summary>
		/// Ensures parameter values are within the boundaries.
		/// </summary>
		/// <param name="year">Year</param>
		/// <param name="month">Month</param>
		/// <param name="day">Day</param>
		/// <returns>Constructed datetime</returns>
		private static DateTime CreateDate(byte year, byte month, byte day)
		{
			// ensure month is in a valid range
			month = month < 1 ? (byte)1 : month > 12 ? (byte)12 : month;

            // ensure day is in a month range
            int daysInMonth = DateTime.DaysInMonth(1900 + year, month);
            // Day 0 becomes 1, and day 31 in February 1900 becomes 28.
            day = day < 1 ? (byte)1 : day > daysInMonth ? (byte)daysInMonth : day;
			
			return new DateTime(1900 + year, month, day);
		}

		#endregion
		// end private static methods

		#region Public static methods

		/// <summary>
		/// Parses the string value and return its EddDate representation
		/// </summary>
		/// <param name="value">Value in string</param>
		/// <returns>EddDate representation</returns>
		public static EddDate Parse(string value)
		{
			return new EddDate(DateTime.Parse(value));
		}

		#endregion
		// end 

		#region Public methods

		/// <summary>
		/// Converts to string
		/// </summary>
		/// <returns>String representation of the value</returns>
		public override string ToString()
		{
			return this.Value.ToShortDateString();
		}

		/// <summary>
		/// Returns the raw value stored in the EddDate
		/// </summary>
		/// <returns>Raw data</returns>
		public UInt32 ToUInt32()
		{
			// Same layout as the UInt32 constructor, so the two round-trip; byte 3 is always zero.
			UInt32 retVal = Convert.ToUInt32(this.Value.Day);
			retVal <<= 8;
			retVal |= Convert.ToUInt32(this.Value.Month);
			retVal <<= 8;
			retVal |= Convert.ToUInt32(this.Value.Year - 1900);

			return retVal;
		}
		
		#endregion
		// end 
	}
}
