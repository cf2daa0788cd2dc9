using System;

namespace ParserInterfaces
{
    /// <summary>
    /// One audited operation, as the parsers read it and the data access layer stores it.
    /// </summary>
    public class AuditEvent
    {
        public DateTime When { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string Operation { get; set; }
        public string Who { get; set; }
    }
}
