/*
 * Shows a feedback web page once, after the app has been in use longer than a remotely configured
 * number of days. The first call only records the first-open time in preferences. Later calls
 * compare the days since then with the remote threshold and, if it is exceeded and the page was
 * not yet shown, navigate to a remotely configured URL and store a flag so it is not shown again.
 */
using System;
using System.Data.Common;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Belnono.UI.Common.Services.Config;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.Preferences;
using Genesis.Logging;
using static System.DateTimeOffset;
using static System.Convert;
using static Belnono.UI.Common.Services.Navigation.NavigationPaths;

namespace Belnono.UI.Common.Services.Feedback
{
    public sealed class FeedbackService : IFeedbackService
    {
        private readonly IConfigService _configService;
        private readonly INavigationService _navigationService;
        private readonly IPreferencesService _preferencesService;
        private readonly ILogger _logger;

        public FeedbackService(IConfigService configService, 
                               INavigationService navigationService, 
                               IPreferencesService preferencesService,
                               ILogger logger)
        {
            _configService = configService;
            _navigationService = navigationService;
            _preferencesService = preferencesService;
            _logger = logger;
        }

        /// <summary>
        /// Any failure is logged as a warning and swallowed, so callers never see an exception from
        /// this method.
        /// </summary>
        public async Task TryShowFeedbackViaTriggerIfNeededAsync()
        {
            try
            {
                await ShowFeedbackViaTriggerIfNeededAsync();
            }
            catch(Exception e)
            {
                _logger.Warn(e, "Showing feedback via trigger failed: ");
            }
        }

        private async Task ShowFeedbackViaTriggerIfNeededAsync()
        {
            if(!_preferencesService.ContainsKey(PreferenceKeys.FirstOpenTime))
            {
                _preferencesService.Set(PreferenceKeys.FirstOpenTime, Now.ToUnixTimeMilliseconds());
            }
            else if(ShouldShowFeedbackViaTrigger())
            {
                await ShowFeedbackViaTrigger();
            }
        }

        private bool ShouldShowFeedbackViaTrigger()
        {
            var firstOpenTime = _preferencesService.GetLong(PreferenceKeys.FirstOpenTime, 0);
            var threshold = _configService.GetRemoteDouble(RemoteConfigKeys.FeedbackTriggerThreshold);
            return
                !_preferencesService.GetBool(PreferenceKeys.DidShowFeedbackViaTrigger, false) &&
                firstOpenTime.DaysUntilNow() > threshold;
        }

        private async Task ShowFeedbackViaTrigger()
        {
            var url = _configService.GetRemoteString(RemoteConfigKeys.UrlWebViewFeedbackViaTrigger);
            await _navigationService.GoToAsync(ToWebPage(url));
            // The flag is written only after navigation completes, so if GoToAsync throws, a later
            // call tries again.
            _preferencesService.Set(PreferenceKeys.DidShowFeedbackViaTrigger, true);
        }
    }
}
