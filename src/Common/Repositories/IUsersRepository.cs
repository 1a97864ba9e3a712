/*
 * Reads a user by id and updates that user from a key-value dictionary of data.
 */
namespace Belnono.UI.Common.Repositories {
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using Belnono.UI.Common.Models;

    public interface IUsersRepository {
        IObservable<User> GetUser(string id);
        IObservable<Unit> UpdateUser(string id, Dictionary<object, object> data);
    }
}
