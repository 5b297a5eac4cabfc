// Stand-in for the binder web service (the REST API that every ApiClient call of the library goes
// to), which cannot be had here. Written from the library's calls and Response models only.
// An HttpListener on 127.0.0.1 (port from the command line: `mono BinderService.exe 5080`), data
// kept in memory and seeded from seed.json beside the program.
//
// Token form (shared with the printer's sign-in stand-in): an access token is
//   at.<base64url(email)>.<expiryUnixSeconds>.<random>
// It is accepted when the email is a known user and the expiry lies in the future. POST
// api/sessions issues such tokens (response header x_access_token). A token is read from the
// `x_access_token` header or from `Authorization: Bearer <token>`; a request may instead be signed
// with `authorization: Signature keyId=...,algorithm="hmac-sha512",headers="...",signature="..."`
// over the listed headers with the user's HMAC key. Missing, unknown or mismatched: 401.
//
// Routes live in partial-class files (Routes.*.cs) as methods marked [Route("GET", "api/...")].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace BinderService
{
    /// <summary>Marks a route method: <c>Reply Name(Request req)</c>. Path segments in braces are captured.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string method, string path) { Method = method; Path = path; }
        public string Method { get; }
        public string Path { get; }
        /// <summary>True for routes that need no signed-in user (the sign-in itself).</summary>
        public bool Anonymous { get; set; }
    }

    public partial class BinderServer
    {
        private class RouteEntry
        {
            public string Method;
            public string[] Segments;
            public bool Anonymous;
            public MethodInfo Handler;
        }

        private readonly List<RouteEntry> routes = new List<RouteEntry>();
        private HttpListener listener;
        private Thread thread;

        /// <summary>The in-memory data, seeded from seed.json.</summary>
        public Store Data { get; }

        public int Port { get; private set; }

        /// <summary>For example http://127.0.0.1:5080/</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        /// <param name="seedPath">the seed file; by default seed.json beside the program</param>
        public BinderServer(string seedPath = null)
        {
            // The program's folder, not Assembly.Location, which a test runner may point at a shadow copy.
            var codeBase = new Uri(typeof(BinderServer).Assembly.CodeBase).LocalPath;
            Data = new Store(seedPath ?? Path.Combine(Path.GetDirectoryName(codeBase), "seed.json"));
            foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (RouteAttribute r in m.GetCustomAttributes(typeof(RouteAttribute), true))
                {
                    routes.Add(new RouteEntry
                    {
                        Method = r.Method.ToUpperInvariant(),
                        Segments = r.Path.Trim('/').Split('/'),
                        Anonymous = r.Anonymous,
                        Handler = m
                    });
                }
            }
        }

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono BinderService.exe <port> [seed.json]");
                return 2;
            }
            var server = new BinderServer(args.Length > 1 ? args[1] : null);
            server.Start(port);
            Console.WriteLine("Binder service stand-in listening on " + server.BaseUrl + " (Ctrl+C stops)");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }

        /// <summary>Starts listening; port 0 picks a free port (see <see cref="Port"/>).</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "BinderServer" };
            thread.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); listener?.Close(); } catch (ObjectDisposedException) { }
            listener = null;
        }

        private void Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                var req = new Request(ctx.Request);
                reply = Dispatch(req);
            }
            catch (HttpError e)
            {
                reply = Reply.Error(e.Status, e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                reply = Reply.Error(500, e.Message);
            }
            try
            {
                reply.WriteTo(ctx.Response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        private Reply Dispatch(Request req)
        {
            var segments = req.Path.Trim('/').Split('/');
            bool pathKnown = false;
            foreach (var route in routes)
            {
                var values = Match(route.Segments, segments);
                if (values == null) continue;
                pathKnown = true;
                if (route.Method != req.Method) continue;
                req.Params = values;
                lock (Data)
                {
                    if (!route.Anonymous)
                    {
                        req.User = Authenticate(req);
                    }
                    try
                    {
                        return (Reply)route.Handler.Invoke(this, new object[] { req });
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                }
            }
            throw new HttpError(pathKnown ? 405 : 404, "No route for " + req.Method + " /" + req.Path);
        }

        private static Dictionary<string, string> Match(string[] pattern, string[] path)
        {
            if (pattern.Length != path.Length) return null;
            var values = new Dictionary<string, string>();
            for (int i = 0; i < pattern.Length; i++)
            {
                var p = pattern[i];
                if (p.StartsWith("{") && p.EndsWith("}"))
                {
                    values[p.Substring(1, p.Length - 2)] = Uri.UnescapeDataString(path[i]);
                }
                else if (!string.Equals(p, path[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            return values;
        }
    }
}
