using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IdentityModel.OidcClient.Browser;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace eBinderPrinterV3.Utilities
{
    /// <summary>
    /// Shows the OidcClient sign-in page in a WebView2 hosted on a form.
    /// </summary>
    public class WebBrowserLandevio : IBrowser
    {
        private readonly Func<Form> _formFactory;

        public WebBrowserLandevio(Func<Form> formFactory)
        {
            _formFactory = formFactory;
        }

        public WebBrowserLandevio(string title = "Authenticating...", int width = 1024, int height = 768) : this(() => new Form
        {
            Name = "WebAuthentication",
            Text = title,
            Width = width,
            Height = height,
        })
        { }

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            using (var form = _formFactory())
            using (var browser = new WebView2 { Dock = System.Windows.Forms.DockStyle.Fill })
            {
                // The semaphore starts at zero, so the wait blocks until the form closes or the
                // end URL loads.
                var signal = new SemaphoreSlim(0, 1);

                // By default it will assume cancellation
                var result = new BrowserResult
                {
                    ResultType = BrowserResultType.UserCancel
                };

                form.FormClosed += (s, e) =>
                {
                    // Release the lock since the Auth window is closed
                    signal.Release();
                };

                // Listen to any changes in the url, if we match the end url, then we should have access to the full result in the url
                // We also need to make sure we release the lock
                browser.NavigationCompleted += (s, e) =>
                {
                    // Any navigation not starting with EndUrl is ignored, including redirects
                    // along the way.
                    if (!browser.Source.AbsoluteUri.StartsWith(options.EndUrl))
                    {
                        // Ignore if it don't match
                        return;
                    }

                    // Else we can now notify to close the Auth window
                    result.ResultType = BrowserResultType.Success;
                    // Returns the full URL with its query so OidcClient can read the response
                    // parameters from it.
                    result.Response = browser.Source.ToString();

                    // And release the lock
                    signal.Release();
                };

                // On cancellation, WaitAsync throws OperationCanceledException. The finally still
                // hides the form, and the using blocks dispose it.
                try
                {
                    form.TopMost = true;
                    form.Controls.Add(browser);
                    // CoreWebView2 is null until this await completes, so settings must come after
                    // it.
                    await browser.EnsureCoreWebView2Async();
                    browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    browser.Source = new Uri(options.StartUrl);
                    form.Show();

                    // Wait for a result, which will be a success notification, or a cancellation
                    await signal.WaitAsync(cancellationToken);
                }
                finally
                {
                    // Cleanup
                    form.Hide();
                    browser.Hide();
                }

                // Stays UserCancel unless the end URL was reached.
                return result;
            }
        }
    }
}
