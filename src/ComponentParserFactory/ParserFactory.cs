using ParserFactory;
using ParserInterfaces;

namespace ComponentParserFactory
{
    /// <summary>
    /// Gives the parser for a component's event files.
    /// </summary>
    public class ParserFactory
    {
        public IParser GetParser(string compType, string componentName)
        {
            return new JSONParser();
        }
    }
}
