/*
 * Turns the file at a path into a sequence of audit events.
 */
using System.Collections.Generic;

namespace ParserInterfaces
{
    public interface IParser
    {
        IEnumerable<AuditEvent> ParseEvents(string file);
    }
}
