// Stands in for the GameAnalytics SDK: each event is logged to stdout with its values.
using System;
using System.Globalization;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Source, Sink }
    public enum GAProgressionStatus { Start, Complete, Fail }

    public static class GameAnalytics
    {
        static void log(params object[] values)
        {
            Console.WriteLine(string.Join(" ", Array.ConvertAll(values, v => Convert.ToString(v, CultureInfo.InvariantCulture))));
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            log("GA resource", flowType, currency, amount, itemType, itemId);
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01)
        {
            log("GA progression", status, progression01);
        }

        public static void NewDesignEvent(string eventName)
        {
            log("GA design", eventName);
        }

        /// <summary>
        /// The receipt and signature are only printed here; the real SDK uses them to validate the
        /// Google Play purchase.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            log("GA business", currency, amount, itemType, itemId, cartType, receipt, signature);
        }
    }
}
