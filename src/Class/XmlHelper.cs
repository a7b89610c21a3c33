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
            UpdateInfo info = new UpdateInfo {
                DownLoadUrl = enumerable.Where<XElement>(p => p.Name == "DownLoadUrl").Select<XElement, string>(x => x.Value).First<string>(),
                Version = enumerable.Where<XElement>(p => p.Name == "Version").Select<XElement, string>(x => x.Value).First<string>(),
                Size = enumerable.Where<XElement>(p => p.Name == "Size").Select<XElement, string>(x => x.Value).First<string>(),
                Time = enumerable.Where<XElement>(p => p.Name == "Time").Select<XElement, string>(x => x.Value).First<string>(),
                UpdateContent = enumerable.Where<XElement>(p => p.Name == "UpdateContent").Select<XElement, string>(x => x.Value).First<string>(),
                DownloadFileUnit = enumerable.Where<XElement>(p => p.Name == "DownloadFileUnit").Select<XElement, string>(x => x.Value).First<string>(),
                SoftName = enumerable.Where<XElement>(p => p.Name == "SoftName").Select<XElement, string>(x => x.Value).First<string>(),
                AutoUpdateToolUrl = enumerable.Where<XElement>(p => p.Name == "AutoUpdateToolUrl").Select<XElement, string>(x => x.Value).First<string>(),
                ToolVersion = enumerable.Where<XElement>(p => p.Name == "ToolVersion").Select<XElement, string>(x => x.Value).First<string>(),
                VersionXml = enumerable.Where<XElement>(p => p.Name == "VersionXml").Select<XElement, string>(x => x.Value).First<string>()
            };
            return info;
        }
    }
}
