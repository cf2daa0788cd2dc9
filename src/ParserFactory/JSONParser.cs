using System;
using System.Collections.Generic;
using System.IO;
using Errors;
using Newtonsoft.Json;
using ParserInterfaces;

namespace ParserFactory
{
    /// <summary>
    /// Reads a file holding a JSON array of events; an empty file gives null.
    /// </summary>
    public class JSONParser : IParser
    {
        public IEnumerable<AuditEvent> ParseEvents(string file)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<AuditEvent>>(File.ReadAllText(file));
            }
            catch (Exception ex)
            {
                throw new SysazoCustomException("Parsing of " + file + " failed", ex);
            }
        }
    }
}
