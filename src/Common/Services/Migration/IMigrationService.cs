/*
 * Performs the app's migration handling in one asynchronous call.
 */
namespace Belnono.UI.Common.Services.Migration {
    using System.Threading.Tasks;

    public interface IMigrationService {
        Task HandleMigrationAsync();
    }
}
