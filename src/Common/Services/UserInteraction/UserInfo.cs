/*
 * Holds the read-only content of a dialog or prompt, plus a fluent builder that collects it. Each
 * builder method stores one value and returns the same builder, so calls chain. Build copies the
 * gathered buttons into an array, so later WithDefaultButton calls on that builder leave an
 * already built UserInfo unchanged.
 */
using System.Collections.Generic;

namespace Belnono.UI.Common.Services.UserInteraction
{
    /// <summary>
    /// What a dialog or prompt shows; built through UserInfoBuilder.
    /// </summary>
    public sealed class UserInfo
    {
        public UserInfo(string title, string message, IReadOnlyList<string> defaultButtons, string cancelButton, string initialEntryValue)
        {
            Title = title;
            Message = message;
            DefaultButtons = defaultButtons;
            CancelButton = cancelButton;
            InitialEntryValue = initialEntryValue;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> DefaultButtons { get; }
        public string CancelButton { get; }
        public string InitialEntryValue { get; }
    }

    public sealed class UserInfoBuilder
    {
        readonly List<string> _defaultButtons = new List<string>();
        /// <summary>
        /// Values that are never set stay null and reach UserInfo as null; setting one twice keeps
        /// the last value.
        /// </summary>
        string _title;
        string _message;
        string _cancelButton;
        string _initialEntryValue;

        public UserInfoBuilder WithTitle(string title)
        {
            _title = title;
            return this;
        }

        public UserInfoBuilder WithMessage(string message)
        {
            _message = message;
            return this;
        }

        /// <summary>
        /// Each call adds a button; its index is what the dialog returns when it is pressed.
        /// </summary>
        public UserInfoBuilder WithDefaultButton(string text)
        {
            // Duplicates are kept, so equal texts still get distinct indexes; adding "OK" then
            // "Later" gives "OK" index 0 and "Later" index 1.
            _defaultButtons.Add(text);
            return this;
        }

        public UserInfoBuilder WithCancelButton(string text)
        {
            _cancelButton = text;
            return this;
        }

        public UserInfoBuilder WithInitialEntryValue(string value)
        {
            _initialEntryValue = value;
            return this;
        }

        public UserInfo Build() => new UserInfo(_title, _message, _defaultButtons.ToArray(), _cancelButton, _initialEntryValue);
    }
}
