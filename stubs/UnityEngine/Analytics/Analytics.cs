// Stand-in for Unity Analytics: events and transactions are recorded in Analytics.Recorded and logged.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Only two results here; Unity's AnalyticsResult also has error values such as TooManyItems
    /// and InvalidData.
    /// </summary>
    public enum AnalyticsResult { Ok, AnalyticsDisabled }

    public static class Analytics
    {
        public static readonly List<string> Recorded = new List<string>();

        static Analytics()
        {
            EngineLoop.Resetting += () => { Recorded.Clear(); enabled = true; };
        }

        public static bool enabled { get; set; } = true;

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return Record(customEventName);
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return Record(customEventName + " {" + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)) + "}");
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            return Record("transaction " + productId + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency);
        }

        private static AnalyticsResult Record(string entry)
        {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            Recorded.Add(entry);
            Debug.Log("Analytics: " + entry);
            return AnalyticsResult.Ok;
        }
    }
}
