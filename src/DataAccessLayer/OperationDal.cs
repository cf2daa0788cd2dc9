/*
 * Lists the distinct non-null operation values of audit_events, one SampleTable per value, reading
 * them fully into memory before the connection closes.
 */
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using ParserInterfaces;

namespace DataAccessLayer
{
    public class OperationDal : IDal<SampleTable>
    {
        private readonly string connectionString;

        public OperationDal(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Reads the distinct operation names of the stored events.
        /// </summary>
        public IQueryable<SampleTable> Search()
        {
            List<SampleTable> operations = new List<SampleTable>();
            using (NpgsqlConnection connection = new NpgsqlConnection(this.connectionString))
            {
                connection.Open();
                // NULL operations are filtered out in SQL, so GetString never meets a null.
                // DISTINCT fixes no order: stored Read, Write and Read give two rows in no
                // guaranteed sequence.
                using (NpgsqlDataReader reader = new NpgsqlCommand("SELECT DISTINCT operation FROM audit_events WHERE operation IS NOT NULL", connection).ExecuteReader())
                {
                    while (reader.Read())
                        operations.Add(new SampleTable { Name = reader.GetString(0) });
                }
            }
            return operations.AsQueryable();
        }
    }
}
