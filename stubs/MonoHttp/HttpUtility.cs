// Stand-in for RestSharp.Extensions.MonoHttp.HttpUtility, which no served RestSharp version
// ships. Only the member the library calls; the work is done by the framework's System.Web.
namespace RestSharp.Extensions.MonoHttp
{
    public static class HttpUtility
    {
        public static string UrlDecode(string text)
        {
            return System.Web.HttpUtility.UrlDecode(text);
        }
    }
}
