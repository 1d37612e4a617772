/*
 * Extension methods convert between objects and XML strings with XmlSerializer. ToXml called on an
 * object serialises it, and ToXml<T> called on a string deserialises the string into T.
 */
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// Xml解析转换器
    /// </summary>
    public static class XmlConvert
    {
        public static string ToXml<T>(this T obj, bool omitXmlDeclaration = true, bool removeDefaultNamespace = true)
        {
            MemoryStream stream = new MemoryStream();
            // UTF-8 without a byte order mark, so the returned string has no leading BOM
            // character.
            XmlWriter xmlWriter = XmlWriter.Create(stream, new XmlWriterSettings { OmitXmlDeclaration = omitXmlDeclaration, Encoding = new UTF8Encoding(false) });
            XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();


            if (removeDefaultNamespace)
                xmlNamespaces.Add(string.Empty, string.Empty);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            xmlSerializer.Serialize(xmlWriter, obj, xmlNamespaces);
            return Encoding.UTF8.GetString(stream.ToArray());
        }



        public static T ToXml<T>(this string str) where T : class
        {
            return str.ToXml<T>(Encoding.UTF8);
        }


        public static T ToXml<T>(this string str, Encoding encoding) where T : class
        {
            XmlReader reader
                    = XmlReader.Create(new StringReader(str), new XmlReaderSettings());

            var serializer = new XmlSerializer(typeof(T));

            // Deserialize throws InvalidOperationException when the XML does not match T.
            return (T)serializer.Deserialize(reader);
        }
    }
}
