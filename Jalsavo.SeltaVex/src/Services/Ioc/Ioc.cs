/*
 * Holds one process-wide service provider behind static methods, so code can resolve services
 * without constructor injection. Initialize must run before any Resolve call, or the
 * null-forgiving access throws NullReferenceException. Calling Initialize again replaces the
 * provider. GetRequiredService throws when the type is unregistered.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Jalsavo.SeltaVex.Services.Ioc
{
    public class Ioc
    {
        private static Ioc? _instance;
        
        private IServiceProvider? _serviceProvider;

        private Ioc() { }

        public static void Initialize(IServiceProvider serviceProvider)
        {
            _instance = new Ioc
            {
                _serviceProvider = serviceProvider
            };
        }

        // Resolve an interface to its implementation
        public static TInterface Resolve<TInterface>() where TInterface : class
        {
            return _instance!._serviceProvider!.GetRequiredService<TInterface>();
        }

        // Resolve a type known only at run time
        public static object Resolve(Type type) => _instance!._serviceProvider!.GetRequiredService(type);
    }
}
