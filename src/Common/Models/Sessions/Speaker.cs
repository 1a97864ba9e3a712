/*
 * A Firestore-mapped speaker with an index, name and image URL. Equality and hashing use all three
 * values.
 */
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class Speaker
    {
        /// <summary>
        /// Kept next to the all-optional constructor, so new Speaker() resolves to this one.
        /// </summary>
        public Speaker() { }

        public Speaker(long index = default, string name = default, string imageUrl = default)
        {
            Index = index;
            Name = name;
            ImageUrl = imageUrl;
        }

        [FirestoreProperty("index")]
        public long Index { get; private set; }

        [FirestoreProperty("name")]
        public string Name { get; private set; }

        [FirestoreProperty("image")]
        public string ImageUrl { get; private set; }

        /// <summary>
        /// Uses the same three fields as Equals, so equal speakers hash alike.
        /// </summary>
        public override int GetHashCode() => (Index, Name, ImageUrl).GetHashCode();

        public override bool Equals(object obj)
        {
            if (obj is Speaker instance)
            {
                // Tuple equality compares strings by value. For example, two speakers with index 0
                // and null name and image are equal.
                return (Index, Name, ImageUrl).Equals((instance.Index, instance.Name, instance.ImageUrl));
            }

            return false;
        }

        public override string ToString()
            => $"[{nameof(Speaker)}: {nameof(Index)}={Index}, {nameof(Name)}={Name}, {nameof(ImageUrl)}={ImageUrl}]";
    }
}
