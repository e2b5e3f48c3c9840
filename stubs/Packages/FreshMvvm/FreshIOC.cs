// Stand-in for FreshMvvm's FreshIOC (package not served): a container that keeps instances and
// interface-to-type registrations and resolves with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshMvvm
{
    public class FreshIOC
    {
        public static FreshIOC Container { get; } = new FreshIOC();

        readonly object gate = new object();
        // A registered instance, or the type to build once, on first resolve, for that key.
        readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();

        /// <summary>
        /// Returns nothing here, unlike FreshMvvm, whose Register calls return registration options
        /// such as AsMultiInstance.
        /// </summary>
        public void Register<TInterface, TImplementation>() where TImplementation : class, TInterface
        {
            lock (gate)
            {
                instances.Remove(typeof(TInterface));
                types[typeof(TInterface)] = typeof(TImplementation);
            }
        }

        public void Register<T>(T instance)
        {
            lock (gate)
            {
                types.Remove(typeof(T));
                instances[typeof(T)] = instance;
            }
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            lock (gate)
            {
                if (instances.TryGetValue(type, out var instance))
                    return instance;
                if (types.TryGetValue(type, out var implementation))
                    return instances[type] = Create(implementation);
                if (!IsConstructible(type))
                    throw new InvalidOperationException($"FreshIOC: nothing is registered for {type.FullName}");
                // An unregistered class is built anew on each resolve.
                return Create(type);
            }
        }

        bool CanResolve(Type type) => instances.ContainsKey(type) || types.ContainsKey(type) || IsConstructible(type);

        static bool IsConstructible(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray && !type.ContainsGenericParameters
            && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;

        object Create(Type type)
        {
            // The public constructor with the most parameters that can all be supplied wins.
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault()
                ?? throw new InvalidOperationException($"FreshIOC: no constructor of {type.FullName} can be satisfied");
            var arguments = constructor.GetParameters()
                .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                .ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
