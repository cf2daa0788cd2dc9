/*
 * Turns a DatabaseInfo into an Npgsql connection string, aimed either at the maintenance database
 * or at the destination one. Both public methods go through the private overload and differ only
 * in the Database value.
 */
using Npgsql;
using ParserInterfaces;

namespace DataAccessLayer
{
    public static class ConnectionStringBuilder
    {
        /// <summary>
        /// Connects to the server itself, through its "postgres" database, to create the
        /// destination database.
        /// </summary>
        public static string Build(DatabaseInfo info)
        {
            return Build(info, "postgres");
        }

        /// <summary>
        /// Usable only once the destination database exists, which DalEvents ensures through Build
        /// first.
        /// </summary>
        public static string BuildWithDatabase(DatabaseInfo info)
        {
            return Build(info, info.Database);
        }

        private static string Build(DatabaseInfo info, string database)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder
            {
                Host = info.Server,
                Port = info.Port,
                Database = database,
                Username = info.UserName,
                Password = info.Password
            };
            return builder.ConnectionString;
        }
    }
}
