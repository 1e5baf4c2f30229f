using AdvanceGuardCommon.Extensions;
using NLog;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.Caching;
using System.Xml;
using System.Xml.Serialization;

namespace AdvanceGuardCommon
{
    /// <summary>
    /// Prism module that registers the shared API services. Constructing it also installs a
    /// process-wide TLS certificate callback.
    /// </summary>
    public class CommonModule : IModule
    {
        public CommonModule()
        {
            // The callback is added to a static handler, so it covers every HTTPS request in the
            // process, and each new instance adds another copy. It accepts a certificate only when
            // no SSL policy errors were reported.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Both services are singletons, so every consumer shares one connection state and one
            // set of events.
            containerRegistry.RegisterSingleton<Services.VxApi.IVxApiSvc, Services.VxApi.VxApiSvc>();
            containerRegistry.RegisterSingleton<Services.GalvazaApi.IGalvazaApiSvc, Services.GalvazaApi.GalvazaApiSvc>();
        }
    }

    /// <summary>
    /// Constants shared across the application, such as
    /// alarm property names and alarm types
    /// </summary>
    public static class Const
    {
        public const string PropDataSourceId = "data_source_id";
        public const string PropAlarmId = "AlarmId";
        public const string PropDescription = "Description";
        public const string PropPriority = "Priority";
        public const string PropCategory = "Category";
        public const string PropSeverity = "Severity";
        public const string PropRelatedAreas = "RelatedAreas";
        public const string PropSubType = "SubType";
        public const string PropCarriagewayName = "CarriagewayName";
        public const string PropAlarmType = "AlarmType";

        public const string AlarmTypeUnknown = "Unknown";
        public const string AlarmTypeHighway = "HighwayAlarm";
        public const string AlarmTypeSecurity = "SecurityAlarm";
        public const string AlarmTypeHealth = "HealthAlarm";

        /// <summary>
        /// VxEvent matches situation types by substring ("galvaza/alarm_active" etc.), so these
        /// full names also satisfy its IsActive, IsCleared and IsAcked checks.
        /// </summary>
        public static readonly List<string> GalvazaSituationTypes = new List<string>() 
        {
            "external/galvaza/alarm_active",
            "external/galvaza/alarm_cleared",
            "external/galvaza/alarm_acked"
        };
    }

    /// <summary>
    /// Static class that has functions to parse or extract classes used 
    /// in the application.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// static private logger pointer, points to the logger for the current class
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serialise a object into an XML string using 
        /// XmlSerializer
        /// </summary>
        /// <typeparam name="T">The type of object being serialised</typeparam>
        /// <param name="obj">The object to serialise</param>
        /// <returns>A string of int Xml form or an empty string if the object could not be serialised</returns>
        public static string SerializeXml<T>(T obj)
        {
            string retVal = string.Empty;

            // Equals is used rather than == because T is unconstrained. A boxed value type never
            // equals null, so value types always get serialised.
            if (Equals(obj, null))
            {
                Log.Info($"Attempted to XmlSerialize a null object");
                return retVal;
            }

            try
            {
                var serializer = new XmlSerializer(typeof(T));
                // Because this writer reports UTF-8, the XML declaration names utf-8. That matches
                // the UTF-8 bytes GetBytes produces from this string, where a plain StringWriter
                // would declare utf-16.
                using (var stringWriter = new Types.StringWriterUtf8())
                {
                    using (var writer = XmlWriter.Create(stringWriter))
                    {
                        serializer.Serialize(writer, obj);
                        retVal = stringWriter.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while XmlSerialize");
            }

            return retVal;
        }

        /// <summary>
        /// De-serialise a string into a type of object using 
        /// XmlSerializer
        /// </summary>
        /// <typeparam name="T">The type of object being de-serialised</typeparam>
        /// <param name="xml">A string in XML form</param>
        /// <returns>An object of type T or null if the object could not be de-serialised</returns>
        public static T DeserializeXml<T>(string xml)
        {
            T retVal = default(T);

            // On invalid input or a failed parse the result is default(T), which is null for
            // reference types, so callers must check it.
            if (!xml.IsValid())
            {
                Log.Info($"Attempted to XmlDeserialize an invalid string");
                return retVal;
            }

            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
                {
                    retVal = (T)serializer.Deserialize(stream);
                }
            }
            catch (Exception ex) { Log.Error(ex, "Threw while XmlDeserialize"); }

            return retVal;
        }

        /// <summary>
        /// Serialise a object into an JSON string using 
        /// Newtonsoft
        /// </summary>
        /// <typeparam name="T">The type of object being serialised</typeparam>
        /// <param name="obj">The object to serialise</param>
        /// <returns>A string of in JSON form or null if the object could not be serialised</returns>
        public static string SerializeJson<T>(T obj)
        {
            string retVal = null;
            // Returns null on failure, unlike SerializeXml, which returns an empty string.
            try { retVal = Newtonsoft.Json.JsonConvert.SerializeObject(obj); }
            catch (Exception ex) { Log.Error(ex, "Threw while SerializeJson"); }
            return retVal;
        }

        /// <summary>
        /// De-serialise a string into a type of object using 
        /// NewtonSoft
        /// </summary>
        /// <typeparam name="T">The type of object being de-serialised</typeparam>
        /// <param name="json">A string in JSON form</param>
        /// <returns>An object of type T or null if the object could not be de-serialised</returns>
        public static T DeserializeJson<T>(string json)
        {
            T retVal = default(T);
            // Any parse failure is logged and default(T) is returned instead of throwing.
            try { retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json); }
            catch (Exception ex) { Log.Error(ex, "Threw while DeserializeJson"); }
            return retVal;
        }

        /// <summary>
        /// helper function to return the bytes from an object - will return the xml represenation in UTF8 encoding
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] GetBytes<T>(T obj)
        {
            byte[] retData = null;

            try
            {
                string xml = SerializeXml(obj);
                // Bytes are produced only when the XML passes IsValid. Otherwise the result stays
                // null.
                if (xml.IsValid())
                    retData = System.Text.Encoding.UTF8.GetBytes(xml);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Threw while GetBytes");
                retData = null;
            }

            return retData;
        }

        /// <summary>
        /// Create cache that has 1 second expire accuracy. 
        /// Called instead of new MemoryCache(name) to work around
        /// MemoryCache issue where expire time is broken in 
        /// mono framework
        /// </summary>
        /// <param name="cacheName">Arbitrary name for the cache to be created</param>
        /// <returns>Instance of MemoryCache or null if the create failed</returns>
        public static MemoryCache CreateCache(string cacheName)
        {
            MemoryCache cache = null;

            if (!cacheName.IsValid())
            {
                Log.Error($"Attempted to Create a memory cache with an invalid name");
                return cache;
            }

            // work around MemoryCache Mono issue by setting the internal
            // expire accuracy to 1 seconds.
            //
            // explanation why this is required -
            // In Mono, MemoryCache accuracy is based on static value System.Runtime.Caching.CacheExpires._tsPerBucket
            // this value is initialized on the first ever instance of memory cache in an appdomain.
            // if the first ever instance of memory cache is created with something quite large
            // then this can make ALL future instances of memory cache pretty useless if the
            // reaction-time after timeout is too long for your needs.

            var cachePolicyType = typeof(System.Runtime.Caching.CacheItemPolicy).Assembly.GetType("System.Runtime.Caching.CacheExpires");
            // If the internal type or field is not found, or the field is not a TimeSpan, no cache
            // is created. Callers must handle null even for a valid name.
            if (cachePolicyType != null)
            {
                var fieldInfo = cachePolicyType.GetField("_tsPerBucket", BindingFlags.NonPublic | BindingFlags.Static);
                if (fieldInfo != null && fieldInfo.FieldType == typeof(TimeSpan))
                {
                    // The field is static, so this affects every MemoryCache created afterwards in
                    // the AppDomain. It is set before constructing so this instance uses 1-second
                    // buckets.
                    fieldInfo.SetValue(null, TimeSpan.FromSeconds(1.0));
                    cache = new MemoryCache(cacheName);
                }
            }

            return cache;
        }

        /// <summary>
        /// Combines Galvaza severity text and optional priority into a Vx priority where 1 is most
        /// and 10 least important. For example, Threat with priority 4 gives (10+10)/2 = 10, which
        /// becomes 1. An unknown severity with no priority gives (1+2)/2 = 1.5, rounded to 2, which
        /// becomes 9.
        /// </summary>
        public static int GalvazaSeverityToVx(string navSeverity, ushort? navPriority)
        {
            /*
             * Guidelines for conversion
             * 
             * Severity relates to the significance of the hazard
             * Priority, where provided, indicates the promptness with which the hazard needs to be treated
             */

            ushort severity;
            // Matching is case-sensitive. Null or unrecognised text falls through to 1.
            switch (navSeverity)
            {
                case "Threat":
                    severity = 10; break;
                case "Warning":
                    severity = 7; break;
                case "Friend":
                    severity = 4; break;
                default:
                    severity = 1; break;
            }

            ushort priority;
            // A null priority and any value outside 1 to 4 both map to 2.
            switch (navPriority)
            {
                case 4: priority = 10; break;
                case 3: priority = 8; break;
                case 2: priority = 6; break;
                case 1: priority = 4; break;
                default: priority = 2; break;
            }

            // Weight by taking the mean and then multiply it out to 10
            double weighted = (severity + priority) / 20.0 * 10;
            // Math.Round rounds halves to even. Warning with priority 3 gives 7.5, which becomes
            // 8, but Warning with priority 2 gives 6.5, which becomes 6.
            weighted = Math.Round(weighted);
            // With the current tables the mean is between 1.5 and 10, so these clamps never change
            // it. They keep the result within 1 to 10 if the tables change.
            weighted = Math.Min(weighted, 10);
            weighted = Math.Max(weighted, 1);

            // Invert, 10 is least important, 1 is most important
            ushort VxInstructionPriority = (ushort)(11 - weighted);

            return VxInstructionPriority;
        }

    }
}

namespace AdvanceGuardCommon.Types
{
    /// <summary>
    /// StringWriter that reports UTF-8 so XmlWriter writes encoding="utf-8" in the declaration.
    /// </summary>
    internal class StringWriterUtf8 : System.IO.StringWriter
    {
        public override System.Text.Encoding Encoding
        {
            get { return System.Text.Encoding.UTF8; }
        }
    }
}
