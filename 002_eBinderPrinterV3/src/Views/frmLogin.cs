using eBinderPrinterV3.Models;
using eBinderPrinterV3.Utilities;
using log4net;
using System;
using System.Configuration;
using System.Windows.Forms;

namespace eBinderPrinterV3.Views
{
    /// <summary>
    /// Sign-in window: the user picks a region and signs in through the adapter. The window closes
    /// once the sign-in succeeds and tells why when it does not.
    /// </summary>
    public partial class frmLogin : Form
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Auth0Adapter _authAdapter;

        public frmLogin(Auth0Adapter authAdapter)
        {
            InitializeComponent();
            _authAdapter = authAdapter;
            LoadRegions();
        }

        /// <summary>
        /// Lists the names of the regional section and selects the stored region, or the first one.
        /// </summary>
        private void LoadRegions()
        {
            var section = ConfigurationManager.GetSection(Auth0Adapter.RegionalSectionName) as RegionalConfigurationSection;
            if (section != null)
            {
                foreach (RegionalConfigInstanceElement instance in section.Instances)
                {
                    cboRegion.Items.Add(instance.Name);
                }
            }

            var region = CustomSettings.DefaultRegion;
            if (!string.IsNullOrEmpty(region) && cboRegion.Items.Contains(region))
                cboRegion.SelectedItem = region;
            else if (cboRegion.Items.Count > 0)
                cboRegion.SelectedIndex = 0;

            btnSignIn.Enabled = cboRegion.SelectedItem != null;
        }

        private async void btnSignIn_Click(object sender, EventArgs e)
        {
            if (cboRegion.SelectedItem == null)
                return;

            // The adapter builds its client from the stored region, so it is saved first.
            CustomSettings.DefaultRegion = cboRegion.SelectedItem.ToString();
            btnSignIn.Enabled = false;
            lblMessage.Text = "Signing in...";

            string reason = null;
            bool succeeded = false;
            try
            {
                succeeded = await _authAdapter.Login();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Sign-in failed. {0}", ex);
                reason = ex.Message;
            }

            if (succeeded)
            {
                Close();
                return;
            }

            if (reason == null)
            {
                var loginResult = await _authAdapter.GetLoginResult();
                reason = loginResult?.ErrorDescription ?? loginResult?.Error;
            }

            lblMessage.Text = string.Format("Sign-in failed. {0}", reason ?? "Please check your user name and region, then try again.");
            btnSignIn.Enabled = true;
        }
    }
}
