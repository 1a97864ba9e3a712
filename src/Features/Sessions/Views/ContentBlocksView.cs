/*
 * Renders a list of transcript content blocks as one rich-text label. Assigning Source, directly
 * or through a binding, runs SetSource, which turns every block into three spans and swaps in a
 * new FormattedString. Each block gets a timestamp line, an optional bold speaker prefix, and the
 * block text followed by a blank line. The three span builders are static and share only the style
 * and color resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Resources;
using Xamarin.Forms;

namespace Belnono.UI.Features.Sessions.Views
{
    public sealed class ContentBlocksView : Label
    {
        #region General

        /// <summary>
        /// One-way by default, so the label only reflects changes pushed from the bound view model;
        /// the changed callback passes the new value straight on to SetSource.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            propertyName: nameof(Source),
            returnType: typeof(IEnumerable<ContentBlock>),
            declaringType: typeof(ContentBlocksView),
            defaultValue: default(IEnumerable<ContentBlock>),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, _, newValue) => ((ContentBlocksView) bindable).SetSource((IEnumerable<ContentBlock>) newValue));

        public IEnumerable<ContentBlock> Source
        {
            get => (IEnumerable<ContentBlock>) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// A null source shows no text; every new value rebuilds the whole text instead of patching
        /// spans.
        /// </summary>
        private void SetSource(IEnumerable<ContentBlock> source)
        {
            var formattedString = new FormattedString();
            // Blocks are flattened in source order, three spans each, so the spans appear in the
            // same order as the blocks; ToArray runs the whole sequence once before the spans are
            // added.
            formattedString.Spans.AddRange((source ?? Enumerable.Empty<ContentBlock>()).SelectMany(GetContentBlockSpans).ToArray());
            FormattedText = formattedString;
        }

        private static IEnumerable<Span> GetContentBlockSpans(ContentBlock contentBlock)
            => new[]
               {
                   GetStartSecondsSpan(contentBlock), GetSpeakerSpan(contentBlock), GetContentSpan(contentBlock)
               };

        private static Span GetStartSecondsSpan(ContentBlock contentBlock)
        {
            // Only the hours, minutes and seconds components are formatted; for example, 3725
            // seconds gives "01:02:05" followed by a line break.
            var time = TimeSpan.FromSeconds(contentBlock.StartSecond);

            return new Span
                   {
                       Style = StylesDictionary.LabelTextLight,
                       Text = $"{time.Hours:D2}:{time.Minutes:D2}:{time.Seconds:D2}\n",
                       TextColor = ColorsDictionary.TextMedium,
                       FontSize = 14
                   };
        }

        private static Span GetSpeakerSpan(ContentBlock contentBlock)
        {
            // The prefix ends with ": " and no line break, so the speaker name and the content
            // share the line under the timestamp.
            if (!string.IsNullOrEmpty(contentBlock.SpeakerName))
            {
                return new Span
                       {
                           Style = StylesDictionary.LabelTextLight,
                           Text = $"{contentBlock.SpeakerName}: ",
                           TextColor = ColorsDictionary.Accent,
                           FontAttributes = FontAttributes.Bold,
                           LineHeight = 1.2
                       };
            }

            // An empty span is returned instead of none, so every block still contributes exactly
            // three spans.
            return new Span();
        }

        private static Span GetContentSpan(ContentBlock contentBlock)
            => new Span
               {
                   Style = StylesDictionary.LabelTextLight,
                   Text = $"{contentBlock.Content}\n\n",
                   FontAttributes = FontAttributes.None
               };

        #endregion
    }
}
