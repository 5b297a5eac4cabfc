/*
 * Exists is true exactly when a User was set on the response.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseIsUserInRole : ResponseBase
    {
        public bool Exists => User != null;

        public UserModel User { get; set; }
    }
}
