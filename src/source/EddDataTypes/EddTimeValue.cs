using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZenbeFen.EddDataTypes
{
	/// <summary>
	/// The <c>TIME_VALUE</c> data type is represented on the EDD by the <c>EddTimeValue</c> type.
	/// This object is variable length and have a specific context: Formatted, Scaled and Time (with date).
	/// The additional nonstandard context can be used to represent HART9 dates.
	/// </summary>
	public class EddTimeValue
	{
		#region Constants

		/// <summary>
		/// Fraction size
		/// </summary>
		const int _ciFractionSize = 32000;

		/// <summary>
		/// Number of seconds in one minute
		/// </summary>
		const int _ciSecondsPerMinute = 60;

		/// <summary>
		/// Number of minutes in one hour
		/// </summary>
		const int _ciMinutesPerHour = 60;

		#endregion
		// end of constants

		#region Enums

		public enum TimeValueSubType
		{
			/// <summary>
			/// Formatted holds a uint time of day in 1/32000 s, Scaled holds a float and WithDate
			/// holds an Int64 handed to TimeHelper.
			/// </summary>
			Formatted,
			Scaled,
			WithDate,
		}

		#endregion
		// end of enums

		#region Fields

		/// <summary>
		/// Contains the value object, this can be di different types
		/// </summary>
		private object _Value = null;
		
		/// <summary>
		/// Tells what kind of value we are handling at the moment.
		/// Can be used to check which value type is needed and how to
		/// interprete this data form
		/// </summary>
		private TimeValueSubType _subType = TimeValueSubType.WithDate;

		#endregion
		// end of fields

        #region Constructors

        /// <summary>
        /// Constructs the <c>Eddtime value</c> with long value
        /// </summary>
        /// <param name="value">Input long value</param>
        public EddTimeValue(long value)
            : this((object)value)
        {
		}

        /// <summary>
        /// Constructs the <c>Eddtime value</c> with float value
        /// </summary>
        /// <param name="value">Input float value</param>
        public EddTimeValue(float value)
            : this((object)value) 
		{
		}

        /// <summary>
        /// Constructs the <c>Eddtime value</c> with uint value
        /// </summary>
        /// <param name="value">Input uint value</param>
        public EddTimeValue(uint value)
            : this((object)value) 
		{
		}

        /// <summary>
        /// Constructs the <c>Eddtime value</c> with object value
        /// </summary>
        /// <param name="value">Input object value</param>
        public EddTimeValue(object value)
		{
			// The boxed type fixes the subtype, and Value unboxes by subtype, so _Value must
			// always match it. A negative int or a ulong above long.MaxValue throws
			// OverflowException.
			if (value is uint || value is int)
			{	// integer values are stored as they are
				_Value = Convert.ToUInt32(value);
				
                _subType = TimeValueSubType.Formatted;
			}
			else if (value is ulong || value is long)
			{	// all long values need converting to signed
				_Value = Convert.ToInt64(value);

                _subType = TimeValueSubType.WithDate;
			}
			else if (value is float || value is double)
			{	// all floating point needs converting to signed
				_Value = Convert.ToSingle(value);
				
				_subType = TimeValueSubType.Scaled;
			}
			else if (value is string)
			{	// need to decide, get all possible values and select the right one
				// Strings are tried as uint, then Int64, then float, all with the invariant
				// culture, and the first that parses wins. E.g. "5" is Formatted, "-5" is WithDate
				// and "5.5" is Scaled.
				string valueAsString = (string)value;

				_Value = null;
				
				Exception conversionException = null;
				for (int i = 0; _Value == null && i < 3; i++)
				{
					try
					{
						switch (i)
						{
							case 0:
								_Value = Convert.ToUInt32(valueAsString, CultureInfo.InvariantCulture);
								_subType = TimeValueSubType.Formatted;
								break;

							case 1:
								_Value = Convert.ToInt64(valueAsString, CultureInfo.InvariantCulture);
								_subType = TimeValueSubType.WithDate;
								break;

							default:
								_Value = Convert.ToSingle(valueAsString, CultureInfo.InvariantCulture);
								_subType = TimeValueSubType.Scaled;
								break;
						}
					}
					catch (Exception fe) when (fe is FormatException || fe is OverflowException)
					{	// let it slide if types are not defined
						// Resetting to null keeps the loop going; only the last failure is kept as
						// the inner exception.
						_Value = null;
						conversionException = fe;
					}
				}

				if (_Value == null)
				{	// the conversion didn't complete correctly
					throw new FormatException("The value has invalid format: " + valueAsString, conversionException);
				}
			}
			else
			{
				throw new NotSupportedException(string.Format("Unhandled type {0}", value.GetType().ToString()));
			}
		}

        #endregion
        // end of constructors

        #region public properties

        /// <summary>
		/// Gets the value of this object.
		/// To get the certain type use <c>Convert.To*</c> functions
		/// </summary>
		public ValueType Value
		{
			get
			{
				ValueType retVal;

				switch (_subType)
				{
					case TimeValueSubType.Formatted:
						// These unboxing casts need the exact stored type, which the constructor
						// guarantees.
						retVal = (UInt32)_Value;
						break;
					
					case TimeValueSubType.Scaled:
						retVal = (float)_Value;
						break;
					
					case TimeValueSubType.WithDate:
						retVal = (Int64)_Value;
						break;
					
					default:
						retVal = null;
						break;
				}

				return retVal;
			}
		}

		/// <summary>
		/// Returns the sub type of current object
		/// </summary>
		public TimeValueSubType SubType
		{
			get
			{
				return _subType;
			}
		}

		#endregion
		// end of public properties

        #region Public methods (static)
        /// <summary>
		/// Parses the input with provided format to obtain new <c>EddTimeValue</c>
		/// </summary>
		/// <param name="value">Value in string representation</param>
		/// <param name="subType">Sub type</param>
		/// <param name="format">Format</param>
        /// <param name="formatSettings">Format settings to apply during conversion from string representation to <c>EddTimeValue</c></param>
		/// <returns>new <c>EddTimeValue</c> object</returns>
		public static EddTimeValue Parse(string value, TimeValueSubType subType, string format, EddVariableValueFormatSettings formatSettings)
		{
			// Null or empty input gives null rather than an exception; WithDate also gives null
			// when TimeHelper.Parse fails.
			EddTimeValue retVal = null;

			if (value != null && value.Length > 0)
			{
				switch(subType)
				{
					case TimeValueSubType.WithDate:
						TimeHelper th = new TimeHelper();
						TimeHelper.VariableType vt = TimeHelper.VariableType.TimeValueIEC;
    					// Only millisecondsSince0 selects TimeValue, and every other setting uses
    					// TimeValueIEC; formatSettings must not be null here.
    					switch (formatSettings.TimeValueDate)
                        {
                            case EddVariableValueFormatSettings.EddTimeValueDateFormat.millisecondsSince0:
    							vt = TimeHelper.VariableType.TimeValue;
    							break;
    						default:
    							break;
    					}
					    if (th.Parse(vt, 
							    value, 
							    CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
							    CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern,
							    CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator,
							    CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator,
							    CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator))
					    {	// we can do this since we have IEC DATE
						    Int64 validResult = Convert.ToInt64(
							    th.Get(vt));

						    // The long overload makes the result WithDate.
						    retVal = new EddTimeValue(validResult);
                        }
                        break;

					case TimeValueSubType.Scaled:
						// Unlike the string constructor, this parses with the current culture.
						retVal = new EddTimeValue(Convert.ToSingle(value));
						break;
					
					case TimeValueSubType.Formatted:
						string toParse = format;
						
						// An empty format falls back to %T, which expands to %H:%M:%S.
						if (toParse == null || toParse == string.Empty)
						{
							toParse = DefaultFormats.Int32TimeValue;
						}
						
						// Gives null when the input does not match the format.
						retVal = ParseFromFormatted(value, toParse);
						break;

					default:
						throw new NotSupportedException("Subtype " + subType.ToString() + " not handled in EddTimeValue.Parse");
				}
			}

			return retVal;
		}

		#endregion
		// end of public methods (static)

		#region Public methods

		/// <summary>
		/// Converts <c>EddTimeValue</c> to string representation.
		/// Since <c>EddTimeValue</c> is a type of variable length it would need additional parameters to format, and this function will
		/// just use default format
		/// </summary>
		/// <returns>String representation of the <c>EddTimeValue</c></returns>
        public override string ToString()
        {
            return ToString(EddVariableValueFormatSettings.Default);
        }

        /// <summary>
        /// Converts <c>EddTimeValue</c> to string representation.
        /// Since <c>EddTimeValue</c> is a type of variable length it would need additional parameters to format, and this function will
        /// just use default format
        /// </summary>
        /// <param name="formatSettings">Format settings to apply during conversion from <c>EddTimeValue</c> to string representation</param>
        /// <returns>String representation of the <c>EddTimeValue</c></returns>
        public string ToString(EddVariableValueFormatSettings formatSettings)
        {
			string retVal = string.Empty;

			switch (_subType)
			{
                case TimeValueSubType.WithDate:
                    retVal = this.ToString(string.Empty, formatSettings);
					break;

				case TimeValueSubType.Scaled:
					retVal = ToString(string.Empty, formatSettings);
					break;
				
				case TimeValueSubType.Formatted:
					// Formatted values always use %T here; WithDate ignores the format entirely.
					retVal = ToString(DefaultFormats.Int32TimeValue, formatSettings);
					break;
			}

			return retVal;
		}

		/// <summary>
		/// Converts <c>EddTimeValue</c> to string representation by specified format
		/// </summary>
		/// <param name="ansicFormat">Format that should be applied on the value (see remarks)</param>
		/// <remarks>
		/// The format is ansic format that is used for scaled and formatted values.
		/// For scaled ones parameter string has standard number (ansic) representation.
		/// For formatted ones parameter string has HART specific representation.
		/// 
		/// Ansic number representation has following format:
		/// <code>
		/// %[flags][width][.precision][h|l][Type]
		/// </code>
		/// where:
		///		flags - '/-/+/ /0/#' - represents an alignment, sign, or leading blanks
		///		width - number of digits we want to display
		///		precision - 
		///		Type - 'cCdiouxXeEfgGnps'
		///		
		///	HART representation of time has following format:
		///		%[HIMpS]SEPARATOR
		///		where:
		///			H - hour
		///			I - hour in 12-h format
		///			M - minutes
		///			p - AM/PM
		///			S - seconds
		///		and:
		///			SEPERATOR - character that replaces ':'
		/// for example "%H:%M:%S"
		/// </remarks>
		/// <returns>Formatted string</returns>
		public string ToString(string ansicFormat, EddVariableValueFormatSettings formatSettings)
		{
			string retVal = string.Empty;

			switch (_subType)
			{
				case TimeValueSubType.WithDate:
                    retVal = ToStringFromWithDate(formatSettings);
					break;
					
				case TimeValueSubType.Scaled:
					// Trim only when non-null; a null format on a Scaled value selects the F6
					// default.
					retVal = ToStringFromScaled(ansicFormat == null ? ansicFormat : ansicFormat.Trim());
					break;
				
				case TimeValueSubType.Formatted:
					if (ansicFormat == null || ansicFormat == string.Empty)
					{
						ansicFormat = DefaultFormats.Int32TimeValue;
					}
					retVal = ToStringFromFormatted(ansicFormat == null ? ansicFormat : ansicFormat.Trim());
					break;
			}

			return retVal;
		}

		#endregion
		// end of Public methods

        #region Private helper methods
        private string ToStringFromScaled(string ansicFormat)
        {
            string retVal = string.Empty;

            if (ansicFormat == null || ansicFormat == string.Empty)
            {
                retVal = ((float)this._Value).ToString(DefaultFormats.FloatValues);
            }
            else
            {
                // After this, %%.2f becomes %.2f and is formatted like it.
                ansicFormat = ansicFormat.Replace("%%", "%");
                ansicFormat = ansicFormat.Replace("{", "{{");
                ansicFormat = ansicFormat.Replace("}", "}}");

                // Groups: optional %, flags, width, .precision, h/l modifier and one conversion
                // letter. Only the first match is used.
                string ptrnConv = @"%?([-+0 #]*)(\d*)(?:\.(\d*))?([hl])?([cCdiouxXeEfgGnps]{1})";
                string resultPart = string.Empty;
                Match m = Regex.Match(ansicFormat, ptrnConv, RegexOptions.Singleline);
                if (m.Success && m.Groups.Count == 6)
                {
                    string flags = m.Groups[1].Success ? m.Groups[1].Value : string.Empty;
                    bool alignLeft = flags.IndexOf("-") != -1;
                    bool showPlus = flags.IndexOf('+') != -1;
                    bool showBlank = flags.IndexOf(' ') != -1;
                    bool zeroPad = flags.IndexOf('0') != -1;
                    bool altForm = flags.IndexOf('#') != -1;

                    string widthAsString = m.Groups[2].Success ? m.Groups[2].Value : string.Empty;
                    int width = widthAsString.Length > 0 ? Int32.Parse(widthAsString) : 0;

                    bool precisionProvided = m.Groups[3].Success;
                    string precAsString = precisionProvided ? m.Groups[3].Value : string.Empty;
                    int precision = precAsString.Length > 0 ? Int32.Parse(precAsString) : 0;
                    // Normalises the precision: ".03" becomes "3", and a bare "." becomes "0".
                    precAsString = precisionProvided ? precision.ToString() : string.Empty;
                    string convType = m.Groups[5].Success ? m.Groups[5].Value : string.Empty;

                    // As in C printf, + overrides a blank, and - cancels 0 except when a precision
                    // is given and the type is o.
                    if (showPlus)
                        if (showBlank)
                            showBlank = false;
                   
                    if (alignLeft)
                        if (zeroPad)
                            zeroPad = (precisionProvided && convType == "o");

                    string outFormat = "{0}";
                    // Width becomes composite-format alignment, e.g. %-8.2f gives "{0,-8}"; a
                    // width of 1 can never pad, so it is skipped.
                    if (width > 1)
                    {
                        outFormat = string.Format(",{0}{1}", alignLeft ? "-" : "", width);
                        outFormat = string.Format("{{0{0}}}", outFormat);
                    }

                    try
                    {
                        // Only f is rendered; any other conversion letter leaves resultPart empty
                        // and falls back to the plain value below.
                        switch (convType)
                        {

                            case "f":
                                if (!precisionProvided)
                                {
                                    // Without a precision this gives 6, taken from F6.
                                    precAsString = DefaultFormats.FloatValues.Substring(1);
                                }

                                // E.g. precision 2 builds "{0:f2}", so 1.5 gives "1.50" with the
                                // current culture's separator.
                                resultPart = string.Format("{{0:{0}{1}}}", convType, precAsString);
                                resultPart = string.Format(resultPart, this._Value);

                                if (!resultPart.StartsWith("-"))
                                    if (showPlus)
                                        resultPart = "+" + resultPart;
                                    else if (showBlank)
                                        resultPart = " " + resultPart;

                                string decimalSeparator = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                                // With # and no separator or exponent in the text, ".0" is
                                // appended, e.g. %#.0f of 2 gives "2.0".
                                if (altForm && resultPart.IndexOf(decimalSeparator) == -1 && resultPart.ToUpper(System.Globalization.CultureInfo.InvariantCulture).IndexOf("E") == -1)
                                {
                                    // alternate form always shows the decimal point
                                    resultPart += ".0";
                                }

                                // Zeros go in front, then a sign is moved back to the front,
                                // skipping exponent signs. E.g. %08.2f of -1.5: "-1.50" becomes
                                // "000-1.50", then "-0001.50".
                                if (zeroPad && width > resultPart.Length)
                                {
                                    string preFormat = string.Format("{{0:d{0}}}", width - resultPart.Length);
                                    resultPart = string.Format("{0}{1}", string.Format(preFormat, 0), resultPart);

                                    int indSign = resultPart.IndexOf('-');
                                    if (indSign > 0 && resultPart[indSign - 1] != 'E' && resultPart[indSign - 1] != 'e')
                                        resultPart = resultPart.Remove(indSign, 1).Insert(0, "-");
                                    else
                                        if (showPlus)
                                    {
                                        indSign = resultPart.IndexOf('+');
                                        if (indSign > 0 && resultPart[indSign - 1] != 'E' && resultPart[indSign - 1] != 'e')
                                            resultPart = resultPart.Remove(indSign, 1).Insert(0, "+");
                                    }
                                    else if (showBlank)
                                    {
                                        indSign = resultPart.IndexOf(' ');
                                        if (indSign > 0)
                                            resultPart = resultPart.Remove(indSign, 1).Insert(0, " ");
                                    }
                                }

                                // Space padding to width comes after zero padding, so it only acts
                                // when 0 was not in effect.
                                resultPart = string.Format(outFormat, resultPart);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        throw new FormatException(string.Format("Failed to format the '{0}' VALUE by the 'ansicFormat': {1}", _Value, ansicFormat), e);
                    }

                    if (resultPart == string.Empty)
                    {
                        resultPart = _Value.ToString();
                    }

                    // Every occurrence of the matched spec in the format gets the same text, and
                    // the text around it stays.
                    retVal = ansicFormat.Replace(m.Value, resultPart);
                }

                // With no recognised spec at all, the plain value is returned.
                if (retVal == string.Empty)
                {
                    retVal = _Value.ToString();
                }
            }

            return retVal;
        }

        private string ToStringFromFormatted(string ansicFormat)
        {
            string retVal = string.Empty;

            // The uint counts 1/32000 s since midnight. E.g. 1,449,472,000 is 45296 s: hour 12,
            // total minutes 754, second 56, then minute 34. Hours are not wrapped at 24;
            // uint.MaxValue reaches 37 h.
            int hour = (int)((uint)this._Value / (_ciSecondsPerMinute * _ciMinutesPerHour * _ciFractionSize));
            int minute = (int)((uint)this._Value / (_ciSecondsPerMinute * _ciFractionSize));
            int second = (int)(((uint)this._Value / _ciFractionSize) - (minute * _ciSecondsPerMinute));
            minute -= hour * _ciMinutesPerHour;
            if (ansicFormat != null && ansicFormat != string.Empty)
            {
                ansicFormat = ansicFormat.Replace("%%", "%");
                ansicFormat = ansicFormat.Replace("{", "{{");
                ansicFormat = ansicFormat.Replace("}", "}}");
                // append standard time formats
                ansicFormat = ansicFormat.Replace("%T", "%H:%M:%S");
                ansicFormat = ansicFormat.Replace("%R", "%H:%M");

                // Each field may be followed by one whitespace or non-word character, taken as its
                // separator.
                string ptrnConv = @"%([HIMpS])([\s\W]?)";
                string result = string.Empty;
                Match m = Regex.Match(ansicFormat, ptrnConv, RegexOptions.Singleline);
                if (m.Success && m.Groups.Count > 1)
                {
                    string resultPart = ansicFormat;
                    while (m.Success)
                    {
                        string fmtType = m.Groups[1].Success ? m.Groups[1].Value : string.Empty;
                        string fmtSepar = m.Groups[2].Success ? m.Groups[2].Value : string.Empty;
                        try
                        {
                            switch (fmtType)
                            {
                                case "H":	// write hours as 00
                                    result = string.Format("{0:00}", hour);
                                    break;

                                case "M":	// write minutes as 00
                                    result = string.Format("{0:00}", minute);
                                    break;

                                case "S":	// write seconds as 00
                                    result = string.Format("{0:00}", second);
                                    break;

                                case "I":	// write hours as 00 in 12h format
                                    // Maps 0 to 12 and 13 to 1.
                                    int fmtI = (hour + 12 - 1) % 12 + 1;
                                    result = string.Format("{0:00}", fmtI);
                                    break;

                                case "p":
                                    if (hour < 12)
                                    {
                                        result = CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator;
                                    }
                                    else
                                    {
                                        result = CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator;
                                    }
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            throw new FormatException(string.Format("Failed to format the '{0}' VALUE by the 'ansicFormat': {1}", _Value, ansicFormat), e);
                        }

                        // fix the separator
                        if (fmtSepar == ":")
                        {
                            // A ':' after a field becomes the culture's time separator.
                            fmtSepar = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
                        }

                        // add separator to result
                        if (fmtSepar != string.Empty && result != string.Empty)
                        {
                            result += fmtSepar;
                        }

                        // Replace hits every identical occurrence, so a repeated spec such as
                        // "%H:" is filled at once and later matches of it find nothing left.
                        resultPart = resultPart.Replace(m.Value, result);
                        m = m.NextMatch();
                    }

                    if (resultPart != null)
                    {
                        retVal = resultPart;
                    }
                }
            }

            // Falls back once to %T; the recursion stops because %T always yields text.
            if (retVal == string.Empty && ansicFormat != DefaultFormats.Int32TimeValue)
            {	// format is just invalid, try to use default
                retVal = ToStringFromFormatted(DefaultFormats.Int32TimeValue);
            }

            return retVal;		            
        }

        private string ToStringFromWithDate(EddVariableValueFormatSettings formatSettings)
        {
            // In WithDate, _Value is always a boxed Int64.
            Int64 validResult = Convert.ToInt64(_Value);

            TimeHelper.VariableType vt = TimeHelper.VariableType.TimeValueIEC;
            switch (formatSettings.TimeValueDate)
            {
                case EddVariableValueFormatSettings.EddTimeValueDateFormat.millisecondsSince0:
                    vt = TimeHelper.VariableType.TimeValue;
                    break;
                default:
                    break;
            }
            TimeHelper th = new TimeHelper(vt, validResult, TimeHelper.DateUsage.ShowDate);
            return th.ToString(vt,
                CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern,
                CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator,
                CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator);
        }

		#endregion
		// end of private helper methods

		#region Private static methods

		/// <summary>
		/// Parses the <c>ansicFormat</c> and tries to do conversion by it
		/// </summary>
		/// <param name="input">Input string</param>
		/// <param name="ansicFormat">Input format</param>
		/// <returns>Constructed EddTime</returns>
		private static EddTimeValue ParseFromFormatted(string input, string ansicFormat)
		{
			// the ansic format is mandatory
			if (ansicFormat == null || ansicFormat == string.Empty)
			{
				// Parse never gets here with an empty format, since it substitutes %T.
				throw new FormatException(string.Format("Failed to parse the '{0}' INPUT by the 'ansicFormat': {1}", input, ansicFormat));
			}
			
			EddTimeValue retVal = null;

			ansicFormat = ansicFormat.Replace("%%", "%");
			ansicFormat = ansicFormat.Replace("{", "{{");
			ansicFormat = ansicFormat.Replace("}", "}}");
			ansicFormat = ansicFormat.Replace("%T", "%H:%M:%S");	// append standard time format
			ansicFormat = ansicFormat.Replace("%R", "%H:%M");	        // append standard time format
			
			// build the pattern from the format, blanks match any whitespace
			string pattern = ansicFormat;
			// Blanks become \s before any regex groups are inserted, so only literal format text
			// is affected; \A and \Z anchor the whole input.
			pattern = pattern.Replace(" ", "\\s");
			pattern = pattern.Replace("\t", "\\s");
			pattern = "\\A" + pattern + "\\Z";
			// H takes 0-23, I 1-12, and M and S 0-59, each with an optional leading zero.
			pattern = pattern.Replace("%H", @"(?<H>([01]?\d)|(2[0123]))");
			pattern = pattern.Replace("%I", @"(?<I>(0?[123456789])|(1[012]))");
			pattern = pattern.Replace("%M", @"(?<M>[012345]?\d)");
			pattern = pattern.Replace("%S", @"(?<S>[012345]?\d)");

			// the AM/PM part depends on the designators of the culture
			string designators = string.Empty;
			// The letters record which designators the culture defines: A, P, AP or none.
			designators = CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator != string.Empty ? designators + "A" : designators;
			designators = CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator != string.Empty ? designators + "P" : designators;
			
			switch (designators)
			{
				case "A":
					designators = "(?<p>(?i)" + CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator + @"(?-i)\b)?";
					break;
				// The AM/PM part is required only when both designators exist.
				case "AP":
					designators = "(?<p>(?i)(" + CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator + ")|(" + CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator + @")(?-i)\b)";
					break;
				case "P":
					designators = "(?<p>(?i)" + CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator + @"(?-i)\b)?";
					break;
				default:
					// Cultures without designators accept an optional AM, PM, am or pm.
					designators = @"(?<p>(AM)|(PM)|(am)|(pm)\b)?";
					break;
			}

			pattern = pattern.Replace("%p", designators);
			// Done last; none of the inserted groups contains ':', so only separators from the
			// format change.
			pattern = pattern.Replace(":", Regex.Escape(CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator));
			
			// convert the input if obtained format
			Match mInput = Regex.Match(input, pattern, RegexOptions.Singleline);
			if (mInput.Success)
			{
				uint valueH = 0;
				uint valueM = 0;
				uint valueS = 0;
				
				// lets get each field
				if (mInput.Groups["H"] != null && mInput.Groups["H"].Success)
				{
					valueH = Convert.ToUInt32(mInput.Groups["H"].Value);
				}
				
				if (mInput.Groups["I"] != null && mInput.Groups["I"].Success)
				{
					// 12 maps to 0, so 12 AM is hour 0 and 12 PM is hour 12.
					valueH = Convert.ToUInt32(mInput.Groups["I"].Value) % 12;
					
					// The PM match ignores case.
					if (mInput.Groups["p"] != null && mInput.Groups["p"].Success
						&& CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator != string.Empty
						&& string.Compare(CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator, mInput.Groups["p"].Value, true, CultureInfo.InvariantCulture) == 0)
					{	
						valueH += 12;
					}
				}
				
				if (mInput.Groups["M"] != null && mInput.Groups["M"].Success)
				{
					valueM = Convert.ToUInt32(mInput.Groups["M"].Value);
				}
				
				if (mInput.Groups["S"] != null && mInput.Groups["S"].Success)
				{
					valueS = Convert.ToUInt32(mInput.Groups["S"].Value);
				}

				// Back to 1/32000 s units; 23:59:59 gives 86399 * 32000 = 2,764,768,000, below
				// uint.MaxValue.
				uint valueOutput = (valueH * (_ciSecondsPerMinute * _ciMinutesPerHour)
					                + valueM * _ciSecondsPerMinute
					                + valueS) * _ciFractionSize;
				
				// The uint overload makes the result Formatted.
				retVal = new EddTimeValue(valueOutput);					
			}

			return retVal;
		}

		#endregion
		// end of private static methods
	}
}
