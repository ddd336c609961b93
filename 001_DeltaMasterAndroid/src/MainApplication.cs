using System;
using Android.App;
using Android.Runtime;

namespace DeltaMaster.Android
{
    /// <summary>
    /// The app's Application class: sets up MvvmCross and the app's services once at start.
    /// </summary>
    [Register("deltamaster.android.MainApplication")]
    public class MainApplication : Application
    {
        public MainApplication()
        {
        }

        protected MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            new Setup().Initialize();
        }
    }
}
