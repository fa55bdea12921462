// Stand-in for Unity Analytics (UnityEngine.Analytics): events are sent nowhere; each is kept in
// Analytics.events (its name and data) for a test to read.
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
        /// <summary>Stand-in's own: every event sent, in order (Engine.Reset clears it).</summary>
        public static readonly List<(string name, Dictionary<string, object> data)> events = new List<(string, Dictionary<string, object>)>();

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, null);
        }

        /// <summary>
        /// Always returns Ok and keeps a copy of the data for a test to read; Unity's call sends
        /// the event and can return other results, such as NotInitialized or AnalyticsDisabled.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            events.Add((customEventName, eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData)));
            return AnalyticsResult.Ok;
        }
    }

    /// <summary>The standard events, kept as custom events named as Unity names them, their arguments in the data.</summary>
    public static class AnalyticsEvent
    {
        static AnalyticsResult Send(string name, IDictionary<string, object> eventData, params (string key, object value)[] arguments)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            foreach (var (key, value) in arguments)
            {
                data[key] = value;
            }
            return Analytics.CustomEvent(name, data);
        }

        public static AnalyticsResult ScreenVisit(string screenName, IDictionary<string, object> eventData = null)
        {
            return Send("screen_visit", eventData, ("screen_name", screenName));
        }

        public static AnalyticsResult LevelStart(string levelName, IDictionary<string, object> eventData = null)
        {
            return Send("level_start", eventData, ("level_name", levelName));
        }

        public static AnalyticsResult LevelQuit(string levelName, IDictionary<string, object> eventData = null)
        {
            return Send("level_quit", eventData, ("level_name", levelName));
        }

        public static AnalyticsResult LevelComplete(string levelName, IDictionary<string, object> eventData = null)
        {
            return Send("level_complete", eventData, ("level_name", levelName));
        }

        public static AnalyticsResult LevelFail(string levelName, IDictionary<string, object> eventData = null)
        {
            return Send("level_fail", eventData, ("level_name", levelName));
        }

        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null)
        {
            return Send("store_opened", eventData, ("type", storeType.ToString()));
        }

        public static AnalyticsResult StoreItemClick(StoreType storeType, string itemId, string itemName = null, IDictionary<string, object> eventData = null)
        {
            return Send("store_item_click", eventData, ("type", storeType.ToString()), ("item_id", itemId), ("item_name", itemName));
        }
    }
}
