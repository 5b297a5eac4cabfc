using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BinderService;
using eBinderPrinterV3.Controllers;
using eBinderPrinterV3.Models;
using eBinderPrinterV3.Ninject;
using Ninject;
using Xunit;

namespace PrinterTests
{
    /// <summary>
    /// The binder-service stand-in in-process on the port App.config's region names (5290), and a
    /// Jobs folder of the tests' own, set as Program.Main sets the machine's, before AppManager is
    /// first touched; the machine's Jobs folder is left alone.
    /// </summary>
    public class PrinterFixture : IDisposable
    {
        public static readonly string JobsPath = Path.Combine(Path.GetTempPath(), "PrinterTests-" + Guid.NewGuid().ToString("N"));

        public PrinterFixture()
        {
            Directory.CreateDirectory(JobsPath);
            Config.Instance.LocalPath = JobsPath;
            Server = new BinderServer();
            Server.Start(5290);
        }

        public BinderServer Server { get; }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(JobsPath, true);
        }

        /// <summary>The program's kernel and its application context, as Program.Main builds them.</summary>
        public static (StandardKernel kernel, CustomApplicationContext context) Start()
        {
            var kernel = new StandardKernel(new ApplicationModule());
            return (kernel, kernel.Get<CustomApplicationContext>());
        }

        /// <summary>Closes the windows and the tray icon and stops the job folder watcher.</summary>
        public static void Stop(StandardKernel kernel, CustomApplicationContext context)
        {
            kernel.Get<AppManager>().DetachPrintJobMonitor();
            context.ExitThread();
            context.Dispose();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
        }

        /// <summary>Pumps the message loop until the condition holds (at most 10 s).</summary>
        public static bool PumpUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return condition();
        }

        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
    }

    [CollectionDefinition("printer")]
    public class PrinterCollection : ICollectionFixture<PrinterFixture>
    {
    }
}
