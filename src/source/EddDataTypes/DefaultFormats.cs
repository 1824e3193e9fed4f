namespace ZenbeFen.EddDataTypes
{
	/// <summary>
	/// Class is used to store some default representation formats for EddDataTypes
	/// </summary>
	public abstract class DefaultFormats
	{
		#region Constants

		/// <summary>
		/// Used to format <c>float</c> values
		/// This value is used as default value instead of "6".
		/// The minus ("-") sign is removed intentionally. See AE-2029
		/// </summary>
		public const string FloatValues = "F6";

		/// <summary>
		/// Default format of time value if format is empty
		/// </summary>
		public const string Int32TimeValue = "%T";

		#endregion
		// end of constants
	}
}
