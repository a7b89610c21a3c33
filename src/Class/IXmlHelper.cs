/*
 * Contract for reading an XML file and its root, and for saving key-value pairs.
 */
namespace CytaRa.Class
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    internal interface IXmlHelper
    {
        XDocument ReadFromXml(string path);
        XElement ReadFromXml(XDocument document);
        void SaveToXml(string path, Dictionary<string, string> dic);
    }
}
