/*
 * Response with two string lists, Added and Removed, both starting empty; they carry no key
 * attributes, so they bind by property name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseUserToRoleAssignment : ResponseBase
    {
        public ResponseUserToRoleAssignment()
        {
            Added = new List<string>();
            Removed = new List<string>();
        }

        public List<string> Added { get; set; }

        public List<string> Removed { get; set; }
    }
}
