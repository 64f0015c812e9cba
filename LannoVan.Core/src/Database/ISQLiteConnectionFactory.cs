using SQLite;

namespace LannoVan.Core.Database
{
    /// <summary>
    /// Describes a SQLite connection factory.
    /// </summary>
    /// <remarks>
    /// <para>We wrap the factory in an interface so that it can be registered and resolved in our IoC container.</para>
    /// </remarks>
    public interface ISQLiteConnectionFactory
    {
        /// <summary>
        /// Returns the asynchronous SQLite-net connection that database code runs its queries
        /// against.
        /// </summary>
        SQLiteAsyncConnection GetConnection();
    }
}
