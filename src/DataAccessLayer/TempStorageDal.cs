using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ParserInterfaces;

namespace DataAccessLayer
{
    /// <summary>
    /// Keeps events that could not reach the database as XML files in one folder, in the form
    /// that XMLToDBMover reads back.
    /// </summary>
    public class TempStorageDal : IDalEvents
    {
        private readonly string folder;

        public TempStorageDal(string folder)
        {
            this.folder = folder;
        }

        public void CreateRepository()
        {
            Directory.CreateDirectory(this.folder);
        }

        public bool SaveData(IEnumerable<AuditEvent> events)
        {
            string file = Path.Combine(this.folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".xml");
            using (FileStream stream = File.Create(file))
            {
                new XmlSerializer(typeof(List<AuditEvent>)).Serialize(stream, events.ToList());
            }
            return true;
        }
    }
}
