/*
 * Holds an immutable analytics event: a name, a type (normal, begin-timed or end-timed) and an
 * optional parameter dictionary. Instances come only from the three internal factory methods, so
 * the type and parameters are set together consistently. Equality and hashing let events be
 * compared by value, and ToString renders the parameters for logging.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belnono.UI.Common.Services.Analytics
{
    public sealed class AnalyticsEvent
    {
        /// <summary>
        /// Parameters may stay null here, because a normal event is logged as is.
        /// </summary>
        internal static AnalyticsEvent AsNormal(string name, IDictionary<string, object> parameters = null)
        {
            return new AnalyticsEvent(name, AnalyticsEventType.Normal, parameters);
        }

        /// <summary>
        /// Parameters are never null for a begin-timed event, because the tracker later writes the
        /// elapsed time into this same dictionary.
        /// </summary>
        internal static AnalyticsEvent AsBeginTimed(string name, IDictionary<string, object> parameters = null)
        {
            return new AnalyticsEvent(name, AnalyticsEventType.BeginTimed, parameters ?? new Dictionary<string, object>());
        }

        /// <summary>
        /// Only the name is kept, since the tracker matches an end event to its begin event by name
        /// alone.
        /// </summary>
        internal static AnalyticsEvent AsEndTimed(string name)
        {
            return new AnalyticsEvent(name, AnalyticsEventType.EndTimed);
        }

        AnalyticsEvent(string name, AnalyticsEventType type, IDictionary<string, object> parameters = null)
        {
            Name = name;
            Type = type;
            Parameters = parameters;
        }

        public string Name { get; }

        public AnalyticsEventType Type { get; }

        public IDictionary<string, object> Parameters { get; }

        public override string ToString()
        {
            return $"[{nameof(AnalyticsEvent)}: Name={Name}, " +
                   $"Type={Type}, " +
                   $"Parameters=({ParametersToString()})]";
        }

        /// <summary>
        /// Joins entries as "key:value" separated by ", ", for example "sessionUploadSource:file".
        /// Null parameters give an empty string.
        /// </summary>
        string ParametersToString()
        {
            if (Parameters != null)
            {
                return string.Join(", ", Parameters.Select(kvp => $"{kvp.Key}:{kvp.Value}"));
            }
            return "";
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AnalyticsEvent);
        }

        /// <summary>
        /// Parameters are compared by content through DictionaryEquals, so the hash takes only
        /// their count.
        /// </summary>
        bool Equals(AnalyticsEvent other)
        {
            return other != null
                && string.Equals(Name, other.Name)
                && Type == other.Type
                && Parameters.DictionaryEquals(other.Parameters);
        }

        /// <summary>
        /// unchecked lets the multiply by 397 wrap around on overflow instead of throwing. A null
        /// Name and null Parameters each add 0, so such events differ only by Type.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Name != null ? Name.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (int) Type;
                hashCode = (hashCode * 397) ^ (Parameters?.Count ?? 0);
                return hashCode;
            }
        }
    }
}
