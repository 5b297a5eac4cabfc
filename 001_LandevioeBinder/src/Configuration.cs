/*
 * Gathers the status codes as compile-time constants aliasing HttpStatusCode members, so callers
 * compare responses against one shared name per code.
 */
using System.Net;

namespace Landevio.eBinder
{
    /// <summary>
    /// HTTP status codes that the API clients branch on.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Being const, each value is compiled into calling code, so changing one needs its callers
        /// rebuilt.
        /// </summary>
        public const HttpStatusCode CODE_OK = HttpStatusCode.OK;
        public const HttpStatusCode CODE_BAD_REQUEST = HttpStatusCode.BadRequest;
        public const HttpStatusCode CODE_UNAUTHORIZED = HttpStatusCode.Unauthorized;
        public const HttpStatusCode CODE_FORBIDDEN = HttpStatusCode.Forbidden;
        public const HttpStatusCode CODE_NOT_FOUND = HttpStatusCode.NotFound;
        public const HttpStatusCode CODE_CONFLICT = HttpStatusCode.Conflict;
    }
}
