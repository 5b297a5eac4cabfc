/*
 * Runs the program as a single instance. Main returns at once if SingleInstance.Start fails.
 * Otherwise it sets the print-job folder on the shared Config instance, builds a Ninject kernel
 * from ApplicationModule, and runs the CustomApplicationContext that the kernel resolves. An
 * exception from startup or the message loop is shown in a message box, and SingleInstance.Stop
 * runs after both normal and caught exits. An assembly-resolve handler supplies Newtonsoft.Json,
 * first from an already loaded assembly and then from the executable's directory.
 */
using Auth0.OidcClient;
using Landevio.eBinder;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Clients;
using Landevio.eBinder.Models;
using log4net;
using MutexManager;
using Ninject;
using Ninject.Modules;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using eBinderPrinterV3.Controllers;
using eBinderPrinterV3.Interfaces;
using eBinderPrinterV3.Models;
using eBinderPrinterV3.Ninject;
using eBinderPrinterV3.Utilities;

namespace eBinderPrinterV3
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Check if other instances exist
            if (!SingleInstance.Start())
            {
                // Returning here skips SingleInstance.Stop, which is reached only after a
                // successful Start.
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The handler is registered before any type is resolved below, so a failed
            // Newtonsoft.Json load during kernel setup reaches it.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Program.ResolveAssemblyEventHandler);
            try
            {
                string local = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // The path is set before anything is resolved from the kernel.
                Config.Instance.LocalPath = System.IO.Path.Combine(local, CustomSettings.APPLICATION_NAME, CustomSettings.PRINTJOB_FOLDER_NAME);

                var kernel = new StandardKernel(new ApplicationModule());

                var programKernel = kernel.Get<CustomApplicationContext>();
                Application.Run(programKernel);
                // Dispose is reached only when Run returns normally; an exception jumps to the
                // catch and skips it.
                programKernel.Dispose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Program Terminated Unexpectedly", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            SingleInstance.Stop();
        }
        
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {


        }

        private static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so the path is percent-escaped; unescaping turns, for
                // example, %20 back into a space before the directory is taken.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        private static Assembly ResolveAssemblyEventHandler(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("Newtonsoft.Json"))
            {
                // A loaded assembly matches when its full name contains the text. SingleOrDefault
                // throws if more than one loaded assembly matches.
                Assembly json = AppDomain.CurrentDomain.GetAssemblies()
                    .SingleOrDefault(a => a.FullName.Contains("Newtonsoft.Json"));
                if (json == null)
                {
                    json = Assembly.LoadFile(Path.Combine(AssemblyDirectory, "Newtonsoft.Json.dll"));
                }
                return json;
            }
            // For any other assembly, returning null leaves the runtime's normal load failure in
            // place.
            return null;
        }
    }
}
