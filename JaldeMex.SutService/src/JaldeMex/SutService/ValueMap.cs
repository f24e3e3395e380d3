/*
 * Lets a generic dictionary round-trip through XmlSerializer, which cannot handle Dictionary
 * directly. Each entry is written as an item element that holds a key element and a value element,
 * each serialized by its own XmlSerializer. ReadXml expects exactly the layout WriteXml produces,
 * and the protected constructor keeps binary serialization of the base Dictionary working.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace JaldeMex.SutService
{
    [Serializable]
    [XmlRoot("Dictionary")]
    public class ValueMap<TKey, TValue>
       : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors

        public ValueMap()
        {
        }

        /// <summary>
        /// Binary formatters call this to rebuild the instance; the base Dictionary restores its
        /// entries from SerializationInfo.
        /// </summary>
        protected ValueMap(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Read runs even for an empty element, so the caller's reader moves past the empty
            // Dictionary element before the early return.
            var wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key, so a document with repeated keys aborts the read
                // partway.
                Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace so the loop test sees the next item or the closing element
                // rather than a text node.
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Only the items are written; XmlSerializer writes the enclosing Dictionary element
            // around this output.
            foreach (TKey key in Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
