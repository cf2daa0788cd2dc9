using System;

namespace ParserInterfaces
{
    /// <summary>
    /// The destination database's connection details. InfoUpdated tells the movers to rebuild
    /// their repository before the next save.
    /// </summary>
    public class DatabaseInfo : ICloneable
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool InfoUpdated { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
