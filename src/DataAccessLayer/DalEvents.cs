/*
 * Writes audit events to PostgreSQL and creates the destination database and its table on demand.
 * CreateRepository makes a first attempt and swallows any failure. repositoryReady records whether
 * creation succeeded, and SaveData repeats the creation while it is false, so a server that was
 * down at startup is picked up on the first save. SaveData either returns true or throws the
 * wrapped exception; it never returns false.
 */
using System;
using System.Collections.Generic;
using Errors;
using Npgsql;
using ParserInterfaces;

namespace DataAccessLayer
{
    /// <summary>
    /// Stores events in the audit_events table of the destination database.
    /// </summary>
    public class DalEvents : IDalEvents
    {
        private readonly DatabaseInfo info;
        /// <summary>
        /// Becomes true only after both the database and the table exist, and stays false after a
        /// failed attempt.
        /// </summary>
        private bool repositoryReady;

        public DalEvents(DatabaseInfo info)
        {
            this.info = info;
        }

        /// <summary>
        /// Creates the database and its table when missing. An unreachable server is left to
        /// SaveData, which tries again and reports the failure, so that events can still go to
        /// temporary storage.
        /// </summary>
        public void CreateRepository()
        {
            try
            {
                Create();
            }
            catch (Exception)
            {
                this.repositoryReady = false;
            }
        }

        private void Create()
        {
            // Connects to the maintenance database, because the destination database may not exist
            // yet. The lookup passes the name as a parameter.
            using (NpgsqlConnection server = new NpgsqlConnection(ConnectionStringBuilder.Build(this.info)))
            {
                server.Open();
                NpgsqlCommand exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", server);
                exists.Parameters.AddWithValue("name", this.info.Database);
                // CREATE DATABASE takes no parameters, so the name is quoted as an identifier with
                // embedded double quotes doubled; for example, my"db becomes "my""db".
                if (exists.ExecuteScalar() == null)
                    new NpgsqlCommand("CREATE DATABASE \"" + this.info.Database.Replace("\"", "\"\"") + "\"", server).ExecuteNonQuery();
            }
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionStringBuilder.BuildWithDatabase(this.info)))
            {
                connection.Open();
                // IF NOT EXISTS lets this step run again on every retry. The bigserial id means
                // callers never supply one.
                new NpgsqlCommand("CREATE TABLE IF NOT EXISTS audit_events (id bigserial PRIMARY KEY, event_time timestamp NOT NULL, " +
                                  "object_name text, object_type text, operation text, who text)", connection).ExecuteNonQuery();
            }
            this.repositoryReady = true;
        }

        /// <summary>
        /// Inserts all the events in one transaction.
        /// </summary>
        public bool SaveData(IEnumerable<AuditEvent> events)
        {
            try
            {
                if (!this.repositoryReady)
                    Create();
                using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionStringBuilder.BuildWithDatabase(this.info)))
                {
                    connection.Open();
                    using (NpgsqlTransaction transaction = connection.BeginTransaction())
                    {
                        // One insert per event inside the transaction. If any insert throws,
                        // Commit is never reached and disposing the transaction rolls it back, so
                        // a batch is stored whole or not at all.
                        foreach (AuditEvent evt in events)
                        {
                            NpgsqlCommand insert = new NpgsqlCommand("INSERT INTO audit_events (event_time, object_name, object_type, operation, who) " +
                                                                     "VALUES (@when, @objectName, @objectType, @operation, @who)", connection, transaction);
                            insert.Parameters.AddWithValue("when", evt.When);
                            // Null strings are passed as DBNull.Value so that they are stored as
                            // SQL NULL.
                            insert.Parameters.AddWithValue("objectName", (object)evt.ObjectName ?? DBNull.Value);
                            insert.Parameters.AddWithValue("objectType", (object)evt.ObjectType ?? DBNull.Value);
                            insert.Parameters.AddWithValue("operation", (object)evt.Operation ?? DBNull.Value);
                            insert.Parameters.AddWithValue("who", (object)evt.Who ?? DBNull.Value);
                            insert.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The database name goes into the message, and the original failure is kept as the
                // inner exception.
                throw new SysazoCustomException("Saving events to " + this.info.Database + " failed", ex);
            }
        }
    }
}
