/*
 * Registers the dependency-injection bindings. The API and auth adapters, AppManager, MenuManager
 * and the IO helper are shared singletons, and CustomApplicationContext is created anew on each
 * request. IContainer always resolves to the one Container built when Load runs.
 */
using eBinderPrinterV3.Interfaces;
using eBinderPrinterV3.Utilities;
using eBinderPrinterV3.Controllers;
using Ninject.Modules;
using System.Windows.Forms;
using System.ComponentModel;

namespace eBinderPrinterV3.Ninject
{
    public class ApplicationModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IApiClientAdapter>().To<ApiClientAdapter>().InSingletonScope();
            Bind<IAuthAdapter>().To<Auth0Adapter>().InSingletonScope();
            Bind<CustomApplicationContext>().ToSelf();
            Bind<IContainer>().ToConstant<Container>(new Container());
            Bind<AppManager>().ToSelf().InSingletonScope();
            Bind<MenuManager>().ToSelf().InSingletonScope();
            Bind<IIOHelper>().To<IOHelper>().InSingletonScope();
        }
    }
}
