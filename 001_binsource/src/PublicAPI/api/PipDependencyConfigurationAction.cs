/*
 * Registers PipConnectionStringRepository as the container's implementation of
 * IConnectionStringRepository, so tenant connection strings are resolved by it.
 */
using eci.stg.api.foundation.dependencies;
using eci.stg.api.foundation.interfaces;

namespace PublicAPI.api
{
    public class PipDependencyConfigurationAction : IDependencyConfigurationAction
    {
        public void Configure(IDependencyContainer container)
        {
            container.RegisterType<IConnectionStringRepository, PipConnectionStringRepository>();
        }
    }
}
