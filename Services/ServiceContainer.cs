/*
 * One container for the whole program: the start registers each service under its contract type,
 * and view models and views look it up by that type.
 */
using System;
using System.Collections.Generic;

namespace Services
{
    public class ServiceContainer
    {
        public static readonly ServiceContainer Instance = new ServiceContainer();

        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        private ServiceContainer()
        {
        }

        public void AddService<TServiceContract>(TServiceContract implementation) where TServiceContract : class
        {
            lock (services)
            {
                services[typeof(TServiceContract)] = implementation;
            }
        }

        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            lock (services)
            {
                object service;
                services.TryGetValue(typeof(TServiceContract), out service);
                return service as TServiceContract;
            }
        }
    }
}
