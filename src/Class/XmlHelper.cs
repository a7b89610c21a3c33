/*
 * Reads and writes the flat updater config: a root AutoConfig element whose child elements each
 * hold one setting. Callers share one instance through Instance. Saving builds the tree from a
 * dictionary or an UpdateInfo list, and reading goes from file or stream to XDocument, then to the
 * root element, then to the values. ReadVersionConfig is the path the updater uses, mapping ten
 * named children onto an UpdateInfo.
 */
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
        /// <summary>
        /// Created on first use under double-checked locking, so several first callers at once
        /// still get a single instance.
        /// </summary>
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

        /// <summary>
        /// Keys become element names, so each must be a valid XML name; nothing is written when
        /// path is empty or dic is null.
        /// </summary>
        public void SaveToXml(string path, Dictionary<string, string> dic)
        {
            if (!string.IsNullOrEmpty(path) && (dic != null))
            {
                XElement element = new XElement("AutoConfig");
                foreach (KeyValuePair<string, string> pair in dic)
                {
                    element.SetElementValue(pair.Key, pair.Value);
                }
                element.Save(path);
            }
        }

        /// <summary>
        /// SetElementValue replaces an existing child with the same name, so with several items
        /// only the last item's values reach the file; a null property removes that element.
        /// </summary>
        public void SaveToXml(string path, List<UpdateInfo> info)
        {
            if (!string.IsNullOrEmpty(path) && (info != null))
            {
                XElement element = new XElement("AutoConfig");
                foreach (UpdateInfo item in info)
                {
                    element.SetElementValue("Version", item.Version);
                    element.SetElementValue("UpdateContent", item.UpdateContent);
                    element.SetElementValue("DownLoadUrl", item.DownLoadUrl);
                    element.SetElementValue("Time", item.Time);
                    element.SetElementValue("Size", item.Size);
                    element.SetElementValue("DownloadFileUnit", item.DownloadFileUnit);
                    element.SetElementValue("SoftName", item.SoftName);
                    element.SetElementValue("AutoUpdateToolUrl", item.AutoUpdateToolUrl);
                    element.SetElementValue("ToolVersion", item.ToolVersion);
                    element.SetElementValue("VersionXml", item.VersionXml);
                }
                element.Save(path);
            }
        }

        /// <summary>
        /// Returns null both for a missing file and for any load error.
        /// </summary>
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

        /// <summary>
        /// Each direct child of the root becomes one key/value pair, and a repeated element name
        /// makes Dictionary.Add throw; returns null when the file is missing or cannot be read.
        /// </summary>
        public Dictionary<string, string> ReadConfigOfManuscript(string path)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            XDocument document = this.ReadFromXml(path);
            XElement element = this.ReadFromXml(document);
            if (element == null)
            {
                return null;
            }
            IEnumerable<XElement> elements = element.Elements();
            foreach (XElement child in elements)
            {
                dictionary.Add(child.Name.ToString(), child.Value);
            }
            return dictionary;
        }

        public UpdateInfo ReadVersionConfig(Stream s)
        {
            XDocument document;
            // DTD processing is ignored and no resolver is set, so the parser fetches no external
            // entities from the downloaded config.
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
            // Each lookup takes the first child with that name; a missing child makes First throw
            // InvalidOperationException, which GetConfigInfo turns into a failed result.
            IEnumerable<XElement> elements = element.Elements();
            return new UpdateInfo {
                DownLoadUrl = elements.Where(p => p.Name == "DownLoadUrl").Select(x => x.Value).First(),
                Version = elements.Where(p => p.Name == "Version").Select(x => x.Value).First(),
                Size = elements.Where(p => p.Name == "Size").Select(x => x.Value).First(),
                Time = elements.Where(p => p.Name == "Time").Select(x => x.Value).First(),
                UpdateContent = elements.Where(p => p.Name == "UpdateContent").Select(x => x.Value).First(),
                DownloadFileUnit = elements.Where(p => p.Name == "DownloadFileUnit").Select(x => x.Value).First(),
                SoftName = elements.Where(p => p.Name == "SoftName").Select(x => x.Value).First(),
                AutoUpdateToolUrl = elements.Where(p => p.Name == "AutoUpdateToolUrl").Select(x => x.Value).First(),
                ToolVersion = elements.Where(p => p.Name == "ToolVersion").Select(x => x.Value).First(),
                VersionXml = elements.Where(p => p.Name == "VersionXml").Select(x => x.Value).First()
            };
        }
    }
}
