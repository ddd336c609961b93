using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.ViewModels;

namespace DeltaMasterApp.Mvx.Core
{
    /// <summary>
    /// ViewModels and services are registered with the DI (dependency injection)
    /// framework via a "Register" method. For ViewModels the convention is a simple
    /// ‘RegisterAppStart<T>” - as shown below
    ///
    /// For services - it is a simple RegisterSingleton method
    /// </summary>
    public class App : MvxApplication
    {
         /// <summary>
         /// Services are registered before RegisterAppStart so the first view model,
         /// CodeLockViewModel, can have its dependencies resolved when it is constructed.
         /// </summary>
         public override void Initialize()
        {
            //Services
            MvvmCross.Mvx.IoCProvider.RegisterSingleton(new ApplicationLoader() as IApplicationLoader);
            // ViewLoader is only constructed when IViewLoader is first resolved; the other two
            // services are created eagerly here.
            MvvmCross.Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IViewLoader, ViewLoader>();
            MvvmCross.Mvx.IoCProvider.RegisterSingleton(new AuthService(true) as IAuthService);

            // The app always starts at the passcode lock; the dashboards are reached only through
            // it.
            RegisterAppStart<CodeLockViewModel>();
        }
    }
}
