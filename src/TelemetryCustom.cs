/*
 * Collects which interactions and menu items were used, then reports them as two events when Flush
 * runs. Flush also clears the collections and flushes the main telemetry client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Melratra
{
    public class TelemetryCustom
    {
        /// <summary>
        /// Counts per interaction key, but Flush reports only that a key was used, not how often.
        /// </summary>
        static ConcurrentDictionary<string, int> statDict = new ConcurrentDictionary<string, int>();
        static ConcurrentDictionary<string, string> menuDict = new ConcurrentDictionary<string, string>();
        internal static void Flush()
        {
            var propDict = new Dictionary<string, string>();
            try
            {
                // Each key becomes a property; calling IncrementKey("Copy") twice yields
                // "Used-Copy" = "True".
                foreach (var pair in statDict)
                {
                    propDict.TryAdd("Used-" + pair.Key, "True");
                }
            }
            catch (Exception ex)
            {

                Telemetry.TrackException(ex);

            }
            

            // An event is sent only when its dictionary is not empty.
            if (menuDict.Count > 0)
                Telemetry.TrackEvent("MenuUsed", menuDict);
            if (propDict.Count > 0)
                Telemetry.TrackEvent("InteractionsUsed4", propDict);
            try
            {
                statDict.Clear();
                menuDict.Clear();
            }
            catch (Exception ex)
            {

                Telemetry.TrackException(ex);

            }

            Telemetry.Flush();
        }

        /// <summary>
        /// Reads the current count (0 if absent), adds one and stores it.
        /// </summary>
        internal static void IncrementKey(string key)
        {
            var b = 0;
            statDict.TryGetValue(key, out b);

            b++;
            statDict.AddOrUpdate(key, b, (k, v) => b);
        }
        /// <summary>
        /// Keeps only the text before the first double quote, so Open "C:\x" is stored as Open
        /// followed by a space. The same text serves as both key and value.
        /// </summary>
        internal static void AddMenuItemKey(string key)
        {
            int quote = key.IndexOf('"');
            if (quote == -1)
            {
                menuDict.AddOrUpdate(key, key);
            }
            else
            {
                var minKey = key.Substring(0, quote);
                menuDict.AddOrUpdate(minKey, minKey);
            }
        }
    }
}
