using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Landevio.eBinder.Clients
{
    public partial class ApiClient
    {
        /// <summary>
        /// Server address of the eBinder API, as given by the authentication provider.
        /// </summary>
        private string BaseUrl => authenticationProvider.ServerUrl;

        private string EbinderEndpoint => authenticationProvider.ServerUrl;

        /// <summary>
        /// Request headers for one call, built by the authentication provider.
        /// </summary>
        private Dictionary<string, string> CreateHeaders(string method, string teamId = null, string contentType = null, int contentLength = 0, string clientRequestId = null)
        {
            return authenticationProvider.CreateHeaders(method, teamId, contentType, contentLength, clientRequestId);
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> when an object or array property of the payload,
        /// at any depth, is empty.
        /// </summary>
        private static void CheckJsonObectAndArrayProperties(JObject jsonObject)
        {
            foreach (var property in jsonObject.Properties())
            {
                CheckJsonToken(property.Value, property.Path);
            }
        }

        private static void CheckJsonToken(JToken token, string path)
        {
            if (token is JObject jObject)
            {
                if (!jObject.HasValues)
                {
                    throw new ArgumentException($"The object property `{path}` is empty.");
                }
                CheckJsonObectAndArrayProperties(jObject);
            }
            else if (token is JArray jArray)
            {
                if (!jArray.HasValues)
                {
                    throw new ArgumentException($"The array property `{path}` is empty.");
                }
                foreach (var item in jArray.Where(x => x is JContainer))
                {
                    CheckJsonToken(item, item.Path);
                }
            }
        }
    }
}
