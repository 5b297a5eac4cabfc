// Stands in for the Ninject package's StandardKernel (namespace Ninject), which no served feed has:
// builds the requested type from the modules' bindings, injecting constructor parameters. Like
// Ninject, an unbound concrete class is built on request (a new instance each time), and a class
// whose only constructors are non-public is built through them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Modules;

namespace Ninject
{
    /// <summary>The kernel: bindings from the given modules, singletons kept per kernel.</summary>
    public class StandardKernel
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

        /// <summary>Loads each module's bindings; a later binding of a type replaces an earlier one.</summary>
        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.Load();
                foreach (var binding in module.Bindings)
                {
                    _bindings[binding.Service] = binding;
                }
            }
        }

        /// <summary>Returns an instance of T.</summary>
        public T Get<T>()
        {
            return (T)Resolve(typeof(T), new HashSet<Type>());
        }

        private object Resolve(Type service, HashSet<Type> building)
        {
            if (!_bindings.TryGetValue(service, out Binding binding))
            {
                if (service.IsAbstract || service.IsInterface)
                    throw new InvalidOperationException("No binding for " + service.FullName);
                return Create(service, building);
            }
            if (binding.HasConstant)
                return binding.Constant;
            if (binding.Singleton && _singletons.TryGetValue(service, out object existing))
                return existing;
            var instance = Create(binding.Implementation, building);
            if (binding.Singleton)
                _singletons[service] = instance;
            return instance;
        }

        private object Create(Type type, HashSet<Type> building)
        {
            if (!building.Add(type))
                throw new InvalidOperationException("Cyclic dependency on " + type.FullName);
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var constructors = type.GetConstructors(flags);
            // Public constructors first, then the one with most parameters.
            var constructor = constructors.OrderByDescending(c => c.IsPublic).ThenByDescending(c => c.GetParameters().Length).First();
            var args = constructor.GetParameters().Select(p => Resolve(p.ParameterType, building)).ToArray();
            building.Remove(type);
            try
            {
                return constructor.Invoke(args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
