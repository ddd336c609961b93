// Stands in for MvvmCross.Binding's binding context and fluent binding set. A fluent binding set
// binds one way, from the view model's property to the view's, when applied; layouts are not bound.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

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
            where TTarget : class, IMvxBindingContextOwner => new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        readonly TOwningTarget _owner;
        readonly List<IFluentBinding> _bindings = new List<IFluentBinding>();

        public MvxFluentBindingDescriptionSet(TOwningTarget owner) { _owner = owner; }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var binding = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            _bindings.Add(binding);
            return binding;
        }

        public void Apply()
        {
            var source = _owner.BindingContext?.DataContext;
            foreach (var binding in _bindings)
                binding.Apply(source);
        }
    }

    public interface IFluentBinding
    {
        void Apply(object source);
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IFluentBinding where TTarget : class
    {
        readonly TTarget _target;
        PropertyInfo _targetProperty;
        PropertyInfo _sourceProperty;

        public MvxFluentBindingDescription(TTarget target) { _target = target; }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath)
        {
            _targetProperty = PropertyOf(targetPropertyPath.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePropertyPath)
        {
            _sourceProperty = PropertyOf(sourcePropertyPath.Body);
            return this;
        }

        public void Apply(object source)
        {
            // A null DataContext at Apply leaves the targets untouched for good, whereas MvvmCross
            // bindings follow later DataContext changes.
            if (source == null || _targetProperty == null || _sourceProperty == null)
                return;
            void Update() => _targetProperty.SetValue(_target, _sourceProperty.GetValue(source));
            Update();
            if (source is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += (sender, args) => { if (args.PropertyName == _sourceProperty.Name) Update(); };
        }

        /// <summary>
        /// A nested path keeps only its last member, which is then read from the source itself;
        /// MvvmCross follows every step of the path.
        /// </summary>
        static PropertyInfo PropertyOf(Expression body) =>
            ((body as UnaryExpression)?.Operand as MemberExpression ?? body as MemberExpression)?.Member as PropertyInfo;
    }
}
