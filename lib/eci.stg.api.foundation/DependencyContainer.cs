using System;
using System.Collections.Generic;
using eci.stg.api.foundation.interfaces;

namespace eci.stg.api.foundation.dependencies
{
    /// <summary>Maps a type to the class that implements it; Resolve makes a new instance with the default constructor.</summary>
    public class DependencyContainer : IDependencyContainer
    {
        readonly Dictionary<Type, Type> _types = new Dictionary<Type, Type>();

        public void RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            _types[typeof(TFrom)] = typeof(TTo);
        }

        public T Resolve<T>()
        {
            Type type;
            if (!_types.TryGetValue(typeof(T), out type))
                throw new InvalidOperationException("No type is registered for " + typeof(T).FullName + ".");
            return (T)Activator.CreateInstance(type);
        }
    }
}
