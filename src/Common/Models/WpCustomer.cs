/*
 * Customer record from an external JSON API, mapped by Json.NET: the id and avatar url come from
 * responses, and the names and email can also be set in code. ToQueryDict turns the
 * caller-settable fields into query parameters, and User.Update.WpCustomer copies the id, names
 * and photo onto a user document.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belnono.UI.Common.Models
{
    public sealed class WpCustomer
    {
        /// <summary>
        /// Only the email and names can be supplied here. Id stays 0 and PhotoUrl stays null unless
        /// Json.NET fills them from id and avatar_url.
        /// </summary>
        public WpCustomer(
            string email,
            string firstName,
            string lastName)
        {
            Email = email;
            FirstName = firstName;
            LastName = lastName;
        }

        [JsonProperty("id")] public long Id { get; private set; }
        
        [JsonProperty("first_name")] public string FirstName { get; private set; }
        
        [JsonProperty("last_name")] public string LastName { get; private set; }
        
        [JsonProperty("email")] public string Email { get; private set; }

        /// <summary>
        /// The JSON key is avatar_url while the property is PhotoUrl; User stores this value under
        /// photo_url.
        /// </summary>
        [JsonProperty("avatar_url")] public string PhotoUrl { get; private set; }
        
        public override int GetHashCode() => (Id, FirstName, LastName, Email, PhotoUrl).GetHashCode();

        public override bool Equals(object obj) =>
            obj is WpCustomer other &&
            (Id, FirstName, LastName, Email, PhotoUrl)
            .Equals((other.Id, other.FirstName, other.LastName, other.Email, other.PhotoUrl));

        public override string ToString() =>
            $"[{nameof(WpCustomer)}: {nameof(Id)}={Id}, {nameof(Email)}={Email}]";

        /// <summary>
        /// Sends only the email and names as query parameters; Id and PhotoUrl are never included.
        /// </summary>
        public IDictionary<string, string> ToQueryDict() =>
            new Dictionary<string, string>
            {
                ["email"] = Email,
                ["first_name"] = FirstName,
                ["last_name"] = LastName
            };
    }
}
