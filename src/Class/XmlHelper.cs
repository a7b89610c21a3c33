namespace CytaRa.Class
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using CytaRa.Model;

    public class XmlHelper : IXmlHelper
    {
        private static object _insLocker = new object();
        private static XmlHelper ins;

        public static XmlHelper Instance
        {
            get
            {
                if (ins == null)
                {
                    lock (_insLocker)
                    {
                        if (ins == null)
                        {
                            ins = new XmlHelper();
                        }
                    }
                }
                return ins;
            }
        }

        public void SaveToXml(string path, Dictionary<string, string> dic)
        {
            if (!string.IsNullOrEmpty(path) && (dic != null))
            {
                XDocument document = new XDocument();
                XElement element = new XElement("AutoConfig");
                foreach (KeyValuePair<string, string> pair in dic)
                {
                    element.SetElementValue(pair.Key, pair.Value);
                }
                element.Save(path);
            }
        }

        public void SaveToXml(string path, List<UpdateInfo> info)
        {
            if (!string.IsNullOrEmpty(path) && (info != null))
            {
                XDocument document = new XDocument();
                XElement element = new XElement("AutoConfig");
                foreach (UpdateInfo info2 in info)
                {
                    element.SetElementValue("Version", info2.Version);
                    element.SetElementValue("UpdateContent", info2.UpdateContent);
                    element.SetElementValue("DownLoadUrl", info2.DownLoadUrl);
                    element.SetElementValue("Time", info2.Time);
                    element.SetElementValue("Size", info2.Size);
                    element.SetElementValue("DownloadFileUnit", info2.DownloadFileUnit);
                    element.SetElementValue("SoftName", info2.SoftName);
                    element.SetElementValue("AutoUpdateToolUrl", info2.AutoUpdateToolUrl);
                    element.SetElementValue("ToolVersion", info2.ToolVersion);
                    element.SetElementValue("VersionXml", info2.VersionXml);
                }
                element.Save(path);
            }
        }

        public XDocument ReadFromXml(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                return XDocument.Load(path);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public XElement ReadFromXml(XDocument document)
        {
            if (document != null)
            {
                return document.Root;
            }
            return null;
        }

        public Dictionary<string, string> ReadConfigOfManuscript(string path)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            XDocument document = this.ReadFromXml(path);
            XElement element = this.ReadFromXml(document);
            if (element == null)
            {
                return null;
            }
            IEnumerable<XElement> enumerable = element.Elements();
            foreach (XElement element2 in enumerable)
            {
                dictionary.Add(element2.Name.ToString(), element2.Value);
            }
            return dictionary;
        }

        public UpdateInfo ReadVersionConfig(Stream s)
        {
            XDocument document;
            XmlReaderSettings settings = new XmlReaderSettings {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            using (XmlReader reader = XmlReader.Create(s, settings))
            {
                document = XDocument.Load(reader);
            }
            XElement element = this.ReadFromXml(document);
            if (element == null)
            {
                return null;
            }
            IEnumerable<XElement> enumerable = element.Elements();
            return new UpdateInfo {
                DownLoadUrl = enumerable.Where(p => p.Name == "DownLoadUrl").Select(x => x.Value).First(),
                Version = enumerable.Where(p => p.Name == "Version").Select(x => x.Value).First(),
                Size = enumerable.Where(p => p.Name == "Size").Select(x => x.Value).First(),
                Time = enumerable.Where(p => p.Name == "Time").Select(x => x.Value).First(),
                UpdateContent = enumerable.Where(p => p.Name == "UpdateContent").Select(x => x.Value).First(),
                DownloadFileUnit = enumerable.Where(p => p.Name == "DownloadFileUnit").Select(x => x.Value).First(),
                SoftName = enumerable.Where(p => p.Name == "SoftName").Select(x => x.Value).First(),
                AutoUpdateToolUrl = enumerable.Where(p => p.Name == "AutoUpdateToolUrl").Select(x => x.Value).First(),
                ToolVersion = enumerable.Where(p => p.Name == "ToolVersion").Select(x => x.Value).First(),
                VersionXml = enumerable.Where(p => p.Name == "VersionXml").Select(x => x.Value).First()
            };
        }
    }
}
