/*
 * Opens an async SQLite connection to LannoVan.db3 in the app's personal folder; each call builds
 * a new connection to the same file.
 */
using LannoVan.Core.Database;
using SQLite;
using System;
using System.IO;

namespace LannoVan.Droid.Database
{
    public class SQLiteConnectionFactory : ISQLiteConnectionFactory
    {
        public SQLiteAsyncConnection GetConnection()
        {
            var dbFileName = "LannoVan.db3";
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(documentsPath, dbFileName);

            // DateTime values are stored as tick counts.
            var connection = new SQLiteAsyncConnection(path, storeDateTimeAsTicks: true);
            return connection;
        }
    }
}
