using System;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Model for a user profile on eBinder
    /// </summary>
    public class ProfileModel
    {
        /// <summary>
        /// Users first name
        /// </summary>
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        /// <summary>
        /// Users last name
        /// </summary>
        [JsonProperty("lastName")]
        public string LastName { get; set; }
    }


    /// <summary>
    /// Information about the user
    /// </summary>
    public class UserModel
    {

        /// <summary>
        /// Unique id of the user.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Non-nullable, so a missing "updatedAt" leaves DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Null when the reply has no password reset for the user.
        /// </summary>
        [JsonProperty("lastPasswordReset")]
        public DateTime? LastPasswordReset { get; set; }

        /// <summary>
        /// Number of failed sign-in attempts reported by the service.
        /// </summary>
        [JsonProperty("accessFailedCount")]
        public int AccessFailedCount { get; set; }

        /// <summary>
        /// Non-nullable, so a missing "createdAt" leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Email address of the user.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Full display name as sent by the service.
        /// </summary>
        [JsonProperty("fullName")]
        public string FullName { get; set; }

        /// <summary>
        /// Name of the user as sent by the service.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Whether the user account is confirmed.
        /// </summary>
        [JsonProperty("isConfirmed")]
        public bool IsConfirmed { get; set; }

        /// <summary>
        /// Null when the reply has no sign-in time for the user.
        /// </summary>
        [JsonProperty("lastAuthenticated")]
        public DateTime? LastAuthenticated { get; set; }

        /// <summary>
        /// Null when the reply gives no lockout end.
        /// </summary>
        [JsonProperty("lockoutEndDateUtc")]
        public DateTime? LockoutEndDateUtc { get; set; }

        /// <summary>
        /// First and last name details of the user, when sent.
        /// </summary>
        [JsonProperty("profile")]
        public ProfileModel Profile { get; set; }
    }

    /// <summary>
    /// User Entity Model
    /// </summary>
    public class UserEntity
    {
        /// <summary>
        /// user Model
        /// </summary>
        [JsonProperty("user")]
        public UserModelSimple User { get; set; }

        
    }

    /// <summary>
    /// Minimal user information; Name has a private setter, so it is set only from JSON.
    /// </summary>
    public class UserModelSimple
    {
        /// <summary>
        /// Gets a value for the users id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets a value for the users email
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        
        /// <summary>
        /// Gets a value for the users name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; private set; }
    }
}
