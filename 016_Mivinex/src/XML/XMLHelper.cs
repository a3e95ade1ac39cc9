using System.IO;
using System.Xml;

namespace Mivinex.XML
{
    public static class XMLHelper
    {
        /// <summary>
        /// Sets the text of the node nodeName under the node at parentXPath, creating the node when
        /// it is missing. A missing file is created with a root element named after the last step
        /// of parentXPath (e.g. "//config" gives &lt;config&gt;). Returns false when the parent is
        /// not found.
        /// </summary>
        public static bool CreateOrUpdateXmlNodeByXPath(string xmlFile, string parentXPath, string nodeName, string innerText)
        {
            var doc = new XmlDocument();
            if (File.Exists(xmlFile))
            {
                doc.Load(xmlFile);
            }
            else
            {
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(doc.CreateElement(parentXPath.Substring(parentXPath.LastIndexOf('/') + 1)));
            }
            XmlNode parent = doc.SelectSingleNode(parentXPath);
            if (parent == null)
            {
                return false;
            }
            XmlNode node = parent.SelectSingleNode(nodeName);
            if (node == null)
            {
                node = parent.AppendChild(doc.CreateElement(nodeName));
            }
            node.InnerText = innerText;
            doc.Save(xmlFile);
            return true;
        }

        /// <summary>
        /// The first node that xpath selects in the file, or null when the file or the node is
        /// missing.
        /// </summary>
        public static XmlNode GetXmlNodeByXpath(string xmlFile, string xpath)
        {
            if (!File.Exists(xmlFile))
            {
                return null;
            }
            var doc = new XmlDocument();
            doc.Load(xmlFile);
            return doc.SelectSingleNode(xpath);
        }
    }
}
