/*
 * Tests for printer-side rules. They cover credentials kept in CustomSettings and read back under
 * another culture, sign-in that fails for an unknown user, spooled job file names split into job
 * attributes, job names numbered against files already in a folder, and teams listed in natural
 * order. The "printer" collection gives every test one shared PrinterFixture and runs them one at
 * a time. Each test that changes process-wide state (thread culture, an environment variable, the
 * fixture server's teams) restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using eBinderPrinterV3.Controllers;
using eBinderPrinterV3.Models;
using eBinderPrinterV3.Utilities;
using Newtonsoft.Json.Linq;
using Ninject;
using Xunit;
using static PrinterTests.PrinterFixture;

namespace PrinterTests
{
    /// <summary>The rules the jobs rest on.</summary>
    [Collection("printer")]
    public class PrinterRulesTests
    {
        private readonly PrinterFixture fixture;

        public PrinterRulesTests(PrinterFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Credentials_RoundTripEncryptedThroughSettings()
        {
            var expiry = new DateTime(2030, 5, 6, 7, 8, 9);
            // Day 6 and month 5 differ, so if the expiry were written month-first and read
            // day-first it would come back as a different date and the assertion below would fail.
            CustomSettings.SetCredentials("ann@example.com", "at.token", "rt.token", expiry);
            CustomSettings.DefaultRegion = "Local";

            // Read back on a machine whose culture puts the day first.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            try
            {
                Assert.Equal(("ann@example.com", "at.token", "rt.token", expiry, "Local"),
                    (CustomSettings.Username, CustomSettings.AccessToken, CustomSettings.RefreshToken, CustomSettings.AccessTokenExpiration, CustomSettings.DefaultRegion));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            // The stored setting must not hold the plain address, so the username is kept only in
            // transformed form.
            Assert.DoesNotContain("ann", eBinderPrinterV3.Properties.Settings.Default.username);

            CustomSettings.ClearCredentials();
            // AccessToken is not checked here; the other values fall back to empty,
            // DateTime.MinValue and not authenticated.
            Assert.Equal(("", "", DateTime.MinValue, false), (CustomSettings.Username, CustomSettings.RefreshToken, CustomSettings.AccessTokenExpiration, CustomSettings.IsAuthenticated));
        }

        [Fact]
        public void SignIn_UnknownUserFailsWithAReasonAndStoresNothing()
        {
            // Clearing first stops a sign-in stored by an earlier test from making the assertions
            // below pass.
            CustomSettings.ClearCredentials();
            // Sign-in takes the user from this variable, as the error text checked below shows. It
            // is reset in finally because the process environment is shared by all tests.
            Environment.SetEnvironmentVariable("EBINDER_SIGNIN_USER", "eve@example.com");
            try
            {
                var adapter = new Auth0Adapter(new ApiClientAdapter());
                Assert.False(adapter.Login().Result);
                Assert.Contains("eve@example.com", adapter.GetLoginResult().Result.ErrorDescription);
                Assert.Equal(("", false), (CustomSettings.Username, CustomSettings.IsAuthenticated));
                // Nothing was stored, so there is no token to count as valid.
                Assert.False(adapter.IsAccessTokenValid().Result);
            }
            finally { Environment.SetEnvironmentVariable("EBINDER_SIGNIN_USER", null); }
        }

        /// <summary>
        /// Fields are split on "$$": field 0 is the printer, field 2 the user, field 5 the job id
        /// and field 6 the title, with ".eBinder" dropped. In the second case, an extra "$$" cuts
        /// the title to "Report". A name with no separators sets only the title. FilePath always
        /// keeps the whole path.
        /// </summary>
        [Theory]
        [InlineData(@"/q/PDF$$SRV$$ann$$2024-01-02$$10-00$$7$$Report.pdf.eBinder", "PDF", "ann", "7", "Report.pdf")]
        [InlineData(@"/q/PDF$$SRV$$ann$$2024-01-02$$10-00$$7$$Report$$x.pdf.eBinder", "PDF", "ann", "7", "Report")]
        [InlineData(@"/q/Loose name.pdf.eBinder", null, null, null, "Loose name.pdf")]
        public void JobFileNames_AreReadIntoAttributes(string path, string printer, string user, string jobId, string title)
        {
            var job = new PrintJobAttributes(path);
            Assert.Equal((printer, user, jobId, title, path), (job.PrinterName, job.JobUsername, job.JobId, job.JobTitle, job.FilePath));
        }

        [Fact]
        public void GeneratePrintJobName_NumbersTakenTitles()
        {
            // A new folder per run keeps leftover files from affecting the numbering; it is
            // deleted with its contents afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "printer-names-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var monitor = new PrintJobMonitor(folder, new IOHelper());
                Assert.Equal("Report.pdf", monitor.GeneratePrintJobName("Report.pdf"));
                File.WriteAllText(Path.Combine(folder, "P$$S$$u$$d$$t$$1$$Report.pdf.eBinder"), "");
                File.WriteAllText(Path.Combine(folder, "P$$S$$u$$d$$t$$2$$Report(1).pdf.eBinder"), "");
                File.WriteAllText(Path.Combine(folder, "P$$S$$u$$d$$t$$3$$Notes.eBinder"), "");
                // "Report.pdf" and "Report(1).pdf" are both taken, so the next free number, 2,
                // goes before the extension.
                Assert.Equal("Report(2).pdf", monitor.GeneratePrintJobName("Report.pdf"));
                // A title without an extension gets its number at the end.
                Assert.Equal("Notes(1)", monitor.GeneratePrintJobName("Notes"));
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void Teams_ComeInNaturalOrder()
        {
            var ann = fixture.Server.Data.UserByEmail("ann@example.com");
            // Ordinal sorting would put "Team 10" before "Team 2" and treat "team 1" by case; the
            // expected list below wants numbers compared by value and case ignored.
            foreach (var name in new[] { "Team 10", "Team 2", "team 1" })
                fixture.Server.Data.Add("teams", new JObject { ["name"] = name, ["userIds"] = new JArray((string)ann["id"]), ["settings"] = new JObject() });
            // The sign-in is stored before Start so the started app finds a signed-in user.
            PrinterJobTests.StoreSignIn();
            var (kernel, context) = Start();
            try
            {
                var names = kernel.Get<AppManager>().GetAvailableTeams().Result.Select(t => t.Name).ToList();
                // "Site A" already belongs to this user in the server data and sorts before the
                // "team" names.
                Assert.Equal(new[] { "Site A", "team 1", "Team 2", "Team 10" }, names);
            }
            finally
            {
                Stop(kernel, context);
                // The case-insensitive prefix removes all three added teams and leaves "Site A"
                // for other tests.
                fixture.Server.Data["teams"].RemoveAll(t => ((string)t["name"]).StartsWith("Team", StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
