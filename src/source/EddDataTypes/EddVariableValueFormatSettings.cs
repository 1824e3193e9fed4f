using System;

namespace ZenbeFen.EddDataTypes
{
    /// <summary>
    /// A class that determins ways of formatting <c>EddDateTime</c>, <c>EddTimeValue</c>, etc. This is part of a general host/device
    /// communication mechanism.
    /// </summary>
    public class EddVariableValueFormatSettings
    {
        #region Constants

        /// <summary>
        /// Default date time kind
        /// </summary>
        private const EddDateTimeKind _defDateTimeKind = EddDateTimeKind.Local;

        /// <summary>
        /// Default formating of the values differred by same known names
        /// </summary>
        private const EddCenturyFormat _defCenturyFormat = EddCenturyFormat.Default;

        /// <summary>
        /// Default format of the TIME_VALUE type
        /// </summary>
        private const EddTimeValueDateFormat _defTimeValueDateFormat = EddTimeValueDateFormat.millisecondsSince1972;

        #endregion

        /// <summary>
        /// DateTime Kind (UTC or Local)
        /// </summary>
        public readonly EddDateTimeKind DateTimeKind;

        /// <summary>
        /// Formatting of the values could have different formats, depending on the known name
        /// </summary>
        public readonly EddCenturyFormat CenturyFormat;

        /// <summary>
        /// Format of the TIME_VALUE type
        /// </summary>
        public readonly EddTimeValueDateFormat TimeValueDate;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dateTimeKind">value that determines DateTime Kind (UTC or Local)</param>
        /// <param name="centuryFormat">value that determines formatting of the values could have different formats, depending on the known name</param>
        /// <param name="timeValueDate">value that determines format of the TIME_VALUE type</param>
        public EddVariableValueFormatSettings(EddDateTimeKind dateTimeKind, EddCenturyFormat centuryFormat, EddTimeValueDateFormat timeValueDate)
        {
            this.DateTimeKind = dateTimeKind;
            this.CenturyFormat = centuryFormat;
            this.TimeValueDate = timeValueDate;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="useUtcTimeForDevice">value that determines DateTime Kind (UTC or Local)</param>
        /// <param name="useCurrentCenturyForDevice">value that determines formatting of the values could have different formats, depending on the known name</param>
        /// <param name="useTimeValueDateSince1972">value that determines format of the TIME_VALUE type</param>
        public EddVariableValueFormatSettings(bool useUtcTimeForDevice, bool useCurrentCenturyForDevice, bool useTimeValueDateSince1972)
        {
            this.DateTimeKind = (useUtcTimeForDevice ? EddDateTimeKind.UTC : EddDateTimeKind.Local);
            this.CenturyFormat = (useCurrentCenturyForDevice ? EddCenturyFormat.Current : EddCenturyFormat.Default);
            this.TimeValueDate = (useTimeValueDateSince1972 ? EddTimeValueDateFormat.millisecondsSince1972 : EddTimeValueDateFormat.millisecondsSince0);
        }

        #endregion

        /// <summary>
        /// Default formatting
        /// </summary>
        public static readonly EddVariableValueFormatSettings Default = new EddVariableValueFormatSettings(_defDateTimeKind, _defCenturyFormat, _defTimeValueDateFormat);

        #region Enumerations

        /// <summary>
        /// An enumeration that denotes DateTime Kind (UTC or Local)
        /// </summary>
        public enum EddDateTimeKind
        {
            /// <summary>
            /// Local time
            /// </summary>
            Local,
            /// <summary>
            /// UTC time
            /// </summary>
            UTC
        }

        /// <summary>
        /// An enumeration that denotes formatting of the values could have different formats, depending on the known name
        /// </summary>
        public enum EddCenturyFormat
        {
            /// <summary>
            /// Default formatting of the values
            /// </summary>
            Default,
            /// <summary>
            /// Current century style formatting of the values
            /// </summary>
            Current
        }

        /// <summary>
        /// An enumeration that denotes format of the TIME_VALUE type
        /// </summary>
        public enum EddTimeValueDateFormat
        {
            /// <summary>
            /// Milliseconds since 1972 epoch
            /// </summary>
            millisecondsSince1972,
            /// <summary>
            /// Milliseconds since 0000 epoch
            /// </summary>
            millisecondsSince0
        }

        #endregion
    }
}
