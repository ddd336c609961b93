// Stands in for MvvmCross' Android platform (MvvmCross.Platforms.Android.*), MvvmCross.DroidX and the
// Email and Color plugins. Activities and fragments carry their view model and a binding context;
// BindingInflate inflates the layout without binding; a setup base runs start-up in MvvmCross' order.
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Microsoft.Extensions.Logging;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Converters;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.ViewModels;
using Activity = Android.App.Activity;
using Application = Android.App.Application;
using AndroidXRecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>Start-up in MvvmCross' order: the log factory and the platform's first-chance
    /// registrations, then the app's Initialize (its services and app start), then last-chance
    /// registrations. The top activity is the one the registered presenter shows on top.</summary>
    public abstract class MvxAndroidSetup
    {
        public virtual void Initialize()
        {
            // The top activity is found by casting the registered view presenter, so resolving
            // IMvxAndroidCurrentTopActivity throws InvalidCastException if that presenter does not
            // implement it; MvvmCross tracks the top activity with an activity lifecycle monitor
            // instead.
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(() =>
                (IMvxAndroidCurrentTopActivity)Mvx.IoCProvider.Resolve<MvvmCross.Views.IMvxViewPresenter>());
            Mvx.IoCProvider.RegisterSingleton(CreateLogFactory());
            InitializeFirstChance(Mvx.IoCProvider);
            CreateApp().Initialize();
            InitializeLastChance(Mvx.IoCProvider);
        }

        protected abstract ILoggerFactory CreateLogFactory();
        protected abstract MvxApplication CreateApp();
        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider) { }
        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider) { }
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup where TApplication : MvxApplication, new()
    {
        protected override MvxApplication CreateApp() => new TApplication();
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public class MvxListItemView : ViewGroup
    {
        public MvxListItemView(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object dataContext, ViewGroup parent, int templateId)
            : base(context)
        {
            DataContext = dataContext;
            // The content is only inflated, and DataContext is a plain property that binds
            // nothing, whereas MvvmCross inflates the content through the item's own binding
            // context so that its bindings follow DataContext.
            Content = (layoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(context)).Inflate(templateId, this, false);
            AddView(Content);
        }

        public object DataContext { get; set; }
        public View Content { get; }
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
    }

    public class MvxAndroidBindingContext : IMvxAndroidBindingContext
    {
        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null)
        {
            LayoutInflaterHolder = layoutInflaterHolder;
            DataContext = source;
        }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        public object DataContext { get; set; }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup) =>
            owner.BindingInflate(resourceId, viewGroup, viewGroup != null);

        /// <summary>Inflates with the owner's layout inflater; no binding is made.</summary>
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = (owner.BindingContext as IMvxAndroidBindingContext)?.LayoutInflaterHolder?.LayoutInflater
                ?? LayoutInflater.From(Application.Context);
            return inflater.Inflate(resourceId, viewGroup, attachToRoot);
        }
    }
}

// Named only in using lines.
namespace MvvmCross.Platforms.Android.Binding.Converters { internal static class Placeholder { } }

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxActivityPresentationAttribute : Attribute { }

    /// <summary>Shows the fragment in FragmentContentId of the activity that shows
    /// ActivityHostViewModelType; animations of 0 mean none.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = global::Android.Views.Window.IdAndroidContent,
            bool addToBackStack = false, int enterAnimation = 0, int exitAnimation = 0, int popEnterAnimation = 0, int popExitAnimation = 0)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
            EnterAnimation = enterAnimation;
            ExitAnimation = exitAnimation;
            PopEnterAnimation = popEnterAnimation;
            PopExitAnimation = popExitAnimation;
        }

        public Type ActivityHostViewModelType { get; set; }
        public int FragmentContentId { get; set; }
        public bool AddToBackStack { get; set; }
        public int EnterAnimation { get; set; }
        public int ExitAnimation { get; set; }
        public int PopEnterAnimation { get; set; }
        public int PopExitAnimation { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>An activity or fragment that shows a view model; setting ViewModel also sets the
    /// binding context's DataContext.</summary>
    public interface IMvxAndroidView : IMvxBindingContextOwner
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public class MvxActivity : AppCompatActivity, IMvxAndroidView, IMvxLayoutInflaterHolder
    {
        IMvxViewModel _viewModel;

        public MvxActivity() { BindingContext = new MvxAndroidBindingContext(this, this); }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext.DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() { }
    }

    public class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public class MvxFragment : Fragment, Views.IMvxAndroidView, IMvxLayoutInflaterHolder
    {
        IMvxViewModel _viewModel;

        public MvxFragment() { BindingContext = new MvxAndroidBindingContext(null, this); }

        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        public IMvxBindingContext BindingContext { get; set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(Context ?? Application.Context);

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                BindingContext.DataContext = value;
            }
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public MvxFragment() { }
        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.ViewPager
{
    public class MvxViewPagerFragmentInfo
    {
        public MvxViewPagerFragmentInfo(string title, string tag, Type fragmentType, MvxViewModelRequest request)
        {
            Title = title;
            Tag = tag;
            FragmentType = fragmentType;
            Request = request;
        }

        public string Title { get; }
        public string Tag { get; }
        public Type FragmentType { get; }
        public MvxViewModelRequest Request { get; }
    }
}

namespace MvvmCross.DroidX.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int ItemTemplateId { get; set; }
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }
}

namespace MvvmCross.DroidX.RecyclerView
{
    public class MvxRecyclerView : AndroidXRecyclerView
    {
        /// <summary>
        /// No adapter or template selector is built from the layout attributes here, so Adapter
        /// stays null until it is set; MvvmCross creates an MvxRecyclerAdapter in the constructor
        /// and reads its item template from those attributes.
        /// </summary>
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public new MvxRecyclerAdapter Adapter
        {
            get => GetAdapter() as MvxRecyclerAdapter;
            set => SetAdapter(value);
        }

        /// <summary>
        /// This is a plain property that is not passed on to the adapter, unlike MvvmCross, which
        /// also sets the adapter's selector. InflateViewForHolder reads only the adapter's own
        /// selector.
        /// </summary>
        public IMvxTemplateSelector ItemTemplateSelector { get; set; }
        public int ItemTemplateId { get; set; }
    }

    public class MvxRecyclerAdapter : AndroidXRecyclerView.Adapter
    {
        /// <summary>
        /// BindingContext stays null, so item views inflate with the parent's context; MvvmCross
        /// falls back to the current binding context instead.
        /// </summary>
        public MvxRecyclerAdapter() { }
        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext) { BindingContext = bindingContext; }

        public IMvxAndroidBindingContext BindingContext { get; }
        public IMvxTemplateSelector ItemTemplateSelector { get; set; }

        public override AndroidXRecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext?.LayoutInflaterHolder);
            return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext);
        }

        /// <summary>
        /// The item layout is inflated without bindings, unlike MvvmCross, which binding-inflates
        /// it through the item binding context. A null ItemTemplateSelector on the adapter throws
        /// NullReferenceException here.
        /// </summary>
        protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext) =>
            (bindingContext.LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(parent.Context))
                .Inflate(ItemTemplateSelector.GetItemLayoutId(viewType), parent, false);
    }

    public class MvxRecyclerViewHolder : AndroidXRecyclerView.ViewHolder, IMvxBindingContextOwner
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView) { BindingContext = context; }

        public IMvxBindingContext BindingContext { get; set; }
        public int Id { get; set; }
    }
}

// Named only in using lines.
namespace MvvmCross.DroidX.RecyclerView.Binding { internal static class Placeholder { } }

namespace MvvmCross.Plugin.Email
{
    /// <summary>Plain stand-in: keeps the last composed email instead of opening a mail app.</summary>
    public class MvxComposeEmailTask
    {
        public static (string[] To, string Subject, string Body, EmailAttachment[] Attachments) LastEmail { get; private set; }

        public void ComposeEmail(IEnumerable<string> to, IEnumerable<string> cc, string subject, string body, bool isHtml, IEnumerable<EmailAttachment> attachments, string dialogTitle)
        {
            // cc, isHtml and dialogTitle are dropped, so LastEmail cannot show them, while the
            // plugin passes them to the mail app.
            LastEmail = (to?.ToArray(), subject, body, attachments?.ToArray());
        }
    }

    public class EmailAttachment
    {
        public Stream Content { get; set; }
        public string ContentType { get; set; }
        public string FileName { get; set; }
    }
}

namespace MvvmCross.Plugin.Color
{
    /// <summary>Converts to a System.Drawing.Color, which is what the binding target receives.</summary>
    public abstract class MvxColorValueConverter<T> : MvxValueConverter<T, System.Drawing.Color>
    {
        protected abstract System.Drawing.Color Convert(T value, object parameter, CultureInfo culture);

        protected override System.Drawing.Color Convert(T value, Type targetType, object parameter, CultureInfo culture) =>
            Convert(value, parameter, culture);
    }
}

namespace MvvmCross.Plugin.WebBrowser.Platforms.Android
{
    /// <summary>Plain stand-in for the plugin's Android browser task: keeps the last page asked for
    /// instead of opening a browser.</summary>
    public class MvxWebBrowserTask : IMvxWebBrowserTask
    {
        public static string LastUrl { get; private set; }

        public void ShowWebPage(string url) => LastUrl = url;
    }
}
