// The library's example: signs in with e-mail and password, creates a binder and a folder,
// uploads a file into the folder, browses the binder and downloads the file again.
// Usage: mono LibraryExample.exe <service url> [email] [password]
using System;
using System.Linq;
using System.Text;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Clients;

namespace LibraryExample
{
    public static class Program
    {
        /// <summary>
        /// Returns 0 when the downloaded bytes equal the uploaded ones and 1 when they differ.
        /// </summary>
        public static int Main(string[] args)
        {
            // Arguments not given fall back to these defaults, so a single argument signs in with
            // the default account.
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            var email = args.Length > 1 ? args[1] : "ann@example.com";
            var password = args.Length > 2 ? args[2] : "ann-password";

            // The client signs in through this provider with the e-mail and password.
            var client = new ApiClient(new JWTAuthenticationProvider(url, email, password));
            Console.WriteLine($"Signed in: {client.IsAuthenticated} as {client.UserFirstName} {client.UserLastName}");

            // First throws InvalidOperationException if the account has no teams.
            var team = client.GetTeams().Teams.First();
            Console.WriteLine($"Team: {team}");

            // The time suffix keeps binder names distinct between runs.
            var binder = client.CreateBinder(team.Id, "Example binder " + DateTime.Now.ToString("yyyyMMdd-HHmmss")).Binder;
            Console.WriteLine($"Created binder: {binder.Name} ({binder.Id})");
            var folder = client.CreateFolder(team.Id, binder.Id, null, "Correspondence").Folder;
            Console.WriteLine($"Created folder: {folder.Path} ({folder.Id})");

            var bytes = Encoding.UTF8.GetBytes("Minutes of the start-up meeting.\n");
            // The returned document supplies the id and version used for the download below.
            var document = client.UploadDocument(team.Id, binder.Id, folder.Id, null, "minutes.txt", "minutes", bytes).Document;
            Console.WriteLine($"Uploaded: {document.RawFilename} version {document.Version}, {document.File.Size} bytes ({document.Id})");

            var root = client.BrowseBinder(team.Id, binder.Id).Root;
            Console.WriteLine($"Browse {root.Path}:");
            // Each top-level item is browsed again with documents included, so the uploaded file
            // is listed under its folder.
            foreach (var item in root.Items)
            {
                Console.WriteLine($"  {item.Type} {item.Name}");
                foreach (var inner in client.BrowseFolder(team.Id, item.Id, includeDocs: true).Root.Items)
                {
                    Console.WriteLine($"    {inner.Type} {inner.Name} ({inner.RawFilename})");
                }
            }

            // Asks for the exact version the upload reported.
            var download = client.DownloadDocument(team.Id, binder.Id, document.Id, document.Version);
            Console.WriteLine($"Downloaded: {download.FileName}, {download.Buffer.Length} bytes, same bytes: {download.Buffer.SequenceEqual(bytes)}");
            Console.WriteLine("Content: " + Encoding.UTF8.GetString(download.Buffer).TrimEnd());
            // The exit code repeats the byte comparison printed above.
            return download.Buffer.SequenceEqual(bytes) ? 0 : 1;
        }
    }
}
