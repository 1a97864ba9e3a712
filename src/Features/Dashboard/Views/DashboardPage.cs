/*
 * Builds a dashboard screen as one grid: a user label and sign-in button across the top, three
 * centered action buttons that trade places with a progress spinner, and a narrow icon menu bar on
 * the left. Menu icons run view-model commands; the page then watches the view model's selected
 * menu item and, on the main scheduler, highlights the matching icon and slides its panel in from
 * the left while sliding the other panel out, disposing it and removing it from the grid. Errors
 * during a toggle are logged, not thrown.
 */
namespace Belnono.UI.Features.Dashboard.Views
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Common.Base;
	using Models;
	using ViewModels;
	using Common.Controls;
	using Resources.Icons;
	using Sessions.Views;
	using Settings.Views;
	using Common.Services.Scheduler;
	using System.Reactive.Linq;
	using ReactiveUI;
	using Genesis.Logging;
	using Resources;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Xamarin.Forms.PlatformConfiguration;
	using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
	using Xamarin.CommunityToolkit.Markup;
	using Xamarin.CommunityToolkit.Markup.LeftToRight;
	using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

	public sealed class DashboardPage : ContentPageBase<DashboardViewModel>
	{
		/// <summary>
		/// Row keys for the page grid; the user and sign-in rows size to their content and the body
		/// row takes the remaining height.
		/// </summary>
		enum PageRow
		{
			User,
			SignIn,
			Body
		}

		enum PageColumn
		{
			Menu,
			Content
		}

		/// <summary>
		/// Width of the menu bar; the menu column is Auto, so this value sets the column's width.
		/// </summary>
		public const double MenuBarWidth = 56;

		/// <summary>
		/// Set in CreateMenuBar and used by ShowMenuViewAsync as the insertion point, so panels
		/// come before the menu in child order and draw beneath it.
		/// </summary>
		StackLayout _menu;
		/// <summary>
		/// These icon fields are assigned only while CreateMenuBar runs inside Build, and the
		/// toggle methods rely on them being set.
		/// </summary>
		IconButton _iconLibrary;
		IconButton _iconSettings;

		public DashboardPage()
        {
			Build();
        }

		void Build()
		{
			InitializeViewModel();

			// This changes the flyout behaviour of the current Shell as a whole, not just of this
			// page.
			Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
			Shell.SetTitleView(this, CreateNavigationBarTitleView());
			Shell.SetBackgroundColor(this, ColorsDictionary.BackgroundLight);
			BackgroundColor = ColorsDictionary.BackgroundLight;
			Content = new Grid
			{
				RowDefinitions = Rows.Define
				(
					(PageRow.User, Auto),
					(PageRow.SignIn, Auto),
					(PageRow.Body, Star)
				),
				ColumnDefinitions = Columns.Define
				(
					(PageColumn.Menu, Auto),
					(PageColumn.Content, Star)
				),
				Children =
				{
					new Label
					{
						// Spans both columns so the text can align to the far right edge of the
						// page.
						Style = StylesDictionary.LabelTextLight,
						HorizontalTextAlignment = TextAlignment.End
					}
					.Row(PageRow.User)
					.ColumnSpan(2)
					.Right()
					.Margins(0, 24, 24, 0)
					.Bind(Label.TextProperty, nameof(ViewModel.UserText)),
					new Button
					{
						Style = StylesDictionary.ButtonPrimary,
						Text = Localization.ButtonTextSignIn
					}.Row(PageRow.SignIn)
					.ColumnSpan(2)
					.End()
					.Margin(24)
					.Bind(IsVisibleProperty, nameof(ViewModel.IsSignedIn), convert: Negate)
					.Bind(Button.CommandProperty, nameof(ViewModel.NavigateToSignInCommand)),
					new ActivityIndicator
                    {
						Style = StylesDictionary.ProgressIndicator
                    }
					.RowSpan(3)
					.ColumnSpan(2)
					.Center()
					.Bind(ActivityIndicator.IsRunningProperty, nameof(ViewModel.ShowsProgressIndicator)),
					new StackLayout
					{
						Spacing = 12,
						Children =
						{
							new Button
							{
								// The stack holding these buttons is bound with a negated progress
								// flag, so it and the spinner are never visible at the same time.
								Style = StylesDictionary.ButtonSecondary,
								Text = Localization.ButtonTextUploadFile
							}.Bind(Button.CommandProperty, nameof(ViewModel.PickFileCommand)),
							new Button
							{
								Style = StylesDictionary.ButtonSecondary,
								Text = Localization.ButtonTextRecord
							}.Bind(Button.CommandProperty, nameof(ViewModel.NavigateToRecordPageCommand)),
							new Button
							{
								Style = StylesDictionary.ButtonSecondary,
								Text = Localization.ButtonTextPasteUrl
							}.Bind(Button.CommandProperty, nameof(ViewModel.PasteUrlCommand))
						}
					}
					.RowSpan(3)
					.ColumnSpan(2)
					.Width(180)
					.CenterVertical()
					.CenterHorizontal()
					.Bind(IsVisibleProperty, nameof(ViewModel.ShowsProgressIndicator), convert: Negate),
					CreateMenuBar()
				}
			};
			// Skip(1) drops the value WhenAnyValue emits on subscription, so building the page
			// does not run a toggle; ObserveOn moves the work to the main scheduler because it
			// animates views and edits grid children, and the returned task is ignored since
			// TryToggleMenuBarItemAsync logs its own errors.
			this.WhenAnyValue(x => x.ViewModel.SelectedMenuBarItem)
				.Skip(1)
				.ObserveOn(Schedulers.Main)
				.SubscribeSafe(x => TryToggleMenuBarItemAsync(x).Ignore());
		}

		/// <summary>
		/// The logo and the title label bind to the same property with opposite converters, so the
		/// logo shows only when the title is null or empty and the label shows otherwise.
		/// </summary>
		static View CreateNavigationBarTitleView()
			=> new Grid
            {
				Padding = 0,
				Children =
				{
					new IconButton
					{
						Icon = IconRef.Belnono,
						TintColorBase = ColorsDictionary.IconDark,
						TintColorPressed = ColorsDictionary.IconDark,
						IconSize = 18,
						IconPadding = new Thickness(0, DeviceInfo.Platform == DevicePlatform.iOS ? 12 : 18)
					}.Height(18)
					.Bind(IsVisibleProperty, nameof(DashboardViewModel.NavigationBarTitle), convert: (string x) => string.IsNullOrEmpty(x)),
					new Label
					{
						Style = StylesDictionary.LabelNavigationBarTitle
					}.Paddings(0, DeviceInfo.Platform == DevicePlatform.iOS ? 8.0 : 0.0, 0, 0)
					.Bind(IsVisibleProperty, nameof(DashboardViewModel.NavigationBarTitle), convert: (string x) => !string.IsNullOrEmpty(x))
					.Bind(Label.TextProperty, nameof(DashboardViewModel.NavigationBarTitle))
				}
			};

        StackLayout CreateMenuBar()
        {
			// Spans all three rows in the menu column and is stored in _menu, then given elevation
			// on Android and a shadow on iOS below.
			new StackLayout
			{
				WidthRequest = MenuBarWidth,
				BackgroundColor = ColorsDictionary.BackgroundLight,
				Children =
                {
					new IconView
					{
						Icon = IconRef.BelnonoA,
						IconSize = 20,
						TintColor = ColorsDictionary.Accent
					}
					.Margins(14, 16, 14, 8),
					new IconButton
					{
						Style = StylesDictionary.MenuBarIcon,
						Icon = IconRef.Library
					}
					.Bind(IconButton.CommandProperty, nameof(ViewModel.ToggleLibraryCommand))
					.Assign(out _iconLibrary),
					new IconButton
					{
						Style = StylesDictionary.MenuBarIcon,
						Icon = IconRef.Settings
					}
					.Bind(IconButton.CommandProperty, nameof(ViewModel.ToggleSettingsCommand))
					.Assign(out _iconSettings),
					new IconButton
					{
						Style = StylesDictionary.MenuBarIcon,
						Icon = IconRef.FAQ
					}
					.Bind(IconButton.CommandProperty, nameof(ViewModel.NavigateToFAQPageCommand))
                },
			}
			.RowSpan(3)
			.Column(PageColumn.Menu)
			.Assign(out _menu)
			.AndroidElevation(3);

			_menu
				.On<iOS>()
				.SetIsShadowEnabled(true)
				.SetShadowColor(Color.Black)
				.SetShadowOffset(new Size(1, -2))
				.SetShadowRadius(2)
				.SetShadowOpacity(0.15);
			return _menu;
        }

        /// <summary>
        /// Catches every exception from the toggle so none escapes the fire-and-forget
        /// subscription, and logs it together with the item value.
        /// </summary>
        async Task TryToggleMenuBarItemAsync(MenuBarItem menuBarItem)
        {
            try
            {
				await ToggleMenuBarItemAsync(menuBarItem);
            }
            catch (Exception e)
            {
				LoggerService.GetLogger(typeof(DashboardPage))
					.Error(e, $"Couldn't toggle {nameof(menuBarItem)}: {menuBarItem}\n");
			}
        }

		/// <summary>
		/// Each case runs icon highlighting and panel animations in parallel; choosing Library, for
		/// example, highlights its icon, unhighlights Settings, slides in a new SessionsView built
		/// from the default board and group, and slides out any SettingsView.
		/// </summary>
		Task ToggleMenuBarItemAsync(MenuBarItem menuBarItem)
		{
			switch (menuBarItem)
			{
				case MenuBarItem.Library:
					return Task.WhenAll
					(
						SelectMenuBarItemIconAsync(_iconLibrary),
						UnselectMenuBarItemIconAsync(_iconSettings),
						ShowMenuViewAsync(new SessionsView(Common.Models.Sessions.Board.Default(), Common.Models.Sessions.Group.Default())),
						HideMenuViewAsync<SettingsView>()
					);
				case MenuBarItem.Settings:
					return Task.WhenAll
					(
						SelectMenuBarItemIconAsync(_iconSettings),
						UnselectMenuBarItemIconAsync(_iconLibrary),
						ShowMenuViewAsync(new SettingsView()),
						HideMenuViewAsync<SessionsView>()
					);
				case MenuBarItem.None:
					return Task.WhenAll
					(
						UnselectMenuBarItemIconAsync(_iconLibrary),
						UnselectMenuBarItemIconAsync(_iconSettings),
						HideMenuViewAsync<SettingsView>(),
						HideMenuViewAsync<SessionsView>()
					);
				// Values outside the three handled items throw here, and the exception is logged
				// by TryToggleMenuBarItemAsync.
				default: throw new Exception($"Unknown {nameof(MenuBarItem)} {menuBarItem}");
			}
		}

		/// <summary>
		/// Inverts the icon's colours: the tint switches at once to the background colour while the
		/// background fades to the primary button colour over 250 ms.
		/// </summary>
		static Task SelectMenuBarItemIconAsync(IconButton icon)
        {
			icon.TintColorBase = ColorsDictionary.BackgroundLight;
			return icon.BackgroundColorTo(ColorsDictionary.ButtonPrimaryBackground, 250);
        }

		static Task UnselectMenuBarItemIconAsync(IconButton icon)
        {
			icon.TintColorBase = ColorsDictionary.ButtonPrimaryBackground;
			return icon.BackgroundColorTo(ColorsDictionary.BackgroundLight, 250);
		}

        /// <summary>
        /// The panel takes the content column across all three rows and starts one grid width to
        /// the left, so with a grid 400 wide it begins at -400 and slides to 0 over 250 ms.
        /// </summary>
        Task ShowMenuViewAsync(ContentView view)
        {
            var grid = (Grid)Content;
			view
				.RowSpan(3)
				.Column(PageColumn.Content);
			grid.Children.Insert(grid.Children.IndexOf(_menu), view);
			view.TranslationX = -grid.Width;
			return view.TranslateTo(0, 0, 250, Easing.SinOut);
        }

		/// <summary>
		/// Finds only the first child of type T; when none is present it returns without doing
		/// anything, otherwise it slides the view out one grid width to the left, then disposes it
		/// and removes it.
		/// </summary>
		async Task HideMenuViewAsync<T>() where T : ContentView, IDisposable
        {
            var grid = (Grid)Content;
			var view = grid
				.Children
				.FirstOrDefault(x => x is T) as T;
            if (view != null)
            {
				await view.TranslateTo(-grid.Width, 0, 250, Easing.SinIn);
				view.Dispose();
				grid.Children.Remove(view);
			}
		}
	}
}
