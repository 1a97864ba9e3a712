/*
 * Exercises the shared UI controls through a started TestApp: the dropdown bound to the speaker
 * count of the create-session page, the icon button's press tint and command, the cascade drawer's
 * levels and animations, and the template selector and web view effect properties. Each test
 * builds or finds a control and changes it through app.Host.OnMain. It then asserts on the control
 * itself or on the view model it is bound to, so the bindings are checked in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Controls.CascadeDrawer;
using Belnono.UI.Common.Effects;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Sessions.ViewModels;
using Belnono.UI.Features.Sessions.Views;
using FFImageLoading.Transformations;
using ReactiveUI;
using Xamarin.Forms;
using Xunit;

namespace Belnono.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void TheDropdownSelectsByIndexItemAndTapBothWaysAsCreateSessionUsesIt()
        {
            using var app = new TestApp(x => x.SignedIn()).Start();
            // A ten-byte clip is written to the app's data folder and its path is put into
            // BELNONO_PICK_FILE, which the "Upload file" step below takes as the picked file
            // before the create-session page opens.
            var clip = System.IO.Path.Combine(app.Data, "clip.mp4");
            System.IO.File.WriteAllBytes(clip, new byte[10]);
            Environment.SetEnvironmentVariable("BELNONO_PICK_FILE", clip);
            app.WaitForPage<DashboardPage>();
            app.Host.Press("Upload file");
            app.WaitForPage<CreateSessionPage>();
            var viewModel = app.ViewModel<CreateSessionViewModel>();
            // The speakers dropdown is taken as the last DropdownView in element order, so another
            // dropdown added after it on this page would be picked instead.
            var speakers = app.Host.Elements().OfType<DropdownView>().Last();
            Assert.Contains("Speakers:", app.Host.Texts());

            // Index and item are one apart: index 2 holds item "3", so the list of speaker counts
            // starts at 1, and the index is what reaches SelectedNumberOfSpeakersIndex.
            app.Host.OnMain(() => speakers.SelectedIndex = 2);
            Assert.Equal(2, viewModel.SelectedNumberOfSpeakersIndex);
            Assert.Equal("3", speakers.SelectedItem);
            // The binding also runs from the view model back to the view: index 5 shows item "6".
            app.Host.OnMain(() => viewModel.SelectedNumberOfSpeakersIndex = 5);
            Assert.Equal("6", speakers.SelectedItem);
            // The dropdown keeps an inner CollectionView among its logical children, and selecting
            // in it stands for a tap on a row.
            var list = app.Host.OnMain(() => ((IElementController)speakers).LogicalChildren.OfType<CollectionView>().Single());
            app.Host.OnMain(() => list.SelectedItem = "9");
            Assert.Equal(8, viewModel.SelectedNumberOfSpeakersIndex);
            // A tap on "9" sets index 8, and the inner list's own selection is reset to null once
            // the tap is handled.
            Assert.Null(list.SelectedItem);
            // Selecting by item finds its position: "20" is at index 19.
            app.Host.OnMain(() => speakers.SelectedItem = "20");
            Assert.Equal(19, speakers.SelectedIndex);
            // Replacing ItemsSource does not keep the old selection by item: "20" is at position 1
            // of the new list, yet the index becomes 0.
            app.Host.OnMain(() => speakers.ItemsSource = new[] { "5", "20" });
            Assert.Equal(0, speakers.SelectedIndex);

            // A dropdown built without items gets an Entry; completing it with "Talk" makes that
            // text the only item and selects it.
            var other = app.Host.OnMain(() => new DropdownView { Placeholder = "Other" });
            app.Host.OnMain(() =>
            {
                var entry = ((IElementController)other).LogicalChildren.OfType<Entry>().Single();
                entry.Text = "Talk";
                entry.SendCompleted();
            });
            Assert.Equal(new[] { "Talk" }, other.ItemsSource);
            Assert.Equal("Talk", other.SelectedItem);
        }

        [Fact]
        public void TheIconButtonTintsWhilePressedAndRunsItsCommandOnATap()
        {
            using var app = new TestApp().Start();
            var runs = 0;
            // IconSize 30 becomes a WidthRequest of 30, and the icon name "close" resolves to the
            // file source Icons/close.svg.
            var button = app.Host.OnMain(() => new IconButton
            {
                Icon = "close",
                IconSize = 30,
                TintColorBase = Color.Black,
                TintColorPressed = Color.Red,
                Command = new Command(() => runs++)
            });
            // The button is made of an IconView and a TouchObservableView, and the touches below
            // are driven on the latter directly.
            var icon = app.Host.OnMain(() => button.Children.OfType<IconView>().Single());
            var touch = app.Host.OnMain(() => button.Children.OfType<TouchObservableView>().Single());
            Assert.Equal(30, button.WidthRequest);
            Assert.Equal("File: Icons/close.svg", icon.Source.ToString());

            // While pressed the icon takes TintColorPressed and carries one TintTransformation
            // whose R component is 255 for red.
            app.Host.OnMain(() => touch.OnTouchBegan());
            Assert.Equal(Color.Red, icon.TintColor);
            Assert.Equal(255, ((TintTransformation)icon.Transformations.Single()).R);
            // Releasing restores the base tint with still exactly one transformation, and the
            // touch end counts as a tap that runs the command once.
            app.Host.OnMain(() => touch.OnTouchEnd());
            Assert.Equal(Color.Black, icon.TintColor);
            Assert.Single(icon.Transformations);
            Assert.Equal(1, runs);
            // Clearing Icon on the button passes null through to the IconView.
            app.Host.OnMain(() => button.Icon = null);
            Assert.Null(icon.Icon);

            // A command whose CanExecute returns false is not run on a tap, so runs stays at 1.
            app.Host.OnMain(() => button.Command = new Command(() => runs++, () => false));
            app.Host.OnMain(() => touch.OnTouchBegan());
            app.Host.OnMain(() => touch.OnTouchEnd());
            Assert.Equal(1, runs);
        }

        [Fact]
        public void TheCascadeDrawerShowsItsLevelsAndItsAnimationsComplete()
        {
            using var app = new TestApp().Start();
            // The drawer is built with 2 levels and holds one CascadeDrawerItem per level.
            var drawer = app.Host.OnMain(() => new CascadeDrawer(2));
            var content = new Label { Text = "inside" };
            app.Host.OnMain(() =>
            {
                drawer.SetTitle("Boards", 0);
                drawer.SetContent(content, 0);
                drawer.SetTitle("Groups", 1);
            });
            // The items are reversed because Children holds them with level 0 last; after Reverse,
            // items[0] is the level titled "Boards".
            var items = drawer.Children.OfType<CascadeDrawerItem>().Reverse().ToList();
            Assert.Equal(2, items.Count);
            Assert.Contains(app.Host.Elements(items[0]), x => x is Label l && l.Text == "Boards");
            Assert.Contains(app.Host.Elements(items[0]), x => x == content);
            Assert.Contains(app.Host.Elements(items[1]), x => x is Label l && l.Text == "Groups");

            // Each animation returns a task, and Wait with TestApp.Timeout returns false for one
            // that never completes, so a hung animation fails its assertion. The order runs show,
            // close and reopen level 1, hand in a result, then hide.
            Assert.True(app.Host.OnMain(() => drawer.ShowAsync()).Wait(TestApp.Timeout));
            Assert.True(app.Host.OnMain(() => items[1].CloseAsync()).Wait(TestApp.Timeout));
            Assert.True(app.Host.OnMain(() => items[1].OpenAsync()).Wait(TestApp.Timeout));
            Assert.True(app.Host.OnMain(() => drawer.HandleResultChangedAsync(new Label { Text = "result" })).Wait(TestApp.Timeout));
            Assert.True(app.Host.OnMain(() => drawer.HideAsync()).Wait(TestApp.Timeout));
            // Once hidden, the drawer's background is transparent.
            Assert.Equal(Color.Transparent, drawer.BackgroundColor);
            app.Host.OnMain(() => drawer.Dispose());
        }

        [Fact]
        public void TheTemplateSelectorAndTheEffectPropertiesDoWhatTheySay()
        {
            using var app = new TestApp().Start();
            var first = new DataTemplate(() => new Label());
            var second = new DataTemplate(() => new Button());
            // Item 0 gets the first template and every other item the second; the container
            // argument is ignored and passed as null.
            var selector = new FuncDataTemplateSelector((item, _) => (int)item == 0 ? first : second);
            Assert.Same(first, selector.SelectTemplate(0, null));
            Assert.Same(second, selector.SelectTemplate(1, null));

            var view = app.Host.OnMain(() => new WebView());
            // Setting the transparent property to true adds exactly one TransparentWebViewEffect.
            // Setting it back to false removes that effect, while the HasMixedCapsEffect added in
            // between stays.
            app.Host.OnMain(() => view.SetIsTransparentWebView(true));
            Assert.True(view.GetIsTransparentWebView());
            Assert.Single(view.Effects.OfType<TransparentWebViewEffect>());
            app.Host.OnMain(() => view.SetHasMixedCaps(true));
            Assert.True(view.GetHasMixedCaps());
            app.Host.OnMain(() => view.SetIsTransparentWebView(false));
            Assert.Empty(view.Effects.OfType<TransparentWebViewEffect>());
            Assert.Single(view.Effects.OfType<HasMixedCapsEffect>());
        }
    }
}
