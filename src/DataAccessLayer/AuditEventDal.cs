/*
 * Loads every row of audit_events into memory over one Npgsql connection and returns the list as
 * an IQueryable. Any LINQ applied afterwards therefore runs in memory, not in SQL, and an empty
 * table gives an empty query.
 */
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using ParserInterfaces;

namespace DataAccessLayer
{
    public class AuditEventDal : IDal<AuditEvent>
    {
        private readonly string connectionString;

        public AuditEventDal(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Reads the stored events.
        /// </summary>
        public IQueryable<AuditEvent> Search()
        {
            List<AuditEvent> events = new List<AuditEvent>();
            using (NpgsqlConnection connection = new NpgsqlConnection(this.connectionString))
            {
                connection.Open();
                // Columns are read by position, so the ordinals below must follow this SELECT
                // order. event_time is NOT NULL in the table DalEvents creates, so only the other
                // four columns need the IsDBNull check.
                using (NpgsqlDataReader reader = new NpgsqlCommand("SELECT event_time, object_name, object_type, operation, who FROM audit_events", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        events.Add(new AuditEvent
                        {
                            When = reader.GetDateTime(0),
                            ObjectName = reader.IsDBNull(1) ? null : reader.GetString(1),
                            ObjectType = reader.IsDBNull(2) ? null : reader.GetString(2),
                            Operation = reader.IsDBNull(3) ? null : reader.GetString(3),
                            Who = reader.IsDBNull(4) ? null : reader.GetString(4)
                        });
                    }
                }
            }
            return events.AsQueryable();
        }
    }
}
