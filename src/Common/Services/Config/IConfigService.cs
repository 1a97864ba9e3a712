/*
 * Typed reads of remote config values by key, async fetch-and-activate and refresh of the remote
 * config, and the local BuildConfig.
 */
namespace Belnono.UI.Common.Services.Config {
    using System.Threading.Tasks;

    public interface IConfigService {
        bool GetRemoteBoolean(string key);
        string GetRemoteString(string key);
        long GetRemoteLong(string key);
        double GetRemoteDouble(string key);
        Task TryFetchAndActivateRemoteConfigAsync();
        Task TryRefreshRemoteConfigAsync();
        BuildConfig BuildConfig { get; }
    }
}
