/*
 * Runs as the WinForms application context: its constructor widens the allowed TLS protocols,
 * repairs a corrupt user settings file, asks the auth adapter to log in again, then has the menu
 * manager build the tray menu and forms. The settings check uses the IO helper, so that field is
 * set before it runs. On exit the forms are closed and the tray icon hidden through the menu
 * manager before the base class ends the message loop, and disposal releases the component
 * container passed in.
 */
using eBinderPrinterV3.Interfaces;
using log4net;
using System.Configuration;
using System.Reflection;
using System.Security;
using System.Windows.Forms;

namespace eBinderPrinterV3.Controllers
{
    public class CustomApplicationContext : ApplicationContext
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly MenuManager _menuManager;
        private readonly AppManager _appManager;
        private readonly IAuthAdapter _authAdapter;
        private readonly IIOHelper _IOHelper;
        private System.ComponentModel.IContainer _components;

        public
        CustomApplicationContext(AppManager appManager, MenuManager menuManager, IIOHelper IOHelper, System.ComponentModel.IContainer components, IAuthAdapter authAdapter)
        {
            // OR-ing adds TLS 1.1 and 1.2 to whatever protocols are already enabled rather than
            // replacing them.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            log.DebugFormat("Initializing CustomApplicationContext");

            _IOHelper = IOHelper;
            ValidateConfigurationFile();

            _components = components;
            _appManager = appManager;
            _authAdapter = authAdapter;

            _authAdapter.ReLogin();

            _menuManager = menuManager;
            _menuManager.Initialize();
            log.DebugFormat("Completed initialization of CustomApplicationContext");
        }

        private void ValidateConfigurationFile()
        {
            try
            {
                // Opening the per-user roaming and local configuration parses the user settings
                // file and throws ConfigurationErrorsException when it is malformed; the returned
                // object is discarded.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                try
                {
                    // If the delete succeeds the error is only logged and startup continues; any
                    // exception from the delete becomes a ConfigurationErrorsException carrying
                    // the file path, which escapes the constructor.
                    _IOHelper.DeleteFile(ex.Filename);
                    log.Error("Settings are corrupt! Deleting corrupted settings file, and new one will be created.");
                }
                catch
                {
                    string message = string.Format("Settings are corrupt! You have to delete corrupted user settings file manually and then run application again. Path to file: {0}", ex.Filename);
                    log.ErrorFormat(message);
                    throw new ConfigurationErrorsException(message);
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
        }

        /// <summary>
        /// If we are presently showing a form, clean it up.
        /// </summary>
        protected override void ExitThreadCore()
        {
            if (_menuManager != null)
            {
                _menuManager.CleanupUI();
            }

            base.ExitThreadCore();
        }
    }
}
