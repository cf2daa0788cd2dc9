/*
 * Runs FilesToDBMover and XMLToDBMover end to end against the PostgreSQL that MoverFixture points
 * at. Each test lays out folders of event files, runs a move, then checks the rows in
 * audit_events, the files and folders left behind, and what was logged. A folder holding
 * DeleteFlag.txt is expected to disappear once everything in it has moved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using ParserInterfaces;
using Xunit;

namespace DataMover.Tests
{
    public class MoverTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh folder and database
        /// name.
        /// </summary>
        private readonly MoverFixture fx = new MoverFixture();

        [Fact]
        public void MoveData_MovesEventsRemovesTheFlaggedFolderAndStops()
        {
            string dir = fx.Folder("20261213", new Dictionary<string, object>
            {
                ["a.json"] = new[] { fx.Event("Read"), fx.Event("Write") },
                ["b.json"] = new[] { fx.Event("Delete") },
                ["DeleteFlag.txt"] = "done"
            });
            var mover = fx.Mover();
            var batches = new List<int>();
            string stopped = null;
            // Only the total is checked: the batches must add up to the three events written,
            // however they are split.
            mover.FillList = events => batches.Add(events.Count());
            mover.StopNotification += name => stopped = name;

            mover.MoveData("JSON");

            // StoredOperations orders by operation, so the expected list is sorted whatever the
            // file order.
            Assert.Equal(new[] { "Delete", "Read", "Write" }, fx.StoredOperations());
            Assert.Equal(3, batches.Sum());
            Assert.False(Directory.Exists(dir));
            Assert.True(File.Exists(Path.Combine(fx.Root, "SQLTimeStamp.txt")));
            Assert.Equal("Files(JSON)", stopped);
            // Success is recorded under a registry key built from the component name and the
            // format given to MoveData.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SysazoAuditor Suite\SysazoAuditor Suite\ActLogs\Files(JSON)\JSON"))
                Assert.StartsWith("Data Insertion Successful on : ", (string)key.GetValue("DT_INST"));
        }

        [Fact]
        public void MoveData_KeepsEventsInTempStorageWhileTheDatabaseIsDownAndReplaysThem()
        {
            string dir = fx.Folder("20261213", new Dictionary<string, object>
            {
                ["a.json"] = new[] { fx.Event("Read") },
                ["DeleteFlag.txt"] = "done"
            });
            var down = (DatabaseInfo)fx.Database.Clone();
            // A copy with an unreachable port, so the fixture's own settings stay usable for the
            // replay.
            down.Port = 1;

            fx.Mover(down).MoveData("JSON");

            string temp = Path.Combine(fx.Root, "TempStorage");
            // The flagged folder goes even with the database down, because its events now sit in
            // TempStorage as one XML file.
            Assert.False(Directory.Exists(dir));
            Assert.Single(Directory.GetFiles(temp, "*.xml"));
            Assert.True(File.Exists(Path.Combine(fx.Root, "ErrorLogs", "ErrorLog.txt")));

            // The replay of TempStorage is awaited by polling up to 100 times at 200 ms, about 20
            // seconds.
            fx.Mover().MoveData("JSON");
            for (int i = 0; i < 100 && Directory.GetFiles(temp).Any(); i++)
                Thread.Sleep(200);

            Assert.Empty(Directory.GetFiles(temp));
            Assert.Equal(new[] { "Read" }, fx.StoredOperations());
        }

        [Fact]
        public void MoveDataDelayed_DropsEventsAlreadyStoredWithinTheWindow()
        {
            fx.Folder("1", new Dictionary<string, object> { ["a.json"] = new[] { fx.Event("Read") }, ["DeleteFlag.txt"] = "" });
            // The second folder repeats the stored Read, which has the fixture's shared time, and
            // adds Write.
            fx.Mover().MoveDataDelayed("JSON");
            fx.Folder("2", new Dictionary<string, object> { ["b.json"] = new[] { fx.Event("Read"), fx.Event("Write") }, ["DeleteFlag.txt"] = "" });

            fx.Mover().MoveDataDelayed("JSON");

            Assert.Equal(new[] { "Read", "Write" }, fx.StoredOperations());
            Assert.Empty(Directory.GetDirectories(fx.RawData));
            // Two events built alike count as one under EqualityComparerAuditEvent, which is what
            // lets the repeat be dropped.
            Assert.Single(new[] { fx.Event("Read"), fx.Event("Read") }.Distinct(new EqualityComparerAuditEvent()));
        }

        [Fact]
        public void MoveDataDelayed_KeepsTheDefaultWindowWhenTimeFileLinesDoNotParse()
        {
            fx.Folder("1", new Dictionary<string, object> { ["a.json"] = new[] { fx.Event("Read") }, ["DeleteFlag.txt"] = "" });
            fx.Mover().MoveDataDelayed("JSON");
            // Lines that are not dates are expected to leave the default window in force, so the
            // repeated Read is still dropped.
            string dir = fx.Folder("2", new Dictionary<string, object> { ["b.json"] = new[] { fx.Event("Read") }, ["TimeFile.txt"] = "not a date\nnor this" });

            fx.Mover().MoveDataDelayed("JSON");

            Assert.Equal(new[] { "Read" }, fx.StoredOperations());
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void MoveData_KeepsFilesThatFailAndRemovesOnlyFlaggedFolders()
        {
            // The truncated array fails and stays, the empty file yields no events and is removed,
            // and the failure keeps the flagged folder.
            string kept = fx.Folder("1", new Dictionary<string, object>
            {
                ["good.json"] = new[] { fx.Event("Read") },
                ["bad.json"] = "[{\"When\":",
                ["empty.json"] = null,
                ["DeleteFlag.txt"] = ""
            });
            string unflagged = fx.Folder("2", new Dictionary<string, object> { ["c.json"] = new[] { fx.Event("Write") } });

            fx.Mover().MoveData("JSON");

            Assert.Equal(new[] { "Read", "Write" }, fx.StoredOperations());
            // Ordinal order puts upper-case D before b.
            Assert.Equal(new[] { "DeleteFlag.txt", "bad.json" }, Directory.GetFiles(kept).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.True(Directory.Exists(unflagged));
            Assert.Empty(Directory.GetFiles(unflagged));
        }

        [Fact]
        public void XMLToDBMover_MovesXmlFilesAndKeepsOnesThatFail()
        {
            string source = Path.Combine(fx.Root, "Events");
            Directory.CreateDirectory(source);
            using (var stream = File.Create(Path.Combine(source, "a.xml")))
                new XmlSerializer(typeof(List<AuditEvent>)).Serialize(stream, new List<AuditEvent> { fx.Event("Read"), fx.Event("Write") });
            File.WriteAllText(Path.Combine(source, "bad.xml"), "<ArrayOfAuditEvent>");

            // Files that deserialize are stored and removed, while bad.xml, an unclosed element,
            // stays.
            new XMLToDBMover(source, fx.Database) { ComponentName = "Files" }.MoveData("JSON");

            Assert.Equal(new[] { "Read", "Write" }, fx.StoredOperations());
            Assert.Equal(new[] { "bad.xml" }, Directory.GetFiles(source).Select(Path.GetFileName));
        }
    }
}
