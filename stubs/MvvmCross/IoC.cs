// Stands in for MvvmCross' IoC: the static Mvx.IoCProvider and a small container with singletons
// (eager and lazy), per-resolve types and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;
using MvvmCross.IoC;

namespace MvvmCross
{
    /// <summary>
    /// The container keeps one factory per type. Singletons give back the same object, a
    /// RegisterType registration constructs a new object on each Resolve, and IoCConstruct fills
    /// each constructor parameter by resolving its type in turn, constructing unregistered concrete
    /// classes the same way.
    /// </summary>
    public static class Mvx
    {
        /// <summary>Settable so a test can start over with a fresh container.</summary>
        public static IMvxIoCProvider IoCProvider { get; set; } = new MvxIoCContainer();
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        T GetSingleton<T>() where T : class;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    /// <summary>
    /// Registrations map a type to a factory. An unregistered concrete class is constructed on
    /// Resolve, but CanResolve answers for registrations only.
    /// </summary>
    public class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_factories) return _factories.ContainsKey(type);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Func<object> factory;
            lock (_factories) _factories.TryGetValue(type, out factory);
            if (factory != null)
                return factory();
            if (IsConstructible(type))
                return IoCConstruct(type);
            throw new MvxException("Failed to resolve type {0}", type.FullName);
        }

        public T GetSingleton<T>() where T : class => Resolve<T>();

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>Uses the public constructor with the most parameters that can all be resolved.</summary>
        public object IoCConstruct(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || IsConstructible(p.ParameterType)));
            if (constructor == null)
                throw new MvxException("No constructor of {0} has parameters that can all be resolved", type.FullName);
            object[] arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException exception)
            {
                throw new MvxException(exception.InnerException, "Constructing " + type.FullName + " failed");
            }
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
            => Register(typeof(TInterface), () => theObject);

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            var instance = new Lazy<TInterface>(theConstructor);
            Register(typeof(TInterface), () => instance.Value);
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
            => Register(typeof(TFrom), () => IoCConstruct(typeof(TTo)));

        public void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton<TInterface>(IoCConstruct<TType>());

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton<TInterface>(() => IoCConstruct<TType>());

        private void Register(Type type, Func<object> factory)
        {
            lock (_factories) _factories[type] = factory;
        }

        private static bool IsConstructible(Type type) => type.IsClass && !type.IsAbstract && type != typeof(string);
    }
}
