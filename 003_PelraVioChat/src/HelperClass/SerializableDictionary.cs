using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;

namespace PelraVio.Chat.HelperClass
{
    /// <summary>
    /// Internal dictionary class, used for convert dictionary to xml.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    [Serializable]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Default constructors
        /// </summary>
        public SerializableDictionary()
            : base()
        {
        }

        #endregion Constructors

        #region IXmlSerializable members

        /// <summary>
        /// If you add code,you should also modify WriteXml and ReadXml.
        /// </summary>
        /// <param name="write"></param>
        public void WriteXml(XmlWriter write)
        {
            // Each entry is written as SerializableDictionary/key/value, and ReadXml expects
            // exactly this nesting.
            XmlSerializer keySer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSer = new XmlSerializer(typeof(TValue));

            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                write.WriteStartElement("SerializableDictionary");
                write.WriteStartElement("key");
                keySer.Serialize(write, pair.Key);
                write.WriteEndElement();
                write.WriteStartElement("value");
                valueSer.Serialize(write, pair.Value);
                write.WriteEndElement();
                write.WriteEndElement();
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // Steps past the wrapper element's start tag; an empty wrapper written as a
            // self-closing tag has no end tag, so the method returns right after it.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;
            XmlSerializer keySer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSer = new XmlSerializer(typeof(TValue));
            // Reads entries until the wrapper's end tag; the entry order follows the XML.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("SerializableDictionary");
                reader.ReadStartElement("key");//key 是从外部元素开始读的。先read 进去，再读里面的
                TKey key = (TKey)keySer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // Add throws on a duplicate key, so XML holding a repeated key fails to load.
                this.Add(key, value);
                // Skips whitespace between entries so NodeType is checked on the next element.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        #endregion IXmlSerializable members
    }
}
