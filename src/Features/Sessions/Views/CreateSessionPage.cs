/*
 * Builds, in code, a modal page for creating a session from a file passed in through Shell
 * navigation. A five-row grid holds a title with a back button, a description, an input-category
 * dropdown, a number-of-speakers dropdown and a save button, all bound to CreateSessionViewModel.
 * A progress indicator and the save button are bound to the same view-model flag, so the two trade
 * places while work is running. When Shell sets the session-file query parameter, the page records
 * it and then initializes its view model.
 */
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Features.Sessions.ViewModels;
using Belnono.UI.Resources;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.Markup.LeftToRight;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace Belnono.UI.Features.Sessions.Views
{
    /// <summary>
    /// Maps the navigation query parameter named by NavigationPaths.ParamSessionFile onto the
    /// SessionFile property, so Shell calls its setter during navigation.
    /// </summary>
    [QueryProperty(nameof(SessionFile), NavigationPaths.ParamSessionFile)]
    public sealed class CreateSessionPage : ContentPageBase<CreateSessionViewModel>
    {
        #region General

        /// <summary>
        /// The order of the values sets the row indexes: Rows.Define turns NavigationBar into row 0
        /// and SaveButton into row 4.
        /// </summary>
        private enum PageRow
        {
            NavigationBar,
            Description,
            InputCategories,
            NumberOfSpeakers,
            SaveButton
        }

        public CreateSessionPage()
        {
            Build();
        }

        private void Build()
        {
            // Converts the screen height from pixels to device-independent units and takes a third
            // of it; for example, 2400 pixels at density 3 gives 800 units and a maximum dropdown
            // height of about 266.7.
            double GetMaxDropdownHeight()
            {
                var displayInfo = DeviceDisplay.MainDisplayInfo;

                return displayInfo.Height / displayInfo.Density / 3;
            }

            // Shell presents this page modally instead of pushing it onto the navigation stack.
            Shell.SetPresentationMode(this, PresentationMode.Modal);

            BackgroundColor = ColorsDictionary.BackgroundLight;

            Content = new Grid
                      {
                          RowDefinitions = Rows.Define((PageRow.NavigationBar, Auto),
                                                        (PageRow.Description, Auto),
                                                        (PageRow.InputCategories, Auto),
                                                        (PageRow.NumberOfSpeakers, Star),
                                                        (PageRow.SaveButton, Auto)),
                          ColumnSpacing = 0,
                          RowSpacing = 0,
                          Padding = new Thickness(16, 0, 16, 16),
                          Children =
                          {
                              new Label
                              {
                                  // NavigationBar.Title
                                  Style = StylesDictionary.LabelNavigationBarTitle,
                                  Text = Localization.LabelCreateSessionTitle
                              }.Row(PageRow.NavigationBar),
                              new IconButton
                              {
                                  // NavigationBar.RightItem
                                  Style = StylesDictionary.IconButtonNavigation
                              }.Row(PageRow.NavigationBar).CenterVertical().Right()
                               .Bind(nameof(ViewModel.GoBackCommand)),
                              new Label
                              {
                                  // Description
                                  Text = Localization.LabelCreateSessionDescription,
                                  Style = StylesDictionary.LabelTextLight,
                                  TextColor = ColorsDictionary.Accent
                              }.Row(PageRow.Description).TextCenter().Margins( 0, 16, 0, 0),
                              new DropdownView
                              {
                                  // Input CategoryItems
                                  Title = Localization.LabelInputCategory,
                                  MaxHeight = GetMaxDropdownHeight()
                              }.Row(PageRow.InputCategories).Top()
                               .Margins(0, 32, 0, 0)
                               .Bind(DropdownView.ItemsSourceProperty, nameof(ViewModel.InputCategories))
                               .Bind(DropdownView.SelectedIndexProperty, nameof(ViewModel.SelectedInputCategoryIndex)), 
                              new DropdownView
                              {
                                  Title = Localization.LabelNumberOfSpeakers,
                                  MaxHeight = GetMaxDropdownHeight(),
                                  ItemTextAlignment = TextAlignment.Center
                              }.Row(PageRow.NumberOfSpeakers).Top()
                               .Margins(0, 32, 0, 0)
                               .Bind(DropdownView.ItemsSourceProperty, nameof(ViewModel.NumberOfSpeakerItems))
                               .Bind(DropdownView.SelectedIndexProperty, nameof(ViewModel.SelectedNumberOfSpeakersIndex)),
                              new ActivityIndicator
                              {
                                  // ShowsProgressIndicator
                                  Style = StylesDictionary.ProgressIndicator
                              }.RowSpan(4).CenterHorizontal().Bottom()
                               .Bind(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowsProgressIndicator)),
                              new Button
                              {
                                  Text = Localization.ButtonTextSaveSession,
                                  Style = StylesDictionary.ButtonPrimary
                              }.Row(PageRow.SaveButton).CenterHorizontal()
                               .Margins(0, 16, 0, 8)
                               .Bind<Button, bool, bool>(VisualElement.IsVisibleProperty, nameof(ViewModel.ShowsProgressIndicator), convert: Negate)
                               .Bind(nameof(ViewModel.CreateSessionCommand))
                          }
                      };
        }

        /// <summary>
        /// Write-only because it is only ever filled in by Shell from the query string.
        /// </summary>
        public string SessionFile
        {
            set
            {
                // The value is collected before InitializeViewModel runs, so view-model setup
                // happens only after the parameter has been stored.
                CollectQueryParameter(value);
                InitializeViewModel();
            }
        }

        #endregion

        #region Overriden Inherited Methods

        /// <summary>
        /// Hands the back-button press to the view model; the base handling runs only while no view
        /// model is set.
        /// </summary>
        protected override bool OnBackButtonPressed() => ViewModel?.OnBackButtonPressed() ?? base.OnBackButtonPressed();

        #endregion
    }
}
