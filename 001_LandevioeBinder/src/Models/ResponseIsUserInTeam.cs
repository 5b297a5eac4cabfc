/*
 * Exists is true only when User is set; Team is marked obsolete and is not populated for this
 * request.
 */
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseIsUserInTeam : ResponseBase
    {
        public bool Exists =>  User != null;

        public UserModel User { get; set; }

        [System.ObsoleteAttribute("Attribute no longer populated on the request for IsUserInTeam")]
        public TeamModel Team { get; set; }
    }
}
