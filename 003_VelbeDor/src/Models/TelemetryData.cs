/*
 * Builds one usage-report record and renders it either as JSON, through the property names given
 * to Newtonsoft, or as a CSV row whose columns follow CsvHeader. A private constructor stamps the
 * date, a unique report id, the assembly version and a country code at creation. Callers go
 * through the three factories, which differ only in event label and interval.
 */
using System;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;

namespace VelbeDor.Models
{
    /// <summary>
    /// 统计上报使用的环境数据模型。
    /// </summary>
    public sealed class TelemetryData
    {
        /// <summary>
        /// Lists the same seven columns, in the same order, as ToCsvRow and the JsonProperty names.
        /// </summary>
        public const string CsvHeader = "event_type,date,report_id,glove_sn,version,interval,country";

        [JsonProperty("event_type")]
        public string EventType { get; }

        [JsonProperty("date")]
        public string Date { get; }

        [JsonProperty("report_id")]
        public string ReportId { get; }

        [JsonProperty("glove_sn")]
        public string GloveSn { get; }

        [JsonProperty("version")]
        public string Version { get; }

        [JsonProperty("interval")]
        public string Interval { get; }

        [JsonProperty("country")]
        public string Country { get; }

        private TelemetryData(string eventType, string gloveSn, string? interval = null)
        {
            EventType = eventType;
            // Uses local time, not UTC, here and in the report id.
            Date = DateTime.Now.ToString("yyyyMMdd");
            // Combines a local millisecond timestamp with a GUID written as 32 hex digits without
            // hyphens, so reports made in the same millisecond still get distinct ids.
            ReportId = $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}";
            GloveSn = gloveSn ?? string.Empty;
            Version = GetAssemblyVersion();
            // Null except for periodic reports; EscapeCsv writes null as an empty cell.
            Interval = interval;
            Country = ResolveCountry();
        }

        public static TelemetryData CreateFirstReport(string gloveSn)
        {
            return new TelemetryData("首次上报", gloveSn);
        }

        public static TelemetryData CreatePeriodicReport(string gloveSn)
        {
            // The only factory that sets an interval.
            return new TelemetryData("定时上报", gloveSn, "10min");
        }

        public static TelemetryData CreateCalibrationReport(string gloveSn)
        {
            return new TelemetryData("触发式上报", gloveSn);
        }

        public string ToCsvRow()
        {
            return string.Join(",", new[]
            {
                EscapeCsv(EventType),
                EscapeCsv(Date),
                EscapeCsv(ReportId),
                EscapeCsv(GloveSn),
                EscapeCsv(Version),
                EscapeCsv(Interval),
                EscapeCsv(Country)
            });
        }

        private static string GetAssemblyVersion()
        {
            // Empty when the assembly carries no version.
            return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Takes the region part of the UI culture name, for example "zh-CN" gives "CN"; a
        /// four-letter script part before it is passed over, so "zh-Hans-CN" gives "CN" too. A name
        /// without a region, such as "en" or "zh-Hans", an empty name or any exception all give "US".
        /// </summary>
        private static string ResolveCountry()
        {
            try
            {
                var cultureName = CultureInfo.CurrentUICulture.Name;
                if (string.IsNullOrWhiteSpace(cultureName))
                    return "US";

                var parts = cultureName.Split('-', StringSplitOptions.RemoveEmptyEntries);
                int regionIndex = parts.Length >= 2 && parts[1].Length == 4 ? 2 : 1;
                if (parts.Length > regionIndex && !string.IsNullOrWhiteSpace(parts[regionIndex]))
                    return parts[regionIndex].ToUpperInvariant();

                return "US";
            }
            catch
            {
                return "US";
            }
        }

        private static string EscapeCsv(string? value)
        {
            var safeValue = value ?? string.Empty;
            // Quotes only when a comma, quote or line break is present. For example, a,b becomes
            // "a,b" and say "hi" becomes "say ""hi""".
            if (!safeValue.Contains(',') && !safeValue.Contains('"') && !safeValue.Contains('\r') && !safeValue.Contains('\n'))
                return safeValue;

            return "\"" + safeValue.Replace("\"", "\"\"") + "\"";
        }
    }
}
