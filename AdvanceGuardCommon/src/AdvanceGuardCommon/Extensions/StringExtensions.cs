using System;
using System.Xml;

namespace AdvanceGuardCommon.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Check that the string is valid (not null, empty, or whitespace).
        /// </summary>
        public static bool IsValid(this string me) => !string.IsNullOrWhiteSpace(me);

        /// <summary>
        /// Convert an Rfc3339 formatted string to DateTime. (local or utc is supported)
        /// </summary>
        public static DateTime FromRfc3339(this string me)
        {
            var mode = XmlDateTimeSerializationMode.Local;
            // Any Z in the text selects UTC parsing; otherwise the value is read as local time,
            // then normalised to UTC.
            if (me.Contains("Z"))
            {
                mode = XmlDateTimeSerializationMode.Utc;
            }
            return XmlConvert.ToDateTime(me, mode).ToUniversalTime();
        }
    }
}
