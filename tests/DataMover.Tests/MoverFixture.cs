using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Npgsql;
using ParserInterfaces;

namespace DataMover.Tests
{
    /// <summary>
    /// A source folder laid out as a host lays it (ROOT/RawData/dated folders) and a new database
    /// on the throwaway PostgreSQL whose port DATAMOVER_TEST_PGPORT names.
    /// </summary>
    public class MoverFixture
    {
        public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("DATAMOVER_TEST_PGPORT") ?? "5432");
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"));
        public readonly DatabaseInfo Database = new DatabaseInfo
        {
            Server = "127.0.0.1",
            Port = Port,
            Database = "dm_" + Guid.NewGuid().ToString("N"),
            UserName = "postgres",
            Password = ""
        };

        public string RawData => Path.Combine(Root, "RawData");

        public MoverFixture()
        {
            Directory.CreateDirectory(RawData);
        }

        /// <summary>Five minutes ago, to the second, the same for every event of one test.</summary>
        private readonly DateTime when = new DateTime(DateTime.Now.AddMinutes(-5).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);

        public AuditEvent Event(string operation)
        {
            return new AuditEvent
            {
                When = when,
                ObjectName = @"C:\data\report.docx",
                ObjectType = "File",
                Operation = operation,
                Who = "alice"
            };
        }

        /// <summary>Writes a dated folder under RawData: file name to content, null content for an empty file.</summary>
        public string Folder(string name, Dictionary<string, object> files)
        {
            string dir = Path.Combine(RawData, name);
            Directory.CreateDirectory(dir);
            foreach (var file in files)
                File.WriteAllText(Path.Combine(dir, file.Key), file.Value as string ?? (file.Value == null ? "" : JsonConvert.SerializeObject(file.Value)));
            return dir;
        }

        public FilesToDBMover Mover(DatabaseInfo database = null)
        {
            return new FilesToDBMover(RawData, database ?? Database) { ComponentName = "Files(JSON)", StopProcess = true };
        }

        public List<string> StoredOperations()
        {
            var operations = new List<string>();
            using (var connection = new NpgsqlConnection($"Host=127.0.0.1;Port={Port};Username=postgres;Database={Database.Database}"))
            {
                connection.Open();
                using (var reader = new NpgsqlCommand("SELECT operation FROM audit_events ORDER BY operation", connection).ExecuteReader())
                    while (reader.Read())
                        operations.Add(reader.GetString(0));
            }
            return operations;
        }
    }
}
