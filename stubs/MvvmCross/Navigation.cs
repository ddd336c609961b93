// Stands in for MvvmCross' navigation service and the view presenter interface it hands views to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Views
{
    /// <summary>Implemented by a platform; registered in Mvx.IoCProvider.</summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModelResult<TResult>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
    }

    /// <summary>
    /// Builds view models through Mvx.IoCProvider, prepares and initializes them, then shows them
    /// through the IMvxViewPresenter registered at that moment.
    /// A result navigation ends when Close completes the view model's CloseCompletionSource.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel
        {
            // The view model comes straight from the IoC container and no navigation events are
            // raised, while MvvmCross loads it through its IMvxViewModelLoader and raises events
            // before and after navigating.
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            return Show(viewModel, presentationBundle);
        }

        public async Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare(param);
            return await Show(viewModel, presentationBundle);
        }

        public async Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModelResult<TResult>
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            TaskCompletionSource<object> closed = AttachCompletionSource<TResult>(viewModel);
            viewModel.Prepare();
            await Show(viewModel, presentationBundle);
            return await closed.Task is TResult result ? result : default;
        }

        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            TaskCompletionSource<object> closed = AttachCompletionSource<TResult>(viewModel);
            viewModel.Prepare(param);
            await Show(viewModel, presentationBundle);
            return await closed.Task is TResult result ? result : default;
        }

        /// <summary>A result view model closed this way returns default(TResult) to its caller.</summary>
        public Task<bool> Close(IMvxViewModel viewModel) => Close(viewModel, null);

        public Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result) => Close(viewModel, (object)result);

        private static IMvxViewPresenter Presenter => Mvx.IoCProvider.Resolve<IMvxViewPresenter>();

        private async Task<bool> Show(IMvxViewModel viewModel, IMvxBundle presentationBundle)
        {
            // Initialize is awaited before the presenter gets the request, so a slow Initialize
            // holds back the view, while MvvmCross starts Initialize as the view model's
            // InitializeTask and shows the view without waiting for it.
            await viewModel.Initialize();
            var request = new MvxViewModelInstanceRequest(viewModel) { PresentationValues = presentationBundle?.Data };
            return await Presenter.Show(request);
        }

        /// <summary>The view goes first, then ViewDestroy, then the waiting caller gets the result.</summary>
        private async Task<bool> Close(IMvxViewModel viewModel, object result)
        {
            bool closed = await Presenter.Close(viewModel);
            viewModel.ViewDestroy(true);
            foreach (TaskCompletionSource<object> completion in CompletionSources(viewModel))
                completion.TrySetResult(result);
            return closed;
        }

        private static TaskCompletionSource<object> AttachCompletionSource<TResult>(IMvxViewModelResult<TResult> viewModel)
        {
            var completion = new TaskCompletionSource<object>();
            viewModel.CloseCompletionSource = completion;
            // A view model class may re-declare CloseCompletionSource and hide the base property,
            // which the interface keeps using; the hiding property gets the same source.
            foreach (PropertyInfo property in HidingProperties(viewModel))
                property.SetValue(viewModel, completion);
            return completion;
        }

        private static IEnumerable<TaskCompletionSource<object>> CompletionSources(IMvxViewModel viewModel)
        {
            IEnumerable<PropertyInfo> viaInterfaces = viewModel.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxViewModelResult<>))
                .Select(i => i.GetProperty(nameof(IMvxViewModelResult<object>.CloseCompletionSource)));
            return viaInterfaces.Concat(HidingProperties(viewModel))
                .Select(p => (TaskCompletionSource<object>)p.GetValue(viewModel))
                .Where(c => c != null)
                .Distinct()
                .ToList();
        }

        private static IEnumerable<PropertyInfo> HidingProperties(object viewModel)
        {
            for (Type type = viewModel.GetType(); type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(nameof(IMvxViewModelResult<object>.CloseCompletionSource),
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.CanWrite && property.PropertyType == typeof(TaskCompletionSource<object>))
                    yield return property;
            }
        }
    }
}
