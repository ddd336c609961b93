// Stands in for MvvmCross.Binding's binding context and fluent binding set. Nothing is bound:
// a binding set records nothing and Apply does nothing.
using System;
using System.Linq.Expressions;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner => new MvxFluentBindingDescriptionSet<TTarget, TSource>();
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class =>
            new MvxFluentBindingDescription<TChildTarget, TSource>();

        public void Apply() { }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> where TTarget : class
    {
        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath) => this;
        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePropertyPath) => this;
    }
}
