/*
 * Storage for event batches, with a preparation step separate from saving.
 */
using System.Collections.Generic;

namespace ParserInterfaces
{
    public interface IDalEvents
    {
        void CreateRepository();
        bool SaveData(IEnumerable<AuditEvent> events);
    }
}
