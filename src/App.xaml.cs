/*
 * Application entry point that loads the XAML resources and then sets the shell as the root page;
 * the lifecycle hooks are empty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belnono.UI;
using Belnono.UI.Resources;

namespace Belnono.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // The shell is created after InitializeComponent, so app-level resources already exist
            // when it is built.
            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
