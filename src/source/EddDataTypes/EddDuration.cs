using System;

namespace ZenbeFen.EddDataTypes
{
	/// <summary>
	/// The <c>DURATION_Tm</c> and <c>TIME_Tm</c> data types are represented on the EDD by the <c>EddDuration</c> type.
	/// </summary>
	public struct EddDuration
	{
		#region Private fields

		/// <summary>
		/// Internal <c>TimeSpan</c> value
		/// </summary>
		private readonly TimeSpan _Value;

		#endregion
		// end private fields

		#region Constructors

		/// <summary>
		/// Creates instance of <c>EddDuration</c>
		/// </summary>
		/// <param name="days">Days</param>
		/// <param name="miliseconds">Miliseconds</param>
		public EddDuration(UInt16 days, UInt32 miliseconds)
		{
			this._Value = EddDuration.CreateDuration(days, miliseconds);
		}

		/// <summary>
		/// Constructs <c>EddDuration</c> from <c>TimeSpan</c>
		/// </summary>
		/// <param name="duration">Source <c>TimeSpan</c></param>
		public EddDuration(TimeSpan duration) 
		{
			// convert to byte according to specs
			UInt16 days = (UInt16)(duration.Days > UInt16.MaxValue ? UInt16.MaxValue : duration.Days);
			
			// Days saturate at 65535; the rest, including any days beyond that, is carried as
			// milliseconds. E.g. 1.5 days gives 1 day and 43,200,000 ms.
			duration = duration.Subtract(TimeSpan.FromDays(days));
			// Convert.ToUInt32 rounds to the nearest millisecond instead of truncating.
			UInt32 miliseconds = Convert.ToUInt32(duration.TotalMilliseconds);
			
			this._Value = EddDuration.CreateDuration(days, miliseconds);
		}

		/// <summary>
		/// Constructs <c>EddDuration</c> from raw duration data
		/// </summary>
		/// <param name="duration">Raw data</param>
		public EddDuration(UInt64 duration)
		{
			// convert to byte according to specs
			UInt16 days = Convert.ToUInt16(duration & 0xFFFF);
			// Raw layout: low 16 bits are days, the next 28 bits milliseconds; higher bits are
			// ignored.
			UInt32 miliseconds = (UInt32)((duration >> 16) & 0xFFFFFFF);

            this._Value = EddDuration.CreateDuration(days, miliseconds);
		}

		#endregion
		// end constructors

		#region Public properties

		/// <summary>
		/// Gets the contained duration
		/// </summary>
		public TimeSpan Value
		{
			get
			{
				return this._Value;
			}
		}
		
		#endregion
		// end public properties

		#region Private static methods

		/// <summary>
		/// Ensures parameter values are within the boundaries.
		/// </summary>
		/// <param name="days">Days</param>
		/// <param name="miliseconds">Miliseconds</param>
		/// <returns>Constructed duration</returns>
		private static TimeSpan CreateDuration(UInt16 days, UInt32 miliseconds)
		{
			// ensure values are in range
			days = days > UInt16.MaxValue ? UInt16.MaxValue : days;
			// uint.MaxValue / 16 = 268,435,455 = 0xFFFFFFF, the largest 28-bit field, about 74.5
			// hours.
			miliseconds = miliseconds > uint.MaxValue / 16 ? uint.MaxValue / 16 : miliseconds;
			
			return TimeSpan.FromDays(days).Add(TimeSpan.FromMilliseconds(miliseconds));
		}

		#endregion
		// end private static methods

		#region Public static methods

		/// <summary>
		/// Parses the string value and return its EddDuration representation
		/// </summary>
		/// <param name="value">Value in string</param>
		/// <returns>EddDuration representation</returns>
		public static EddDuration Parse(string value)
		{
			// TimeSpan.Parse throws FormatException or OverflowException on bad input.
			return new EddDuration(TimeSpan.Parse(value));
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
			return this.Value.ToString();
		}

		/// <summary>
		/// Returns the raw value stored in the EddDuration
		/// </summary>
		/// <returns>Raw data</returns>
		public UInt64 ToUInt64()
		{
			TimeSpan orig = this.Value;
			UInt64 ui64days = (UInt64)orig.Days;
			// Whole days go to the low 16 bits and the remaining milliseconds above them,
			// mirroring the raw constructor.
			orig = orig.Subtract(TimeSpan.FromDays(ui64days));
			UInt64 retVal = Convert.ToUInt64(orig.TotalMilliseconds);
			retVal <<= 16;
			retVal |= ui64days;

			return retVal;
		}
		
		#endregion
		// end 
	}
}
