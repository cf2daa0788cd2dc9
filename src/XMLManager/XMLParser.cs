using System;
using System.IO;
using System.Xml.Serialization;
using Errors;

namespace XMLManager
{
    public class XMLParser
    {
        /// <summary>
        /// Reads the file as an object of the given type with XmlSerializer.
        /// </summary>
        public object ParseXML(string fileName, Type type)
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                throw new SysazoCustomException("Parsing of " + fileName + " failed", ex);
            }
        }
    }
}
