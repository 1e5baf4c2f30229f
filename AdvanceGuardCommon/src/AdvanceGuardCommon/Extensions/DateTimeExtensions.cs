using System;
using System.Xml;

namespace AdvanceGuardCommon.Extensions
{
    /// <summary>
    /// Utc mode treats Local and Unspecified values as local time and converts them to UTC before
    /// formatting.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Convert a DateTime to Rfc3339 formatted string.
        /// </summary>
        public static string ToRfc3339(this DateTime me) => XmlConvert.ToString(me, XmlDateTimeSerializationMode.Utc);
    }
}
