/*
 * Abstracts how database code obtains an asynchronous SQLite connection.
 */
using SQLite;

namespace LannoVan.Database
{
	public interface ISQLiteConnectionFactory
	{
		SQLiteAsyncConnection GetConnection();
	}
}
