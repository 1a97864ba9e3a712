/*
 * Builds the record page in code as a four-row grid: a Lottie microphone animation, a status
 * label, and a start and a stop button that share the bottom row. The label text, the buttons'
 * visibility and their commands are bound to RecordViewModel by property name. IsRecording makes
 * exactly one button visible at a time. While the page is active, each change of IsRecording
 * drives the animation on the main scheduler. The navigation bar shows a title label whose padding
 * depends on the platform.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Services.Scheduler;
using Belnono.UI.Features.Record.ViewModels;
using Belnono.UI.Resources;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Markup;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace Belnono.UI.Features.Record.Views
{
  public sealed class RecordPage : ContentPageBase<RecordViewModel>
  {
    /// <summary>
    /// The members name the grid rows in declaration order. The Row extension and Rows.Define use
    /// them in place of numeric indexes.
    /// </summary>
    enum PageRow
    {
      TopSpace,
      MicAnimation,
      Label,
      Button
    }


    public RecordPage()
    {
      Build();
    }


    private void Build()
    {
      // The view model is set up before the bindings and the activation block are created.
      InitializeViewModel();
      Shell.SetTitleView(this, CreateNavigationBarTitleView());
      Shell.SetBackgroundColor(this, ColorsDictionary.BackgroundLight);
      BackgroundColor = ColorsDictionary.BackgroundLight;
      // Declared here so that Assign(out) can capture the animation control and the WhenActivated
      // callback below can reach it.
      var animationView = default(AnimationViewPro);
      // The three star rows split the height that the Auto button row leaves. For example, 1000
      // units left gives 150 for the top space, 500 for the animation and 350 for the label.
      Content = new Grid
      {
        Padding     = 16,
        RowSpacing  = 0,
        RowDefinitions = Rows.Define(
          (PageRow.TopSpace, new GridLength(15, GridUnitType.Star)),
          (PageRow.MicAnimation, new GridLength(50, GridUnitType.Star)),
          (PageRow.Label, new GridLength(35, GridUnitType.Star)),
          (PageRow.Button, Auto)),
        Children = 
        {
          new AnimationViewPro
            {
              // AutoPlay is off, so the animation stays still until the first IsRecording change
              // starts it.
              HeightRequest = 400,
              WidthRequest = 400,
              ImageAssetsFolder = "images",
              Animation = AnimationRef.Record,
              AnimationSource = Lottie.Forms.AnimationSource.EmbeddedResource,
              RepeatMode = Lottie.Forms.RepeatMode.Reverse,
              AutoPlay = false
            }
            .Row(PageRow.MicAnimation)
            .Top()
            .Assign(out animationView), 
          new Label
            {
              Style                   = StylesDictionary.LabelTextLight,
              HorizontalTextAlignment = TextAlignment.Center
            }
            .Row(PageRow.Label)
            .Top()
            .Bind(Label.TextProperty,
                  nameof(ViewModel.IsRecording),
                  convert: (bool x) => x ? Localization.LabelRecordRunning : Localization.LabelRecordNotRunning),
          new Button
            {
              Style = StylesDictionary.ButtonPrimary,
              Text  = Localization.ButtonTextStartRecord
            }
            .Row(PageRow.Button)
            .CenterHorizontal()
            .Bottom()
            .Margins(0, 0, 0, 8)
            .Bind(IsVisibleProperty,
                  nameof(ViewModel.IsRecording),
                  convert: Negate)
            .Bind(Button.CommandProperty, nameof(ViewModel.StartRecordingCommand)),
          new Button
            {
              Style = StylesDictionary.ButtonPrimary,
              Text  = Localization.ButtonTextStopRecord
            }
            .Row(PageRow.Button)
            .CenterHorizontal()
            .Bottom()
            .Margins(0, 0, 0, 8)
            .Bind(IsVisibleProperty, nameof(ViewModel.IsRecording))
            .Bind(Button.CommandProperty, nameof(ViewModel.StopRecordingCommand))
        }
      };
      
      // The subscription lives only while the page is activated and is disposed on deactivation.
      // The animation call is marshalled to the main scheduler because it touches a UI control.
      this.WhenActivated(disposables =>
      {
        this.WhenAnyValue(x => x.ViewModel.IsRecording)
          .Skip(1) // skip false on subscription
          .ObserveOn(Schedulers.Main)
          .Subscribe(x => animationView.AnimateWithWorkaround(x))
          .DisposeWith(disposables);
      });
    }


    /// <summary>
    /// The right padding keeps the title clear of the navigation bar's items. On iOS it is (0, 8,
    /// 48, 0) and on other platforms (0, 0, 72, 0), given as left, top, right, bottom.
    /// </summary>
    private static Label CreateNavigationBarTitleView()
    {
      return new Label
      {
        Style = StylesDictionary.LabelNavigationBarTitle,
        Text  = Localization.ButtonTextRecord
      }.Paddings(0, DeviceInfo.Platform == DevicePlatform.iOS ? 8 : 0, DeviceInfo.Platform == DevicePlatform.iOS ? 48 : 72, 0);
    }
  }
}
