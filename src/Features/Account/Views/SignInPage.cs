/*
 * Builds a modal sign-in page in code with Xamarin Community Toolkit markup instead of XAML. The
 * page is a three-step carousel: enter a workspace URL, enter an email, then sign in. Swiping is
 * disabled and the carousel position is bound to the view model's CarouselPosition, so only the
 * view model moves between steps. The bottom bar shows either a progress spinner or a continue
 * arrow, depending on view model flags. The last step overlays register, password and magic-link
 * subviews, and SignInMethod decides which one is visible. The hardware back button is also passed
 * to the view model first.
 */
using System;
using System.Linq;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Controls;
using Belnono.UI.Common.Extensions;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Features.Account.ViewModels;
using Belnono.UI.Resources;
using Belnono.UI.Resources.Icons;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.Markup.LeftToRight;
using Xamarin.Forms;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;

namespace Belnono.UI.Features.Account.Views
{
  /// <summary>
  /// ViewModel comes from the generic base page, and every binding in this class resolves against
  /// it, either through the page's context or through an explicit BindingContext assignment.
  /// </summary>
  public sealed class SignInPage : ContentPageBase<SignInViewModel>
  {
    public SignInPage()
    {
      // All construction is done in Build, so the content tree exists as soon as the page is
      // created.
      Build();
    }
    
    private void Build()
    {
      // Under Shell, this makes navigating to the page present it modally rather than pushing it
      // onto the stack.
      Shell.SetPresentationMode(this, PresentationMode.Modal);
      
      // This must run before Content is built, because several children copy ViewModel into their
      // BindingContext when they are created and would capture whatever value it held at that
      // moment.
      InitializeViewModel();

      BackgroundColor = Color.White;
      
      // Three rows: an Auto row for the close button, a Star row for the carousel that takes all
      // the remaining height, and an 80-unit bottom bar. The spinner and continue button both sit
      // in row 2 and overlap, so the ShowsProgressIndicator and ShowsContinueButton flags decide
      // which one shows. The carousel's items are just the integers 0, 1 and 2, which act as step
      // keys for CreateDataTemplate.
      Content = new Grid
      {
        RowDefinitions = Rows.Define(
          Auto,
          Star,
          80
        ),

        Children =
        {
          new IconButton
            {
              // The close button has no Row call, so it stays in row 0, pinned to the top-left.
              // The path-only Bind overload binds CloseCommand to the control's default bindable
              // property, and the continue button binds ContinueCommand the same way.
              Icon = IconRef.Close,
              IconSize = 28,
              IconPadding = 16,
              TintColorBase = Color.Black,
              TintColorPressed = Color.DarkGray
            }
            .Top()
            .Left()
            .Bind(nameof(SignInViewModel.CloseCommand)),
          
          new CarouselView
            {
              ItemsSource = Enumerable.Range(0, 3),
              ItemTemplate = new FuncDataTemplateSelector(CreateDataTemplate),
              HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
              IsSwipeEnabled = false
            }
            .Row(1)
            .Bind(
              CarouselView.PositionProperty,
              nameof(SignInViewModel.CarouselPosition)
            ),

          new ActivityIndicator
            {
              IsRunning = true
            }
            .Row(2)
            .Height(40)
            .Width(40)
            .Margin(16)
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.ShowsProgressIndicator)
            ),
          
          new IconButton
            {
              BindingContext = ViewModel,
              Icon = IconRef.ArrowLongRight,
              IconSize = 28,
              IconPadding = 16,
              TintColorBase = Color.Black,
              TintColorPressed = Color.DarkGray
            }
            .Row(2)
            .Center()
            .Bind(IsVisibleProperty,
              nameof(SignInViewModel.ShowsContinueButton)
            )
            .Bind(
              nameof(SignInViewModel.ContinueCommand)
            )
        }
      };
    }

    /// <summary>
    /// Called by the carousel's template selector for each item. It maps a step index to a template
    /// whose factory builds that step's view. Any item outside 0 to 2 throws, so the ItemsSource
    /// range and these cases must stay in step: Enumerable.Range(0, 4) would fail on item 3.
    /// </summary>
    private DataTemplate CreateDataTemplate(object item, BindableObject container)
    {
      // The items arrive as boxed ints, and the constant patterns match them by value. An item of
      // another numeric type, such as a long 0, would fall through to the throwing default.
      switch (item)
      {
        // Each template wraps a factory method, so the step's view is built when the carousel uses
        // the template, not when the selector runs.
        case 0: return new DataTemplate(CreateEnterWorkspaceView);
        case 1: return new DataTemplate(CreateEnterEmailView);
        case 2: return new DataTemplate(CreateSignInView);
        default: throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Workspace step, laid out in a 3x2 grid. The title and description span both columns. The
    /// entry fills the Star column, and the fixed URL suffix sits in the Auto column,
    /// bottom-aligned with a 4-unit margin so it lines up with the entry text. End-aligning the
    /// typed text pushes the prefix against the suffix, so together they read as one address.
    /// Pressing return runs ContinueCommand, just like the arrow button.
    /// </summary>
    private View CreateEnterWorkspaceView()
    {
      return new Grid
      {
        Visual = VisualMarker.Material,
        RowDefinitions = Rows.Define(
          Auto,
          Auto,
          Auto
        ),
        ColumnDefinitions = Columns.Define(
          Star,
          Auto
        ),

        Padding = new Thickness(16),

        Children =
        {
          new Label
            {
              // The grid uses the Material visual, but the entry below opts back into the Default
              // visual with a WhiteSmoke background.
              TextColor = Color.Black,
              Text = Localization.LabelEnterWorkspaceTitle,
              FontAttributes = FontAttributes.Bold,
              FontSize = 24
            }
            .Row(0)
            .ColumnSpan(2)
            .CenterHorizontal()
            .Margins(0, 0, 0, 32),

          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelEnterWorkspaceDescription
            }
            .Row(1)
            .ColumnSpan(2)
            .Margins(0, 0, 0, 32),

          new Entry
            {
              BindingContext = ViewModel,
              Visual = VisualMarker.Default,
              TextColor = Color.Black,
              BackgroundColor = Color.WhiteSmoke,
              Placeholder = Localization.EntryPlaceholderWorkspaceUrl,
              HorizontalTextAlignment = TextAlignment.End,
              Keyboard = Keyboard.Plain
            }
            .Row(2)
            .Bind(
              Xamarin.Forms.Entry.TextProperty,
              nameof(SignInViewModel.WorkspaceUrlPrefix),
              BindingMode.TwoWay
            )
            .Bind(
              Xamarin.Forms.Entry.ReturnCommandProperty,
              nameof(SignInViewModel.ContinueCommand)
            ),

          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelEnterWorkspaceUrlSuffix,
            }
            .Row(2)
            .Column(1)
            .Bottom()
            .Margins(0, 0, 0, 4)

        }
      };
    }

    /// <summary>
    /// Email step: a title, a description and an email-keyboard entry stacked in Auto rows. A
    /// trailing Star row takes the leftover height and keeps the content at the top. Return on the
    /// entry runs ContinueCommand.
    /// </summary>
    private View CreateEnterEmailView()
    {
      return new Grid
      {
        Visual = VisualMarker.Material,
        RowDefinitions = Rows.Define(
          Auto,
          Auto,
          Auto,
          Star
        ),
        
        Padding = new Thickness(16),

        Children =
        {
          new Label
            {
              // The title binds to the nested path Workspace.Title and passes it through the
              // converter, which fills the localized title template with the workspace title. For
              // example, a title of "Design Team" produces LabelEnterEmailTitle with "Design Team"
              // inserted.
              BindingContext = ViewModel,
              TextColor = Color.Black,
              FontAttributes = FontAttributes.Bold,
              FontSize = 24
            }
            .Row(0)
            .TextCenterHorizontal()
            .Bind<Label, string, string>(
              Label.TextProperty,
              nameof(SignInViewModel.Workspace) + "." + nameof(Common.Models.Workspace.Title),
              convert: x => Localization.LabelEnterEmailTitle.WithParams(x)
            )
            .Margins(0, 0, 0, 32),
          
          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelEnterEmailDescription
            }
            .Row(1)
            .Margins(0, 0, 0, 16),

          new Entry
            {
              BindingContext = ViewModel,
              TextColor = Color.Black,
              Placeholder = Localization.EntryPlaceholderEmail,
              Keyboard = Keyboard.Email
            }
            .Row(2)
            .Bind(
              Xamarin.Forms.Entry.TextProperty,
              nameof(SignInViewModel.Email),
              BindingMode.TwoWay
            )
            .Bind(
              Xamarin.Forms.Entry.ReturnCommandProperty,
              nameof(SignInViewModel.ContinueCommand)
            )
        }
      };
    }

    /// <summary>
    /// Sign-in step: three subviews stacked in the same grid cell. Each one binds IsVisible to
    /// SignInMethod with a converter that compares against a different enum value, so at most one
    /// is visible at a time. A SignInMethod value other than these three shows none of them.
    /// </summary>
    private View CreateSignInView()
    {
      return new Grid
      {
        BindingContext = ViewModel,
        Visual = VisualMarker.Material,
        Padding = new Thickness(16),
        
        Children =
        {
          CreateRegisterView()
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.SignInMethod),
              convert: (SignInMethod x) => x == SignInMethod.Register
            ),
          
          CreatePasswordView()
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.SignInMethod),
              convert: (SignInMethod x) => x == SignInMethod.Password
            ),
          
          CreateMagicLinkView()
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.SignInMethod),
              convert: (SignInMethod x) => x == SignInMethod.MagicLink
            )
        }
      };
    }

    /// <summary>
    /// Register variant with six rows. The password entry and sign-in button come first, then a
    /// Star row that pushes the link explanation and the send-link button to the bottom, with the
    /// button in the final 40-unit row. The button, the link label and the link button are all
    /// hidden through Negate while ShowsProgressIndicator is true, so the user cannot resend while
    /// a request is in flight.
    /// </summary>
    private View CreateRegisterView()
    {
      return new Grid
      {
        BindingContext = ViewModel,
        Visual = VisualMarker.Material,
        RowDefinitions = Rows.Define(
          Auto,
          Auto,
          Auto,
          Auto,
          Star,
          40
        ),

        Children =
        {
          new Label
            {
              // The register and password variants both bind their entries TwoWay to the same
              // Password property, so text typed in one also appears in the other.
              TextColor = Color.Black,
              Text = Localization.LabelSignInTitle,
              FontAttributes = FontAttributes.Bold,
              FontSize = 24
            }
            .Row(0)
            .TextCenterHorizontal()
            .Margins(0, 0, 0, 32),
          
          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelRegisterWithPassword
            }
            .Row(1)
            .Margins(0, 0, 0, 16),
          
          new Entry
            {
              TextColor = Color.Black,
              Placeholder = Localization.EntryPlaceholderPassword,
              IsPassword = true
            }
            .Row(2)
            .Margins(0, 0, 0, 32)
            .Bind(
              Xamarin.Forms.Entry.TextProperty,
              nameof(SignInViewModel.Password),
              BindingMode.TwoWay
            )
            .Bind(
              Xamarin.Forms.Entry.ReturnCommandProperty,
              nameof(SignInViewModel.SignInCommand)
            ),
          
          new Button
            {
              Text = Localization.ButtonTextSignIn
            }
            .Row(3)
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.ShowsProgressIndicator),
              convert: Negate
            )
            .Bind(
              Xamarin.Forms.Button.CommandProperty,
              nameof(SignInViewModel.SignInCommand)
            ),
          
          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelRegisterWithLink
            }
            .Row(4)
            .Bottom()
            .Margins(0, 0, 0, 16)
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.ShowsProgressIndicator),
              convert: Negate
            ),
          
          new Button
            {
              BindingContext = ViewModel,
              Text = Localization.ButtonTextSendSignInLink
            }
            .Row(5)
            .Bottom()
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.ShowsProgressIndicator),
              convert: Negate
            )
            .Bind(
              Xamarin.Forms.Button.CommandProperty,
              nameof(SignInViewModel.SendSignInLinkCommand)
            )
        }
      };
    }

    /// <summary>
    /// Password variant: the same title and password entry as the register view, but without the
    /// link option. The sign-in button sits at the bottom of the trailing Star row and is hidden
    /// while progress is shown. Return on the entry and the button both run SignInCommand.
    /// </summary>
    private View CreatePasswordView()
    {
      return new Grid
      {
        BindingContext = ViewModel,
        Visual = VisualMarker.Material,
        RowDefinitions = Rows.Define(
          Auto,
          Auto,
          Auto,
          Star
        ),
        Children =
        {
          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelSignInTitle,
              FontAttributes = FontAttributes.Bold,
              FontSize = 24
            }
            .Row(0)
            .TextCenterHorizontal()
            .Margins(0, 0, 0, 32),
          
          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelSignInWithPassword
            }
            .Row(1)
            .Margins(0, 0, 0, 16),
          
          new Entry
            {
              TextColor = Color.Black,
              Placeholder = Localization.EntryPlaceholderPassword,
              IsPassword = true
            }
            .Row(2)
            .Bind(
              Xamarin.Forms.Entry.TextProperty,
              nameof(SignInViewModel.Password),
              BindingMode.TwoWay
            )
            .Bind(
              Xamarin.Forms.Entry.ReturnCommandProperty,
              nameof(SignInViewModel.SignInCommand)
            ),
          
          new Button
            {
              Text = Localization.ButtonTextSignIn
            }
            .Row(3)
            .Bottom()
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.ShowsProgressIndicator),
              convert: Negate
            )
            .Bind(
              Xamarin.Forms.Button.CommandProperty,
              nameof(SignInViewModel.SignInCommand)
            ),
        }
      };
    }

    /// <summary>
    /// Magic-link variant, which takes no input. It shows the title in row 0, plus a centered
    /// message spanning two rows that tells the user to use the emailed link. The message is hidden
    /// while ShowsProgressIndicator is true.
    /// </summary>
    private View CreateMagicLinkView()
    {
      return new Grid
      {
        BindingContext = ViewModel,
        Visual = VisualMarker.Material,
        
        Children =
        {
          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelSignInTitle,
              FontAttributes = FontAttributes.Bold,
              FontSize = 24
            }
            .Row(0)
            .TextCenterHorizontal(),

          new Label
            {
              TextColor = Color.Black,
              Text = Localization.LabelSignInWithLink
            }
            .RowSpan(2)
            .Center()
            .TextCenterHorizontal()
            .Bind(
              IsVisibleProperty,
              nameof(SignInViewModel.ShowsProgressIndicator),
              convert: Negate
            )
        }
      };
    }

    protected override bool OnBackButtonPressed()
    {
      // The view model decides first: returning true marks the back press as handled and stops
      // navigation. If ViewModel is null, the page falls back to the base page behavior.
      return ViewModel?.OnBackButtonPressed() ?? base.OnBackButtonPressed();
    }
  }
}
