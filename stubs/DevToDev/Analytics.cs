// Stand-in for the devtodev analytics SDK (DevToDev): Analytics and its event parameters; each call is recorded in AnalyticsStandIn.Events and logged with Debug.Log, nothing is sent.
using System.Collections.Generic;

namespace DevToDev
{
    public enum AccrualType
    {
        EarnedInGame,
        Purchased
    }

    /// <summary>The parameters of a custom event, by name; adding a name again replaces its value.</summary>
    public class CustomEventParams
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void AddParam(string key, string value)
        {
            Values[key] = value;
        }

        public void AddParam(string key, int value)
        {
            Values[key] = value;
        }
    }

    /// <summary>The parameters of a progression event (a level played): only those set are reported.</summary>
    public class LocationEventParams
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void SetDifficulty(int difficulty)
        {
            Values["difficulty"] = difficulty;
        }

        public void SetSuccessfulCompletion(bool isCompleted)
        {
            Values["success"] = isCompleted;
        }

        public void SetSpent(Dictionary<string, int> resources)
        {
            Values["spent"] = new Dictionary<string, int>(resources);
        }

        public void SetEarned(Dictionary<string, int> resources)
        {
            Values["earned"] = new Dictionary<string, int>(resources);
        }
    }

    public static class Analytics
    {
        public static void Initialize(string appKey, string secretKey)
        {
            AnalyticsStandIn.Record("Initialize", appKey, new Dictionary<string, object>
            {
                { "appKey", appKey },
                { "secretKey", secretKey }
            });
        }

        public static void CustomEvent(string eventName, CustomEventParams eventParams)
        {
            AnalyticsStandIn.Record("CustomEvent", eventName,
                eventParams == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventParams.Values));
        }

        /// <summary>A purchase made with the game's own currency.</summary>
        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            AnalyticsStandIn.Record("InAppPurchase", purchaseId, new Dictionary<string, object>
            {
                { "purchaseId", purchaseId },
                { "purchaseType", purchaseType },
                { "purchaseAmount", purchaseAmount },
                { "purchasePrice", purchasePrice },
                { "purchaseCurrency", purchaseCurrency }
            });
        }

        /// <summary>A purchase paid with real money.</summary>
        public static void RealPayment(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
        {
            AnalyticsStandIn.Record("RealPayment", inAppName, new Dictionary<string, object>
            {
                { "paymentId", paymentId },
                { "inAppPrice", inAppPrice },
                { "inAppName", inAppName },
                { "inAppCurrencyISOCode", inAppCurrencyISOCode }
            });
        }

        public static void CurrencyAccrual(int amount, string currencyName, AccrualType accrualType)
        {
            AnalyticsStandIn.Record("CurrencyAccrual", currencyName, new Dictionary<string, object>
            {
                { "amount", amount },
                { "currencyName", currencyName },
                { "accrualType", accrualType }
            });
        }

        public static void LevelUp(int level, Dictionary<string, int> resources)
        {
            AnalyticsStandIn.Record("LevelUp", level.ToString(), new Dictionary<string, object>
            {
                { "level", level },
                { "resources", resources == null ? new Dictionary<string, int>() : new Dictionary<string, int>(resources) }
            });
        }

        public static void StartProgressionEvent(string locationName, LocationEventParams eventParams)
        {
            AnalyticsStandIn.Record("StartProgressionEvent", locationName,
                eventParams == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventParams.Values));
        }

        public static void EndProgressionEvent(string locationName, LocationEventParams eventParams)
        {
            AnalyticsStandIn.Record("EndProgressionEvent", locationName,
                eventParams == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventParams.Values));
        }
    }
}
