/*
 * List and sequence helpers: equality checks for sequences and dictionaries that accept null, and
 * in-place edits of an IList that remove the first match, the last item or a given item, or add
 * many items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belnono.UI
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Both null counts as equal, one null as unequal, otherwise element by element in order.
        /// </summary>
        public static bool SequenceEqualSafe<T>(this IEnumerable<T> @this, IEnumerable<T> other) =>
            @this == null || other == null ? @this == null && other == null : @this.SequenceEqual(other);

        /// <summary>
        /// Two dictionaries are equal when their counts match and every key of this one maps, in
        /// the other, to a value that object.Equals accepts. Keys are unique, so equal counts make
        /// the key sets the same.
        /// </summary>
        public static bool DictionaryEquals<TKey, TValue>(this IDictionary<TKey, TValue> @this, IDictionary<TKey, TValue> other) =>
            @this == null || other == null
                ? @this == null && other == null
                : @this.Count == other.Count && @this.All(x => other.TryGetValue(x.Key, out var value) && Equals(x.Value, value));

        public static bool TryRemoveFirst<T>(this IList<T> @this, Func<T, bool> predicate) => @this.TryRemoveFirst(predicate, out _);

        /// <summary>
        /// The scan starts at index 0 and removes only the first match. With [3, 5, 7] and x &gt;
        /// 4, it removes 5 and leaves [3, 7]. With no match the list is unchanged and removed is
        /// the default value.
        /// </summary>
        public static bool TryRemoveFirst<T>(this IList<T> @this, Func<T, bool> predicate, out T removed)
        {
            for (var i = 0; i < @this.Count; i++)
            {
                if (predicate(@this[i]))
                {
                    removed = @this[i];
                    @this.RemoveAt(i);
                    return true;
                }
            }
            removed = default;
            return false;
        }

        /// <summary>
        /// Items are added one at a time, so an observable list raises one change per item.
        /// </summary>
        public static void AddRange<T>(this IList<T> @this, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                @this.Add(item);
            }
        }

        /// <summary>
        /// On an empty list, this passes index -1 to RemoveAt.
        /// </summary>
        public static void RemoveLast<T>(this IList<T> @this) => @this.RemoveAt(@this.Count - 1);

        /// <summary>
        /// Removes the item when the list holds it; a null item is never held.
        /// </summary>
        public static bool TryRemove<T>(this IList<T> @this, T item) => item != null && @this.Remove(item);
    }
}
