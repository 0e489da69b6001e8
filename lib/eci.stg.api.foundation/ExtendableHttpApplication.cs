using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using eci.stg.api.foundation.dependencies;
using eci.stg.api.foundation.interfaces;

namespace eci.stg.api.foundation
{
    /// <summary>
    /// The application class of a site: at start, once per AppDomain, it builds the dependency container and lets every
    /// IDependencyConfigurationAction of the application's assemblies register its types in it.
    /// </summary>
    public class ExtendableHttpApplication : HttpApplication
    {
        static readonly object _startLock = new object();
        static bool _started;

        public static IDependencyContainer Container { get; private set; }

        protected virtual void Application_Start()
        {
            lock (_startLock)
            {
                if (_started)
                    return;
                DependencyContainer container = new DependencyContainer();
                foreach (Type type in ConfigurationActions())
                    ((IDependencyConfigurationAction)Activator.CreateInstance(type)).Configure(container);
                Container = container;
                _started = true;
            }
        }

        /// <summary>The non-abstract IDependencyConfigurationAction classes of the loaded assemblies and those in the bin folder.</summary>
        static IEnumerable<Type> ConfigurationActions()
        {
            HashSet<Assembly> assemblies = new HashSet<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            foreach (string file in Directory.GetFiles(HttpRuntime.BinDirectory, "*.dll"))
            {
                try
                {
                    assemblies.Add(Assembly.Load(Path.GetFileNameWithoutExtension(file)));
                }
                catch (Exception)
                {
                    // not an assembly, or one that does not load here: it holds no configuration action
                }
            }

            // Only an assembly that references this one can implement the interface.
            Assembly foundation = typeof(IDependencyConfigurationAction).Assembly;
            string foundationName = foundation.GetName().Name;
            List<Type> actions = new List<Type>();
            foreach (Assembly assembly in assemblies)
            {
                if (assembly != foundation && !assembly.GetReferencedAssemblies().Any(r => r.Name == foundationName))
                    continue;
                foreach (Type type in LoadableTypes(assembly))
                    if (type.IsClass && !type.IsAbstract && typeof(IDependencyConfigurationAction).IsAssignableFrom(type))
                        actions.Add(type);
            }
            return actions;
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
