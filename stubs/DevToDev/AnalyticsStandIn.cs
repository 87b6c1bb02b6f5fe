// Stand-in for the devtodev analytics SDK (DevToDev): the stand-in's own record of the calls made (not devtodev's API), for tests to read.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevToDev
{
    public static class AnalyticsStandIn
    {
        /// <summary>Every Analytics call, in order.</summary>
        public static readonly List<RecordedEvent> Events = new List<RecordedEvent>();

        public static void Clear()
        {
            Events.Clear();
        }

        internal static void Record(string method, string name, Dictionary<string, object> parameters)
        {
            var recorded = new RecordedEvent(method, name, parameters);
            Events.Add(recorded);
            UnityEngine.Debug.Log(recorded.ToString());
        }

        public sealed class RecordedEvent
        {
            internal RecordedEvent(string method, string name, Dictionary<string, object> parameters)
            {
                Method = method;
                Name = name;
                Parameters = parameters;
            }

            /// <summary>The Analytics method called: "CustomEvent", "InAppPurchase", "LevelUp"...</summary>
            public string Method { get; }

            /// <summary>
            /// What the event is about: the custom event's name, the progression's location, the
            /// in-app purchase's id, the real payment's product name, the accrued currency, the level
            /// reached, the app key.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// The call's parameters by name: a custom event's own parameters; a progression's
            /// "difficulty", "success", "spent", "earned" (those set); otherwise the method's
            /// arguments ("purchaseId", "amount", "accrualType", "resources"...).
            /// </summary>
            public Dictionary<string, object> Parameters { get; }

            public override string ToString()
            {
                return "[devtodev] " + Method + " \"" + Name + "\" {" + string.Join(", ", Parameters.Select(p => p.Key + "=" + Show(p.Value))) + "}";
            }

            private static string Show(object value)
            {
                if (value is IDictionary dictionary)
                {
                    var items = new List<string>();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        items.Add(entry.Key + "=" + Show(entry.Value));
                    }
                    return "{" + string.Join(", ", items) + "}";
                }
                return value == null ? "null" : value.ToString();
            }
        }
    }
}
