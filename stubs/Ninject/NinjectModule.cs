// Stands in for the Ninject package (namespace Ninject.Modules), which no served feed has: a module
// whose Load declares bindings with Bind<T>().To<U>() / ToSelf() / ToConstant() / InSingletonScope().
using System;
using System.Collections.Generic;

namespace Ninject.Modules
{
    /// <summary>A module that declares bindings in Load.</summary>
    public abstract class NinjectModule
    {
        internal readonly List<Binding> Bindings = new List<Binding>();

        /// <summary>Declares this module's bindings.</summary>
        public abstract void Load();

        /// <summary>Starts a binding of the requested service type.</summary>
        protected BindingSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            Bindings.Add(binding);
            return new BindingSyntax<T>(binding);
        }
    }

    /// <summary>One service type with how it is made.</summary>
    internal class Binding
    {
        internal Binding(Type service) { Service = service; Implementation = service; }
        internal Type Service;
        internal Type Implementation;
        internal object Constant;
        internal bool HasConstant;
        internal bool Singleton;
    }

    /// <summary>The fluent calls made on Bind&lt;T&gt;().</summary>
    public class BindingSyntax<T>
    {
        private readonly Binding _binding;

        internal BindingSyntax(Binding binding) { _binding = binding; }

        /// <summary>Resolves T by building U.</summary>
        public BindingSyntax<T> To<U>() where U : T
        {
            _binding.Implementation = typeof(U);
            return this;
        }

        /// <summary>Resolves T by building T itself.</summary>
        public BindingSyntax<T> ToSelf()
        {
            _binding.Implementation = typeof(T);
            return this;
        }

        /// <summary>Resolves T to the one given instance.</summary>
        public BindingSyntax<T> ToConstant<U>(U value) where U : T
        {
            _binding.Constant = value;
            _binding.HasConstant = true;
            return this;
        }

        /// <summary>One instance per kernel.</summary>
        public BindingSyntax<T> InSingletonScope()
        {
            _binding.Singleton = true;
            return this;
        }
    }
}
