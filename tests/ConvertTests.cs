/*
 * Exercises the JSON, XML and binary conversion extensions on a small serializable Product that
 * has a non-ASCII name and a fixed date, and checks that each format reads back the same values.
 * JSON dates use the configured layout unless the call passes one. The XML helpers differ in
 * declaration, namespaces and encoding. The XML readers must reject a DOCTYPE.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Xunit;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    /// <summary>
    /// Serializable is required for the BinaryFormatter that reads the output of Serialize below.
    /// </summary>
    [Serializable]
    public class Product
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime Made { get; set; }
    }

    public class ConvertTests
    {
        private static readonly Product Sample = new Product { Id = 3, Name = "茶", Made = new DateTime(2021, 5, 6, 7, 8, 9) };

        [Fact]
        public void JsonUsesTheConfiguredDateFormatUnlessTheCallGivesOne()
        {
            string json = Sample.ToJson();
            // The expected text pins both the default date layout and the writer's space after the
            // colon, so a change to either one breaks this match.
            Assert.Contains("\"Made\": \"2021/05/06 07:08:09\"", json);
            Product back = json.ParseJson<Product>();
            Assert.Equal(Sample.Made, back.Made);
            Assert.Equal("茶", back.Name);

            // A format given to ToJson replaces the default, and ParseJson needs the same format
            // to read the value back; that date has no time part.
            Assert.Contains("\"Made\": \"06.05.2021\"", Sample.ToJson("dd.MM.yyyy"));
            Assert.Equal(new DateTime(2021, 5, 6), "{\"Made\":\"06.05.2021\"}".ParseJson<Product>("dd.MM.yyyy").Made);
        }

        [Fact]
        public void JsonArraysAndListsRoundTrip()
        {
            IList<Product> list = new List<Product> { Sample, new Product { Id = 4 } };
            Product[] fromList = list.ToJson().ParseJsonArray<Product>();
            Assert.Equal(new[] { 3, 4 }, Array.ConvertAll(fromList, p => p.Id));

            Product[] fromArray = new[] { Sample }.ToJson().ParseJsonArray<Product>();
            Assert.Equal(Sample.Made, Assert.Single(fromArray).Made);

            // Parsing an object, rather than an array, as an array throws instead of giving null
            // or an empty array.
            Assert.ThrowsAny<Exception>(() => "{\"Id\":1}".ParseJsonArray<Product>());
        }

        [Fact]
        public void XmlConvertWritesPlainXmlAndReadsItBack()
        {
            string xml = Sample.ToXml();
            // ToXml with no arguments writes no declaration and no xsi namespace, so the output
            // starts at the root element; ToXml(false, false) keeps both.
            Assert.StartsWith("<Product><Id>3</Id><Name>茶</Name>", xml);
            Assert.Equal(Sample.Made, xml.ToXml<Product>().Made);
            Assert.StartsWith("<?xml", Sample.ToXml(false, false));
            Assert.Contains("xmlns:xsi", Sample.ToXml(false, false));
        }

        [Fact]
        public void TypesSerializeToXmlStringsFilesAndBinary()
        {
            string xml = Sample.SerializeXml();
            // SerializeXml declares utf-16, the encoding of a .NET string.
            Assert.Contains("utf-16", xml);
            Assert.Equal("茶", xml.DeserializeXml<Product>().Name);
            Assert.Equal(3, ((Product)Types.Deserialize(xml, typeof(Product))).Id);

            // A random temp name keeps parallel runs from sharing the file, and the finally block
            // deletes the file even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Sample.SerializeXmlFile(file);
                Assert.Equal(Sample.Made, Types.DeserializeXmlFile<Product>(file).Made);
            }
            finally
            {
                File.Delete(file);
            }

            byte[] binary = Sample.Serialize();
            Assert.Equal("茶", ((Product)new BinaryFormatter().Deserialize(new MemoryStream(binary))).Name);
        }

        [Fact]
        public void XmlReadersRefuseADoctype()
        {
            // The DOCTYPE defines an entity. The reader's XmlException arrives wrapped in an
            // InvalidOperationException, which is why the test checks the inner exception.
            var error = Assert.Throws<InvalidOperationException>(() => "<!DOCTYPE Product [<!ENTITY e \"x\">]><Product><Name>&e;</Name></Product>".DeserializeXml<Product>());
            Assert.IsType<XmlException>(error.InnerException);
        }
    }
}
