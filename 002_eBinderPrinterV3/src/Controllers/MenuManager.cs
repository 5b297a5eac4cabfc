/*
 * Owns the tray icon, its context menu and the login and main console forms, and reacts to events
 * from the auth adapter and AppManager. Authentication success replaces the main form, logout
 * flags it for closing and brings up the login form, and AppManager state changes show balloon
 * tips and rebuild the menu. The menu is rebuilt from CustomSettings.IsAuthenticated each time it
 * opens, offering Sign In or Show Console and Log Out, then Exit. Initialize must be called after
 * construction to create the forms and hand the main form to the print job monitor.
 */
using eBinderPrinterV3.Interfaces;
using eBinderPrinterV3.Models;
using eBinderPrinterV3.Properties;
using eBinderPrinterV3.Utilities;
using eBinderPrinterV3.Views;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using System.Windows.Forms;

namespace eBinderPrinterV3.Controllers
{
    public class MenuManager
    {
        /// <summary>
        /// Cap used by SetNotifyIconToolTip; longer text is cut to 60 characters plus an ellipsis.
        /// </summary>
        private static readonly int MaxTooltipLength = 63;
        private static readonly string DefaultTooltip = "Landevio eBinder Printer status";
        private readonly AppManager _appManager;
        private readonly Auth0Adapter _authAdapter;

        private frmMain mainForm;

        private frmLogin loginForm;

        // The one component this context knows about
        private NotifyIcon notifyIcon;

        #region "Constructors"

        /// <summary>
        /// Subscribes to auth and state events and shows a ready balloon as soon as the icon
        /// exists; no form is created until Initialize.
        /// </summary>
        public MenuManager(IContainer components, AppManager appManager, Auth0Adapter authAdapter)
        {
            _authAdapter = authAdapter;
            _appManager = appManager;
            InitializeNotifyIcon(components);

            _authAdapter.AuthenticationSucceeded += AppManager_AuthenticationSucceeded;
            _authAdapter.UserLoggedOut += AppManager_UserLoggedOut;
            _appManager.StateChanged += AppManager_StateChange;
            ShowNotification("Ready to process print jobs.");
        }

        private void AppManager_StateChange(object sender, AppManager.StateChangedEventArgs e)
        {
            // The change types are distinct, so at most one balloon is shown; every change,
            // including types not listed here, rebuilds the menu.
            if (e.ChangeType == AppManager.ChangeTypeEnum.PrintJobsUploaded)
            {
                ShowNotification(e.MessageTitle, e.Message);
            }

            if (e.ChangeType == AppManager.ChangeTypeEnum.PrintJobsFailed || e.ChangeType == AppManager.ChangeTypeEnum.MarkAsPHIFailed)
            {
                ShowErrorNotification(e.MessageTitle, e.Message);
            }

            if (e.ChangeType == AppManager.ChangeTypeEnum.DocumentPrinted)
            {
                ShowNotification(e.Message);
            }

            RefreshMenu();
        }

        private NotifyIcon InitializeNotifyIcon(IContainer components)
        {
            notifyIcon = new NotifyIcon(components)
            {
                ContextMenuStrip = new ContextMenuStrip(),
                Icon = Resources.landevio,
                Text = DefaultTooltip,
                Visible = true
            };
            // Mono's NotifyIcon(IContainer) does not add itself; Add is a no-op where it did.
            components.Add(notifyIcon);

            notifyIcon.ContextMenuStrip.Opening += ContextMenuStrip_Opening;
            notifyIcon.MouseUp += NotifyIcon_MouseUp;

            return notifyIcon;
        }

        public void Initialize()
        {
            // Creates the main form without showing it when authenticated; when not, LoadMainForm
            // returns at once and mainForm stays null, which is what the print job monitor then
            // receives.
            LoadMainForm(false);

            if (!CustomSettings.IsAuthenticated)
            {
                LoadLoginForm();
            }
            else
            {
                LoadMainForm(true);
            }
            _appManager.InitializePrintJobMonitor(mainForm);
        }

        #endregion "Constructors"

        #region "Public methods"

        public void CleanupUI()
        {
            if (loginForm != null)
            {
                loginForm.Close();
            }

            if (mainForm != null)
            {
                mainForm.Close();
            }

            notifyIcon.Visible = false;
        }

        public void RefreshMenu()
        {
            // Rebuilds only when the calling thread has a synchronization context, as a UI thread
            // has; elsewhere the call does nothing and the old items stay.
            if (System.Threading.SynchronizationContext.Current != null)
            {
                notifyIcon.ContextMenuStrip.Items.Clear();

                if (!CustomSettings.IsAuthenticated)
                {
                    notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("&Sign In", ShowLoginItem_Click));
                }
                else
                {
                    notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("Show &Console", ShowDetailsItem_Click));
                    notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("Log &Out", ShowLogoutItem_Click));
                }

                // Exit always comes last, after a separator, whatever the authentication state.
                notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                notifyIcon.ContextMenuStrip.Items.Add(ToolStripMenuItemWithHandler("&Exit", ExitItem_Click));
            }
        }

        public void SetNotifyIconToolTip(string toolTipText)
        {
            // Text of 63 or more characters is cut to its first 60 plus "...", so a 70-character
            // tip becomes 63 characters; shorter text is kept as is.
            notifyIcon.Text = toolTipText.Length >= MaxTooltipLength ?
                toolTipText.Substring(0, MaxTooltipLength - 3) + "..." :
                toolTipText;
        }

        #endregion "Public methods"

        #region "Helper methods"

        private void LoadLoginForm()
        {
            // Reuses a live login form by activating it; a null or disposed one is replaced, and
            // the Closed handler clears the reference so the next call builds a new form.
            if (loginForm == null || loginForm.IsDisposed)
            {
                loginForm = new frmLogin(_authAdapter);
                loginForm.Closed += LoginForm_Closed;
                loginForm.Show();
            }
            else
            {
                loginForm.Activate();
            }
        }

        private void LoadMainForm(bool shouldShow)
        {
            // Does nothing while not authenticated, so no console exists for a signed-out user.
            if (!CustomSettings.IsAuthenticated)
                return;
            // With shouldShow false a missing form is only created, not shown; an existing form is
            // shown and activated only when asked.
            if (mainForm == null || mainForm.IsDisposed)
            {
                mainForm = new frmMain(_appManager, _authAdapter);
                mainForm.Closed += MainForm_Closed;

                if (shouldShow)
                {
                    mainForm.Show();
                    mainForm.Activate();
                }
            }
            else if (shouldShow)
            {
                mainForm.Show();
                mainForm.Activate();
            }
        }

        private void MarkMainFormToBeClosed()
        {
            if (mainForm != null)
            {
                // Sets a flag on the form rather than closing it here.
                mainForm.ShouldCloseForm = true;
            }
        }

        /// <summary>
        /// Event processor for double-click events on the icon in the system tray.
        /// </summary>
        private void NotifyIcon_DoubleClick(object sender, MouseEventArgs e)
        {
            LoadMainForm(true);
        }

        /// <summary>
        /// Event processor for mouse-up events on the icon in the system tray.
        /// </summary>
        private void NotifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            // Figure out if its the left mouse button
            if (e.Button == MouseButtons.Left)
            {
                // A left click opens the console, which does nothing while signed out.
                LoadMainForm(true);
            }

            // If its the right button, popup the context menu
            if (e.Button == MouseButtons.Right)
            {
                // Calls NotifyIcon's non-public ShowContextMenu by name. Where there is no such
                // method (Mono), the NotifyIcon shows its ContextMenuStrip itself.
                typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(notifyIcon, null);
            }
        }

        private void ShowLoginItem_Click(object sender, EventArgs e)
        {
            LoadLoginForm();
        }

        private async void ShowLogoutItem_Click(object sender, EventArgs e)
        {
            // The Log Out item is only added when authenticated; the main form is closed before
            // the adapter logs out.
            mainForm.Close();
            _authAdapter.Logout();
        }

        private void ShowDetailsItem_Click(object sender, EventArgs e)
        {
            LoadMainForm(true);
            // Reuses the login Closed handler just to drop the login form reference; the login
            // form itself is not closed.
            LoginForm_Closed(sender, e);
        }

        private void MainForm_Closed(object sender, EventArgs e)
        {
        }

        private void LoginForm_Closed(object sender, EventArgs e)
        {
            loginForm = null;
        }

        private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Clearing Cancel lets the strip open even while it is empty, since its items are only
            // added by the RefreshMenu call that follows.
            e.Cancel = false;
            RefreshMenu();
        }

        private ToolStripMenuItem
        ToolStripMenuItemWithHandler(string displayText, int enabledCount, int disabledCount, EventHandler eventHandler, string tag = null)
        {
            var item = new ToolStripMenuItem(displayText);
            if (eventHandler != null)
            {
                item.Click += eventHandler;
            }
            // The tooltip shows both counts when both are positive, otherwise the one positive
            // count, else an empty string; the public overload passes zero and zero, so its items
            // get an empty tooltip.
            item.ToolTipText = enabledCount > 0 && disabledCount > 0 ? string.Format("{0} enabled, {1} disabled", enabledCount, disabledCount) :
                enabledCount > 0 ? string.Format("{0} enabled", enabledCount) :
                disabledCount > 0 ? string.Format("{0} disabled", disabledCount) :
                "";
            item.Tag = tag;
            return item;
        }

        // Quick helper method for creating a ToolStripMenuItem with
        // an attached event-handler.
        public ToolStripMenuItem
            ToolStripMenuItemWithHandler(string displayText, EventHandler eventHandler, string tag = null)
        {
            return ToolStripMenuItemWithHandler(displayText, 0, 0, eventHandler, tag);
        }

        private void ShowNotification(string message)
        {
            // Balloons stay for 5000 ms; the single-argument forms take their title from the
            // PrinterName app setting, which is null when that key is absent.
            notifyIcon.ShowBalloonTip(5000, ConfigurationManager.AppSettings["PrinterName"], message, ToolTipIcon.Info);
        }

        private void ShowNotification(string title, string message)
        {
            notifyIcon.ShowBalloonTip(5000, title, message, ToolTipIcon.Info);
        }

        private void ShowErrorNotification(string message)
        {
            notifyIcon.ShowBalloonTip(5000, ConfigurationManager.AppSettings["PrinterName"], message, ToolTipIcon.Error);
        }

        private void ShowErrorNotification(string title, string message)
        {
            notifyIcon.ShowBalloonTip(5000, title, message, ToolTipIcon.Error);
        }

        private void ExitItem_Click(object sender, EventArgs e)
        {
            _appManager.ExitApplication();
        }

        private void AppManager_AuthenticationSucceeded(object sender, Auth0Adapter.AuthenticationSucceededEventArgs authenticationSucceededEventArgs)
        {
            ShowNotification("You have successfully authenticated.");
            // The old console is closed and the reference cleared so LoadMainForm builds a fresh
            // one for the newly authenticated user and shows it.
            if (mainForm != null && !mainForm.IsDisposed)
            {
                mainForm.Close();
            }
            mainForm = null;
            LoadMainForm(true);
        }

        private void AppManager_UserLoggedOut(object sender, Auth0Adapter.UserLoggedOutEventArgs e)
        {
            // Order matters: flag the console, rebuild the menu so it offers Sign In, then show or
            // focus the login form.
            MarkMainFormToBeClosed();
            RefreshMenu();
            LoadLoginForm();
        }

        #endregion "Helper methods"
    }
}
