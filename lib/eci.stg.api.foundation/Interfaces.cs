namespace eci.stg.api.foundation.interfaces
{
    /// <summary>Gives the connection string of a tenant's database.</summary>
    public interface IConnectionStringRepository
    {
        string GetConnectionString(string tenantid);
    }

    /// <summary>A class of the application that registers its types in the dependency container at start.</summary>
    public interface IDependencyConfigurationAction
    {
        void Configure(IDependencyContainer container);
    }

    public interface IDependencyContainer
    {
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
        T Resolve<T>();
    }
}
