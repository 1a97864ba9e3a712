/*
 * The Firestore-mapped result of a processed session: hero image, speakers, content blocks,
 * categories and keywords. Every property has a private setter, so after construction the values
 * come only from the constructor or from Firestore mapping. Equality compares the image URL and
 * the contents of each list.
 */
using System.Collections.Generic;
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class SessionOutput
    {
        /// <summary>
        /// An empty constructor used alongside the one whose parameters are all optional. A call to
        /// new SessionOutput() resolves here.
        /// </summary>
        public SessionOutput() { }

        public SessionOutput(
            string heroImageUrl = null,
            IList<Speaker> speakers = null,
            IList<ContentBlock> contentBlocks = null,
            IList<string> categories = null,
            IList<string> keywords = null)
        {
            HeroImageUrl = heroImageUrl;
            Speakers = speakers;
            ContentBlocks = contentBlocks;
            Categories = categories;
            Keywords = keywords;
        }

        [FirestoreProperty("image")]
        public string HeroImageUrl { get; private set; }

        [FirestoreProperty("speakers")]
        public IList<Speaker> Speakers { get; private set; }

        [FirestoreProperty("content_blocks")]
        public IList<ContentBlock> ContentBlocks { get; private set; }

        [FirestoreProperty("categories")]
        public IList<string> Categories { get; private set; }

        [FirestoreProperty("keywords")]
        public IList<string> Keywords { get; private set; }

        /// <summary>
        /// Hashes a tuple of all five property values.
        /// </summary>
        public override int GetHashCode()
            => (
                HeroImageUrl,
                Speakers,
                ContentBlocks,
                Categories,
                Keywords
            ).GetHashCode();

        /// <summary>
        /// The URL is compared with EqualsSafe. Each list is compared element by element with
        /// SequenceEqualSafe, so speakers and blocks rely on their own Equals overrides.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is SessionOutput instance
            && HeroImageUrl.EqualsSafe(instance.HeroImageUrl)
            && Speakers.SequenceEqualSafe(instance.Speakers)
            && ContentBlocks.SequenceEqualSafe(instance.ContentBlocks)
            && Categories.SequenceEqualSafe(instance.Categories)
            && Keywords.SequenceEqualSafe(instance.Keywords);

        /// <summary>
        /// A null list prints an empty count, for example "Speakers.Count=".
        /// </summary>
        public override string ToString()
            => $"[{nameof(SessionOutput)}: {nameof(ContentBlocks)}.Count={ContentBlocks?.Count}, {nameof(Speakers)}.Count={Speakers?.Count}]";
    }
}
