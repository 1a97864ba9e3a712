/*
 * Builds the app shell and registers navigation routes for pages that are not part of the shell's
 * own layout. The constructor first registers IconButton's Command as a default bindable property,
 * so C# markup Bind calls that name no property target Command. It does this before the XAML
 * loads. If that registration throws, the error is logged as a warning and startup continues.
 * Routes are registered after InitializeComponent.
 */
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Features.Account.Views;
using Belnono.UI.Features.Dashboard.Views;
using Belnono.UI.Features.Record.Views;
using Belnono.UI.Features.Sessions.Views;
using Belnono.UI.Features.Settings.Views;
using Belnono.UI.Features.Web.Views;
using Genesis.Logging;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Belnono.UI.Common.Controls.IconButton;

namespace Belnono.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell
    {
        private static readonly ILogger Log = LoggerService.GetLogger(nameof(AppShell));
        
        public AppShell()
        {
            TryRegisterDefaultBindableProperties();
            InitializeComponent();
            RegisterRoutes();
        }

        private static void TryRegisterDefaultBindableProperties()
        {
            try
            {
                RegisterDefaultBindableProperties();
            }
            catch (System.Exception e)
            {
                // The exception is swallowed after logging, so a failed registration never blocks
                // building the shell.
                Log.Warn(e, $"{nameof(RegisterDefaultBindableProperties)}() failed: ");
            }
        }
        
        private static void RegisterDefaultBindableProperties()
        {
            DefaultBindableProperties.Register(CommandProperty);
        }

        /// <summary>
        /// Each route name comes from NavigationPaths, and Shell navigation to that name creates a
        /// new instance of the mapped page type.
        /// </summary>
        private static void RegisterRoutes()
        {
            Routing.RegisterRoute(NavigationPaths.PageRecord, typeof(RecordPage));
            Routing.RegisterRoute(NavigationPaths.PageSignIn, typeof(SignInPage));
            Routing.RegisterRoute(NavigationPaths.PageSimpleSignIn, typeof(SimpleSignInPage));
            Routing.RegisterRoute(NavigationPaths.PageSessionDetail, typeof(SessionDetailPage));
            Routing.RegisterRoute(NavigationPaths.PageCreateSession, typeof(CreateSessionPage));
            Routing.RegisterRoute(NavigationPaths.PageWeb, typeof(WebPage));
            Routing.RegisterRoute(NavigationPaths.PageRemoteHtml, typeof(RemoteHtmlPage));
        }
    }
}
