using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Belnono.UI;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Services.Composition;
using Belnono.UI.Common.Services.Logging;
using Belnono.UI.Common.Services.Scheduler;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Belnono.Host
{
    /// <summary>
    /// What a dialog, action sheet or prompt shows, and the way to answer it.
    /// </summary>
    public sealed class Dialog
    {
        readonly Action<string> _answer;

        public Dialog(string kind, string title, string message, string[] buttons, Action<string> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            _answer = answer;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string[] Buttons { get; }

        /// <summary>
        /// A button's text, the text of a prompt, or null to cancel.
        /// </summary>
        public void Answer(string answer) => _answer(answer);

        public override string ToString() => $"{Kind}: {Title} | {Message} [{string.Join(" | ", Buttons.Where(x => x != null))}]";
    }

    /// <summary>
    /// The phone platform's part: starts Forms without drawing, creates the composition root, the
    /// app and its shell, shows pages as they come and go, and prints what a screen would show.
    /// </summary>
    public sealed class HostApp
    {
        static PlatformServices _platform;
        static IDisposable _logWriting;
        readonly TextWriter _output;
        readonly BlockingCollection<Dialog> _dialogs = new BlockingCollection<Dialog>();
        Page _shownPage;

        HostApp(TextWriter output) => _output = output;

        public App App { get; private set; }

        public Shell Shell => (Shell)App.MainPage;

        /// <summary>
        /// Starts the app on the data folder, opened with the link when one is given.
        /// </summary>
        public static HostApp Start(string dataFolder, string link, TextWriter output)
        {
            Environment.SetEnvironmentVariable("BELNONO_DATA", Directory.CreateDirectory(dataFolder).FullName);
            var host = new HostApp(output);
            if (_platform == null)
            {
                _platform = new PlatformServices();
                Device.PlatformServices = _platform;
                Device.Info = new HostDeviceInfo();
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                ReactiveUI.XamForms.PlatformRegistrations.Register();
            }
            _logWriting?.Dispose();
            _logWriting = LogOutputService.Start(Path.Combine(dataFolder, "logs"));
            MessagingCenter.Subscribe<Page, AlertArguments>(host, Page.AlertSignalName, (_, x) =>
                host.Show(new Dialog("dialog", x.Title, x.Message, new[] { x.Accept, x.Cancel }, a => x.SetResult(a != null && a == x.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(host, Page.ActionSheetSignalName, (_, x) =>
                host.Show(new Dialog("sheet", x.Title, null, x.Buttons.Append(x.Cancel).ToArray(), x.SetResult)));
            MessagingCenter.Subscribe<Page, PromptArguments>(host, Page.PromptSignalName, (_, x) =>
                host.Show(new Dialog("prompt", x.Title, x.Message, new[] { x.Accept, x.Cancel }, x.SetResult)));
            ((FirebaseDynamicLinksImplementation)CrossFirebaseDynamicLinks.Current).OpenWith(link);
            var root = new HostCompositionRoot();
            ViewModelResolver.Initialize(root);
            Schedulers.Initialize(root.ResolveSchedulerService());
            host.OnMain(() =>
            {
                host.App = new App();
                Application.Current = host.App;
                EnablePlatform(host.Shell);
                host.Shell.Navigated += (_, __) => host.ShowCurrentPage();
                ((IShellContentController)host.Shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
                host.ShowCurrentPage();
                host.App.SendStart();
            });
            return host;
        }

        /// <summary>
        /// Stops answering for this start; the next start brings a new app.
        /// </summary>
        public void Stop()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }

        public void OnMain(Action action) => OnMain(() =>
        {
            action();
            return 0;
        });

        public T OnMain<T>(Func<T> function) =>
            Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(function).GetAwaiter().GetResult() : function();

        /// <summary>
        /// The page on top: the last modal page, else the shell's current page.
        /// </summary>
        public Page CurrentPage => OnMain(CurrentPageOnMain);

        /// <summary>
        /// Sends disappearing and appearing when the page on top changed, and prints it.
        /// </summary>
        public void ShowCurrentPage()
        {
            var page = CurrentPageOnMain();
            if (page == _shownPage)
            {
                return;
            }
            ((IPageController)_shownPage)?.SendDisappearing();
            _shownPage = page;
            if (page != null)
            {
                EnablePlatform(page);
                ((IPageController)page).SendAppearing();
                _output.WriteLine($"page: {page.GetType().Name}");
            }
        }

        void Show(Dialog dialog)
        {
            _output.WriteLine(dialog);
            _dialogs.Add(dialog);
        }

        /// <summary>
        /// The next dialog the app shows, waiting for it up to the timeout.
        /// </summary>
        public Dialog NextDialog(TimeSpan timeout) =>
            _dialogs.TryTake(out var dialog, timeout) ? dialog : throw new TimeoutException("No dialog was shown");

        public bool TryTakeDialog(out Dialog dialog) => _dialogs.TryTake(out dialog);

        /// <summary>
        /// Waits until the condition holds on the main thread.
        /// </summary>
        public void WaitUntil(Func<bool> condition, TimeSpan timeout, string what)
        {
            var end = DateTime.Now + timeout;
            while (!OnMain(condition))
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException($"Waited in vain for {what}");
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Every element of the page on top, the page first.
        /// </summary>
        public IEnumerable<Element> Elements() => Elements(CurrentPage);

        /// <summary>
        /// Every element of this one, itself first.
        /// </summary>
        public IEnumerable<Element> Elements(Element root) => OnMain(() => Descendants(root).ToList());

        Page CurrentPageOnMain() => Shell.Navigation.ModalStack.LastOrDefault() ?? Shell.CurrentPage;

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>
        /// An items view shows the views of its items, the current one of a carousel, as its
        /// renderer would create them from the template.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat((element is ItemsView itemsView ? ItemViews(itemsView) : ((IElementController)element).LogicalChildren)
                                     .SelectMany(Descendants));

        static IEnumerable<Element> ItemViews(ItemsView itemsView)
        {
            var items = itemsView.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
            if (itemsView is CarouselView carousel)
            {
                items = items.Skip(carousel.Position).Take(1);
            }
            var views = _itemViews.GetValue(itemsView, _ => new Dictionary<object, View>(new ItemComparer()));
            foreach (var item in items.ToList())
            {
                if (!views.TryGetValue(item, out var view))
                {
                    var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                    views[item] = view = (View)template.CreateContent();
                    view.BindingContext = item;
                    itemsView.AddLogicalChild(view);
                }
                yield return view;
            }
        }

        /// <summary>
        /// How long a command waits for the button, entry or dialog it acts on.
        /// </summary>
        public static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Presses the first visible button with this text, or icon button with this icon, once
        /// it is enabled (a command's state reaches its button through the main thread); else
        /// taps the first visible label with this text.
        /// </summary>
        public void Press(string textOrIcon)
        {
            Element Find() => Descendants(CurrentPageOnMain()).FirstOrDefault(x => (x is Button b && b.Text == textOrIcon || x is IconButton i && i.Icon == textOrIcon) &&
                                                                                   IsShown(x))
                              ?? Descendants(CurrentPageOnMain()).FirstOrDefault(x => x is Label label && label.Text == textOrIcon && IsShown(x));
            bool IsEnabled(Element x) => x is Button button ? button.IsEnabled : (x as IconButton)?.Command?.CanExecute(null) ?? true;
            Element element = null;
            try
            {
                WaitUntil(() => (element = Find()) != null && IsEnabled(element), CommandTimeout, textOrIcon);
            }
            catch (TimeoutException)
            {
                throw new ArgumentException($"No enabled button {textOrIcon} on {CurrentPage.GetType().Name}");
            }
            OnMain(() =>
            {
                if (element is Button button)
                {
                    ((IButtonController)button).SendClicked();
                }
                else if (element is IconButton iconButton)
                {
                    IconButton.Execute(iconButton.Command);
                }
                else
                {
                    Tap((Label)element);
                }
            });
        }

        /// <summary>
        /// Taps the label as a screen would: its own tap gesture, else the selection of the item
        /// it shows, else the button beneath it in the same layout.
        /// </summary>
        static void Tap(Label label)
        {
            if (label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer gesture)
            {
                gesture.SendTapped(label);
                return;
            }
            var itemView = (Element)label;
            while (itemView != null && !(itemView.Parent is ItemsView))
            {
                itemView = itemView.Parent;
            }
            if (itemView?.Parent is SelectableItemsView itemsView && itemsView.SelectionMode != SelectionMode.None)
            {
                itemsView.SelectedItem = itemView.BindingContext;
                return;
            }
            var button = Beside<Button>(label).FirstOrDefault() ?? throw new ArgumentException($"Nothing to tap at {label.Text}");
            ((IButtonController)button).SendClicked();
        }

        /// <summary>
        /// Flips the visible switch in the same layout as the visible label with this text.
        /// </summary>
        public void Toggle(string text) => OnMain(() =>
        {
            var toggle = Descendants(CurrentPageOnMain()).OfType<Label>()
                                                         .Where(x => x.Text == text && IsShown(x))
                                                         .SelectMany(Beside<Switch>)
                                                         .FirstOrDefault(IsShown)
                         ?? throw new ArgumentException($"No switch beside {text} on {CurrentPageOnMain().GetType().Name}");
            toggle.IsToggled = !toggle.IsToggled;
        });

        /// <summary>
        /// The back button as the platform sends it: the page on top handles it, else the shell pops.
        /// </summary>
        public void Back() => OnMain(() => Shell.SendBackButtonPressed());

        static IEnumerable<T> Beside<T>(View view) => (view.Parent as Layout<View>)?.Children.OfType<T>() ?? Enumerable.Empty<T>();

        /// <summary>
        /// Types the text into the visible entry with this placeholder, once it shows.
        /// </summary>
        public void Enter(string placeholder, string text)
        {
            Entry entry = null;
            try
            {
                WaitUntil(() => (entry = Descendants(CurrentPageOnMain()).OfType<Entry>().FirstOrDefault(x => x.Placeholder == placeholder && IsShown(x))) != null,
                          CommandTimeout, placeholder);
            }
            catch (TimeoutException)
            {
                throw new ArgumentException($"No entry {placeholder} on {CurrentPage.GetType().Name}");
            }
            OnMain(() => entry.Text = text);
        }

        /// <summary>
        /// The texts of the visible labels and buttons of the page on top.
        /// </summary>
        public IReadOnlyList<string> Texts() =>
            OnMain(() => Descendants(CurrentPageOnMain()).Where(IsShown)
                                                         .Select(x => x is Label label ? label.Text : (x as Button)?.Text)
                                                         .Where(x => !string.IsNullOrEmpty(x))
                                                         .ToList());

        static bool IsShown(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Items are the same when they are equal values, or the same object.
        /// </summary>
        sealed class ItemComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => x is ValueType ? x.Equals(y) : ReferenceEquals(x, y);

            public int GetHashCode(object item) => item is ValueType ? item.GetHashCode() : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(item);
        }

        public void ReceiveLink(string link) => ((FirebaseDynamicLinksImplementation)CrossFirebaseDynamicLinks.Current).Receive(link);

        public void TapNotification(IDictionary<string, string> data) =>
            ((FirebaseCloudMessagingImplementation)CrossFirebaseCloudMessaging.Current).OnNotificationTapped(new FCMNotification(data));

        /// <summary>
        /// What a renderer does when it shows a page: alerts and prompts are sent from then on.
        /// </summary>
        static void EnablePlatform(VisualElement element) =>
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                 .SetValue(element, true);
    }
}
