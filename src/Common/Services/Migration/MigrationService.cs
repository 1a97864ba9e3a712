/*
 * Runs one-time data migrations tracked by a version number stored in preferences, where a missing
 * value counts as 0. The only step, from version 0, waits for the user to be signed in, then asks
 * the boards repository whether a default board exists. If it does not, a cloud function is called
 * that copies sessions onto it; the version is then set to 1.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Common.Services.Helper;
using Belnono.UI.Common.Services.Preferences;
using Plugin.Firebase.Functions;
using Unit = System.Reactive.Unit;

namespace Belnono.UI.Common.Services.Migration
{
    public sealed class MigrationService : IMigrationService
    {
        private readonly IFirebaseFunctions _firebaseFunctions;
        private readonly IAuthService _authService;
        private readonly IPreferencesService _preferencesService;
        private readonly IBoardsRepository _boardsRepository;

        public MigrationService(IFirebaseFunctions firebaseFunctions, 
                                IAuthService authService, 
                                IPreferencesService preferencesService, 
                                IBoardsRepository boardsRepository)
        {
            _firebaseFunctions = firebaseFunctions;
            _authService = authService;
            _preferencesService = preferencesService;
            _boardsRepository = boardsRepository;
        }

        public async Task HandleMigrationAsync()
        {
            var migrationVersion = _preferencesService.GetLong(PreferenceKeys.MigrationVersion, 0);
            if(migrationVersion < 1)
            {
                // Awaiting the observable does not complete until a signed-in tick arrives; if the
                // step fails, the version stays 0 and the next call runs it again.
                await MigrateFromVersion0();
            }
        }

        private IObservable<Unit> MigrateFromVersion0() =>
            _authService.IsSignedInTicks
                        .WhereIsTrue()
                        .FirstAsync()
                        .SelectMany(_ => _boardsRepository.DoesDefaultBoardExist())
                        .SelectMany(x => x ? Observables.Unit : CopySessionsToDefaultBoard())
                        .Do(_ => SetMigrationVersion(1));

        private IObservable<Unit> CopySessionsToDefaultBoard() =>
            Observable.FromAsync(_ => _firebaseFunctions.GetHttpsCallable(FirebaseFunctionNames.CopySessionsToDefaultBoard).CallAsync())
                      .Retry(3);

        private void SetMigrationVersion(long version) => _preferencesService.Set(PreferenceKeys.MigrationVersion, version);
    }
}
