using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using eBinderPrinterV3.Controllers;
using eBinderPrinterV3.Interfaces;
using eBinderPrinterV3.Models;
using eBinderPrinterV3.Utilities;
using eBinderPrinterV3.Views;
using MutexManager;
using Newtonsoft.Json.Linq;
using Ninject;
using Xunit;
using static PrinterTests.PrinterFixture;

namespace PrinterTests
{
    /// <summary>One test per job of the tray program (P1, P2, P3, P8, P9), through the kernel built from ApplicationModule.</summary>
    [Collection("printer")]
    public class PrinterJobTests
    {
        private readonly PrinterFixture fixture;

        public PrinterJobTests(PrinterFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>Leaves a stored sign-in behind, as a signed-in program leaves it when it ends.</summary>
        internal static void StoreSignIn()
        {
            // Signing in stores the credentials; clearing only the in-memory user leaves them for
            // the next Start to renew.
            Assert.True(new Auth0Adapter(new ApiClientAdapter()).Login().Result);
            CustomSettings.CurrentLoggedInUser = null;
        }

        [Fact]
        public void P1_Start_SignedOutShowsLogin_StoredSignInIsRenewed_SecondCopyQuits()
        {
            // With no stored credentials, start-up must show the login window.
            CustomSettings.ClearCredentials();
            var (kernel, context) = Start();
            try
            {
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is frmLogin && f.Visible);
                Assert.False(CustomSettings.IsAuthenticated);
            }
            finally { Stop(kernel, context); }

            // Second start from a stored sign-in, expected to come up signed in with the console
            // shown.
            StoreSignIn();
            (kernel, context) = Start();
            try
            {
                Assert.True(CustomSettings.IsAuthenticated);
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is frmMain && f.Visible);
            }
            finally { Stop(kernel, context); }

            // The first claim succeeds and a second while it is held fails; Stop in finally
            // releases it for later runs.
            Assert.True(SingleInstance.Start());
            try { Assert.False(SingleInstance.Start()); }
            finally { SingleInstance.Stop(); }
        }

        [Fact]
        public void P2_SignInFromLoginWindow_ThenLogOutFromTray()
        {
            CustomSettings.ClearCredentials();
            var (kernel, context) = Start();
            try
            {
                var login = Application.OpenForms.OfType<frmLogin>().Single();
                ((Button)login.Controls.Find("btnSignIn", true).Single()).PerformClick();
                // The sign-in finishes on the message loop, so pump until the user is signed in
                // and the login window is disposed.
                Assert.True(PumpUntil(() => CustomSettings.IsAuthenticated && login.IsDisposed));

                Assert.Equal("ann@example.com", CustomSettings.Username);
                Assert.StartsWith("at.", CustomSettings.AccessToken);
                // The saved setting must not hold the token as it is kept in memory.
                Assert.NotEqual(CustomSettings.AccessToken, eBinderPrinterV3.Properties.Settings.Default.accessToken);
                Assert.False(kernel.Get<IApiClientAdapter>().GetCurrentUser().HasError);
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is frmMain && f.Visible);

                // The notify icon is private, so it is read through reflection.
                var menu = Field<NotifyIcon>(kernel.Get<MenuManager>(), "notifyIcon").ContextMenuStrip;
                // Rebuilds the menu for the signed-in state before its item is clicked.
                kernel.Get<MenuManager>().RefreshMenu();
                menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Log &Out").PerformClick();

                Assert.False(CustomSettings.IsAuthenticated);
                Assert.Equal("", CustomSettings.AccessToken);
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is frmLogin && f.Visible);
            }
            finally { Stop(kernel, context); }
        }

        [Fact]
        public void P3_PrintedFileIsEncryptedQueuedAndAnnounced()
        {
            StoreSignIn();
            string name = "PDF$$SRV$$ann$$2024-01-02$$10-00$$7$$Report.pdf";
            // A file left in the folder before start-up, which start-up is expected to encrypt.
            File.WriteAllText(Path.Combine(JobsPath, "PDF$$SRV$$ann$$2024-01-02$$09-00$$6$$Left.pdf"), "left over");

            var (kernel, context) = Start();
            try
            {
                Assert.True(File.Exists(Path.Combine(JobsPath, "PDF$$SRV$$ann$$2024-01-02$$09-00$$6$$Left.pdf.eBinder")));
                AppManager.StateChangedEventArgs printed = null;
                var queue = new System.Collections.Generic.List<PrintJobAttributes>();
                // Subscribed before the file is written, so the DocumentPrinted event cannot be
                // missed; the queue is copied while the event is handled.
                kernel.Get<AppManager>().StateChanged += (s, e) => { if (e.ChangeType == AppManager.ChangeTypeEnum.DocumentPrinted) { printed = e; queue.AddRange(e.PendingQueue); } };

                File.WriteAllText(Path.Combine(JobsPath, name), "printed bytes");
                // The folder watcher reports through the message loop, hence the pumping.
                Assert.True(PumpUntil(() => printed != null));

                string encrypted = Path.Combine(JobsPath, name + ".eBinder");
                Assert.Equal(encrypted, printed.QueuedFilename);
                Assert.False(File.Exists(Path.Combine(JobsPath, name)));
                Assert.NotEqual("printed bytes", File.ReadAllText(encrypted));
                Assert.Equal("A new document is available: Report.pdf.", printed.Message);
                // The title and job id are read from the last two "$$" fields of the file name.
                Assert.Contains(queue, j => j.JobTitle == "Report.pdf" && j.JobId == "7");
            }
            finally { Stop(kernel, context); }
        }

        [Fact]
        public void P8_TrayMenuFollowsSignInState()
        {
            CustomSettings.ClearCredentials();
            var (kernel, context) = Start();
            try
            {
                var menuManager = kernel.Get<MenuManager>();
                var icon = Field<NotifyIcon>(menuManager, "notifyIcon");
                Assert.Equal("Landevio eBinder Printer status", icon.Text);
                menuManager.RefreshMenu();
                // A separator has no text, so it shows as "" here.
                Assert.Equal(new[] { "&Sign In", "", "&Exit" }, icon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text ?? ""));

                icon.ContextMenuStrip.Items[0].PerformClick();
                Assert.Single(Application.OpenForms.OfType<frmLogin>());

                // Signs in outside the login window, then rebuilds the menu for the new state.
                Assert.True(new Auth0Adapter(kernel.Get<IApiClientAdapter>()).Login().Result);
                menuManager.RefreshMenu();
                Assert.Equal(new[] { "Show &Console", "Log &Out", "", "&Exit" }, icon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text ?? ""));
                icon.ContextMenuStrip.Items[0].PerformClick();
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is frmMain && f.Visible);
            }
            finally { Stop(kernel, context); }
        }

        [Fact]
        public void P9_ExpiredTokenIsRenewedBeforeAServiceCall()
        {
            StoreSignIn();
            var (kernel, context) = Start();
            try
            {
                string user = CustomSettings.Username, refresh = CustomSettings.RefreshToken;
                string expired = string.Format("at.{0}.{1}.x", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(user)).TrimEnd('='), DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds());
                // Stores the token with an expiration a minute gone, keeping the real refresh
                // token for renewal.
                CustomSettings.SetCredentials(user, expired, refresh, DateTime.Now.AddMinutes(-1));
                var api = kernel.Get<IApiClientAdapter>();
                api.Instantiate(api.GetAccessTokenAuthenticationProvider("http://127.0.0.1:5290/", user, expired));
                // Used directly, the expired token is refused.
                Assert.True(api.GetTeams().HasError);

                // Through AppManager the call renews the token first, so teams come back and the
                // stored token and expiration are replaced.
                var teams = kernel.Get<AppManager>().GetAvailableTeams().Result;

                Assert.NotNull(teams);
                Assert.Contains(teams, t => t.Name == "Site A");
                Assert.True(CustomSettings.AccessTokenExpiration > DateTime.Now);
                Assert.NotEqual(expired, CustomSettings.AccessToken);
            }
            finally { Stop(kernel, context); }
        }
    }
}
