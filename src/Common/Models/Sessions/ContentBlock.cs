/*
 * Holds one piece of spoken text together with its start time in seconds and the index and name of
 * its speaker, each under a snake_case Firestore field. It has no id and does not implement
 * IFirestoreObject. The empty constructor serves deserialization, and the other constructor sets
 * all four values at once. Two blocks are equal only when all four fields match.
 */
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class ContentBlock
    {
        public ContentBlock()
        {
        }

        public ContentBlock(
            long startSecond = default,
            long speakerIndex = default,
            string speakerName = default,
            string content = default)
        {
            StartSecond = startSecond;
            SpeakerIndex = speakerIndex;
            SpeakerName = speakerName;
            Content = content;
        }

        /// <summary>
        /// A whole number of seconds held as a long; a block that begins at 1 minute 5 seconds
        /// stores 65.
        /// </summary>
        [FirestoreProperty("start_second")] public long StartSecond { get; private set; }

        [FirestoreProperty("speaker_index")] public long SpeakerIndex { get; private set; }

        [FirestoreProperty("speaker_name")] public string SpeakerName { get; private set; }

        [FirestoreProperty("content")] public string Content { get; private set; }
        
        public override int GetHashCode() =>
            (StartSecond, SpeakerIndex, SpeakerName, Content)
            .GetHashCode();

        /// <summary>
        /// The speaker's index and name are both compared, so the same index paired with a
        /// different name counts as a different block.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is ContentBlock other &&
            (StartSecond, SpeakerIndex, SpeakerName, Content)
            .Equals((other.StartSecond, other.SpeakerIndex, other.SpeakerName, other.Content));

        public override string ToString() =>
            $"[{nameof(ContentBlock)}: {nameof(SpeakerIndex)}={SpeakerIndex}, {nameof(SpeakerName)}={SpeakerName}, {nameof(StartSecond)}={StartSecond}, {nameof(Content)}={Content}]";
    }
}
