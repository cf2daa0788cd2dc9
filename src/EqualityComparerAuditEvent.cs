using ParserInterfaces;
using System.Collections.Generic;

namespace DataMover
{
    /// <summary>
    /// Compares audit events on When, ObjectName, ObjectType, Operation and Who only.
    /// </summary>
    public class EqualityComparerAuditEvent : IEqualityComparer<AuditEvent>
    {
        public bool Equals(AuditEvent x, AuditEvent y)
        {
            return x.When == y.When &&
                x.ObjectName == y.ObjectName &&
                x.ObjectType == y.ObjectType &&
                x.Operation == y.Operation &&
                x.Who == y.Who;
        }

        /// <summary>
        /// The hash comes from the compared fields, so equal events share it.
        /// </summary>
        public int GetHashCode(AuditEvent obj)
        {
            return new { obj.When, obj.ObjectName, obj.ObjectType, obj.Operation, obj.Who }.GetHashCode();
        }
    }
}
