/*
 * Converts message objects to XML strings and parses strings or streams back into message types,
 * keeping one serializer per type in a static cache. Serialization writes through the UTF-8 string
 * writer, so the XML declaration names UTF-8.
 */
using HeadSet;
using HeadSet.Log;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using static HeadSet.LogExtension;
using static HeadSet.HeadSetMgr;

namespace HeadSets.Fenlanix
{
    internal static class XmlExtension
    {
        /// <summary>
        /// ConvertToXmlMsg
        /// </summary>
        public static string ToXmlMsg<T>(this T xml) where T : class, IXml
        {
            // Uses the runtime type, so an object passed through a more general reference is still
            // written with its own root and elements.
            XmlSerializer xmlSerializer = CreateDefaultXmlSerializer(xml.GetType());

            using (var writer = new StringWriterUTF8())
            {
                xmlSerializer.Serialize(writer, xml);
                return writer.ToString();
            }
        }

        /// <summary>
        /// XmlToStruct
        /// </summary>
        public static T ToXml<T>(this System.IO.Stream xmlStream) where T : class, IXml
        {
            XmlSerializer xmlSerializer = CreateDefaultXmlSerializer(typeof(T));

            // Deserialize throws InvalidOperationException when the root element does not match
            // the XmlRoot of T.
            return xmlSerializer.Deserialize(xmlStream) as T;
        }

        /// <summary>
        /// XmlToStruct
        /// </summary>
        public static T ToXml<T>(this string xmlMsg) where T : class, IXml
        {
            using (var reader = new System.IO.StringReader(xmlMsg))
            {
                XmlSerializer xmlSerializer = CreateDefaultXmlSerializer(typeof(T));
                return xmlSerializer.Deserialize(reader) as T;
            }
        }

        /// <summary>
        /// Cache XmlSerializer
        /// </summary>
        static readonly Dictionary<Type, XmlSerializer> xmlSerializers = new Dictionary<Type, XmlSerializer>();

        /// <summary>
        /// Create Default XmlSerializer
        /// </summary>
        private static XmlSerializer CreateDefaultXmlSerializer(Type type)
        {
            XmlSerializer xmlSerializer;
            if (!xmlSerializers.TryGetValue(type, out xmlSerializer))
            {
                var importer = new XmlReflectionImporter();
                // The framework does not reuse serializers built from a type mapping the way it
                // reuses the XmlSerializer(Type) constructor, so this dictionary keeps each one
                // and avoids generating a new one on every call.
                xmlSerializer = new XmlSerializer(importer.ImportTypeMapping(type));
                xmlSerializers[type] = xmlSerializer;
            }

            return xmlSerializer;
        }
    }
}
