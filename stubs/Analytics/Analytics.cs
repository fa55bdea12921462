// Stand-in for Unity Analytics (UnityEngine.Analytics): events are accepted and sent nowhere.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform
    }

    public enum StoreType
    {
        Soft,
        Premium
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.Ok;
        }
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult ScreenVisit(string screenName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult LevelStart(string levelName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult LevelQuit(string levelName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult LevelComplete(string levelName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult LevelFail(string levelName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null)
        {
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult StoreItemClick(StoreType storeType, string itemId, string itemName = null, IDictionary<string, object> eventData = null)
        {
            return AnalyticsResult.Ok;
        }
    }
}
