/*
 * Pins down the behaviour of the Types extension methods by example: conversion with fallbacks,
 * parsers with defaults, casts and type checks, byte encodings of numbers, strings and TLV frames,
 * attribute and reflection helpers, and the SqlDbType mapping. Goods supplies a type-level
 * FieldAttribute, two attributed properties, a read-only property without an attribute and a
 * method for the reflection calls. Each test covers unparsable text, null, DBNull and out-of-range
 * input next to the normal case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    [Field("goods", "a goods row")]
    public class Goods
    {
        [Field("goods_id")]
        public int Id { get; set; }

        [Field]
        public string Name { get; set; }

        /// <summary>
        /// Has neither a setter nor a FieldAttribute; its attribute lookup gives null and
        /// GetPropertyName leaves it out.
        /// </summary>
        public string Code { get { return null; } }

        public int Add(int a, int b) { return a + b; }
    }

    public class TypesTests
    {
        [Fact]
        public void ConvertTypeParsesIntoTheTargetType()
        {
            Assert.Equal(12, Types.ConvertType("12", typeof(int?)));
            // Unparsable text gives the target's default, but null input gives null even for int.
            Assert.Equal(0, Types.ConvertType("x", typeof(int)));
            Assert.Equal("5", Types.ConvertType(5, typeof(string)));
            Assert.Null(Types.ConvertType(null, typeof(int)));
            Assert.Throws<Exception>(() => Types.ConvertType("1", null));
        }

        [Fact]
        public void DbValuesAndConvertToFallBackToDefaults()
        {
            Assert.Equal("", DBNull.Value.DBVToString());
            Assert.Equal("3", 3.DBVToString());
            Assert.Equal(12, "12".DBValueToObj<int>());
            Assert.Equal(12, "12".DBValueToObj<int?>());
            // Unparsable text and DBNull both fall back to default(T).
            Assert.Equal(0, "abc".DBValueToObj<int>());
            Assert.Equal(0, DBNull.Value.DBValueToObj<int>());

            Assert.Equal(12, "12".ConvertTo<int>());
            Assert.Equal(7, "abc".ConvertTo(7));
            // With either flag value, the supplied default comes back for failed text and for
            // null.
            Assert.Equal(5, "abc".ConvertTo<int>(5, true));
            Assert.Equal(5, ((object)null).ConvertTo<int>(5, false));
            Assert.Equal("42", 42.ConvertTo<string>());
        }

        [Fact]
        public void NumberParsersUseTheDefaultOnFailure()
        {
            Assert.Equal(12, "12".ToInt());
            Assert.Equal(5, "x".ToInt(5));
            // A successful parse of 0 is returned, not the default.
            Assert.Equal(0, "0".ToInt(5));
            Assert.Equal((byte)200, "200".ToTinyInt());
            // 300 is outside the byte range, so the default 1 is used.
            Assert.Equal((byte)1, "300".ToTinyInt(1));
            Assert.Equal((short)-3, "-3".ToSmallInt());
            Assert.Equal(2.5m, 2.5m.ToString().ToDecimal());
            Assert.Equal(9000000000L, "9000000000".ToBigInt());
            Assert.Equal(1m, "".ToMoney(1m));
            Assert.Equal(8, "8".ToInteger());
        }

        [Fact]
        public void ToBoolAcceptsTrueFalseOneAndZero()
        {
            Assert.True("TRUE".ToBool());
            // Only true/false text and 1/0 are recognised; other text keeps the default, and "0"
            // overrides a true default.
            Assert.False("0".ToBool(true));
            Assert.True("1".ToBool());
            Assert.True("yes".ToBool(true));
            Assert.False(((object)null).ToBool());
        }

        [Fact]
        public void CastsAndTypeChecks()
        {
            Assert.Equal(12, "12".ToType<int>());
            Assert.Equal(12, "12".ToType<int?>());
            Assert.Throws<FormatException>(() => "x".ToType<int>());
            Assert.Equal("s", ((object)"s").Type2T<string>());
            // Null becomes default, but a boxed int cannot unbox to long; UnsafeCast throws there
            // while SafeCast returns default.
            Assert.Equal(0, ((object)null).UnsafeCast<int>());
            Assert.Throws<InvalidCastException>(() => ((object)1).UnsafeCast<long>());
            Assert.Equal(0L, ((object)1).SafeCast<long>());
            Assert.True("s".InstanceOf<IComparable>());
            // IsType compares the exact type, so a string is not reported as object.
            Assert.False("s".IsType(typeof(object)));
            Assert.True(new int[2].IsArray());
            Assert.False("s".IsArray());
            Assert.True(DBNull.Value.IsDBNull());
            Assert.True(((object)null).IsNull());
            Assert.True(1.IsNotNull());
            Assert.Equal("p", Assert.Throws<ArgumentNullException>(() => ((object)null).CheckOnNull("p")).ParamName);
            Assert.Contains("msg", Assert.Throws<ArgumentNullException>(() => ((object)null).CheckOnNull("p", "msg")).Message);
        }

        [Fact]
        public void NumbersAndDecimalsRoundTripThroughBytes()
        {
            // Each value turns into bytes and back unchanged, including the extremes of each
            // width.
            Assert.Equal(-5, (-5).GetBytes().ToInt32());
            Assert.Equal((short)-2, ((short)-2).GetBytes().ToInt16());
            Assert.Equal(ushort.MaxValue, ushort.MaxValue.GetBytes().ToUInt16());
            Assert.Equal(long.MinValue, long.MinValue.GetBytes().ToLong());
            Assert.Equal(uint.MaxValue, uint.MaxValue.GetBytes().ToUInt32());
            Assert.Equal(ulong.MaxValue, ulong.MaxValue.GetBytes().ToUInt64(0));
            Assert.Equal(1.5, 1.5.GetBytes().ToDouble());
            Assert.Equal(2.5f, 2.5f.GetBytes().ToFloat());
            Assert.Equal('z', 'z'.GetBytes().ToChar(0));
            Assert.Equal('A', ((byte)0x41).ToChar(0));
            Assert.True(true.GetBytes().ToBool());
            Assert.Equal(-123.4567m, (-123.4567m).GetBytes().ToDecimal());
            // Fifteen bytes are one short of a decimal's sixteen, so the reader throws.
            Assert.Throws<Exception>(() => new byte[15].ToDecimal());
            // Only 1 converts to true; 2 gives false.
            Assert.False(((byte)2).ToBoolean(0));
            Assert.True(((byte)1).ToBoolean(0));
        }

        [Fact]
        public void StringsBecomeFixedWidthBytes()
        {
            // Shorter strings are padded with spaces up to the width, and longer ones are cut at
            // it.
            Assert.Equal(new byte[] { 0x61, 0x62, 0x20, 0x20 }, "ab".GetBytes(4));
            Assert.Equal(new byte[] { 0x61, 0x62 }, "abc".GetBytes(2));
            Assert.Equal("é", "é".GetBytes().BitToString());
        }

        [Fact]
        public void SubBytesCopiesARangeOrGivesNull()
        {
            byte[] data = { 1, 2, 3, 4 };
            Assert.Equal(new byte[] { 2, 3 }, data.SubBytes(1, 2));
            // The full range returns the same array instance, and a range running past the end
            // gives null.
            Assert.Same(data, data.SubBytes(0, 4));
            Assert.Null(data.SubBytes(3, 2));
            // One argument reads from that index to the end, two read a start and a count, and an
            // out-of-range pair gives "".
            Assert.Equal("cd", new byte[] { 0x61, 0x62, 0x63, 0x64 }.ToString(2));
            Assert.Equal("bc", new byte[] { 0x61, 0x62, 0x63, 0x64 }.ToString(1, 2));
            Assert.Equal("", data.BitToString(3, 2));
        }

        [Fact]
        public void TlvFramesRoundTrip()
        {
            int len = 0;
            byte[] padded = "ab".GetTLVbytes(4);
            // Layout traced: type byte 2 for text, the length 4 in two little-endian bytes, then
            // the body left-padded with spaces to four bytes; the read sets len to 1 + 2 + 4 = 7.
            Assert.Equal(new byte[] { 0x02, 4, 0, 0x20, 0x20, 0x61, 0x62 }, padded);
            Assert.Equal("  ab", padded.TLVBitToString(0, ref len));
            Assert.Equal(7, len);

            byte[] frames = "abc".GetTLVbytes().Concat(new byte[] { 9, 8 }.GetTLVbytes()).ToArray();
            // The string frame's size, 1 + 2 + 3 = 6, is passed on as the offset of the byte-array
            // frame that follows.
            Assert.Equal("abc", frames.TLVBitToString(0, ref len));
            Assert.Equal(6, len);
            Assert.Equal(new byte[] { 9, 8 }, frames.TLVBitToBytes(len, ref len));
            Assert.Equal(7, len);
            // A width shorter than the text cuts the text.
            Assert.Equal("ab", "abcdef".GetTLVbytes(2).TLVBitToString(0, ref len));

            // Over 65535 UTF-8 bytes, the body is cut at a whole character that still fits.
            string wide = new string('压', 30000);
            byte[] frame = wide.GetTLVbytes();
            string read = frame.TLVBitToString(0, ref len);
            Assert.Equal(frame.Length, len);
            // Each of these characters takes 3 UTF-8 bytes, so 65535 / 3 = 21845 whole characters
            // fit, while 30000 would need 90000 bytes.
            Assert.Equal(ushort.MaxValue / 3, read.Length);
            Assert.StartsWith(read, wide);
            Assert.Equal(ushort.MaxValue / 3, wide.GetTLVbytes(wide.Length).TLVBitToString(0, ref len).Length);

            // Reading a string frame as bytes, reading at the end, or a frame claiming 9 bytes
            // with only one present gives null.
            Assert.Null(frames.TLVBitToBytes(0, ref len));
            Assert.Null(frames.TLVBitToString(6, ref len));
            Assert.Null(new byte[] { 2, 9, 0, 0x61 }.TLVBitToString(0, ref len));
        }

        [Fact]
        public void BitRightTrimX00DropsOuterZeros()
        {
            // Zero bytes go from both ends, and inner ones stay.
            Assert.Equal("A\0B", new byte[] { 0, 0x41, 0, 0x42, 0, 0 }.BitRightTrimX00());
            Assert.Equal("", new byte[] { 0, 0 }.BitRightTrimX00());
        }

        [Fact]
        public void EnumAndAttributeMetadata()
        {
            Assert.Equal("非调试期错误记录", LogMemorizeType.ErrorMemorize.GetAttributeFirst<FieldAttribute>().Description);
            // An undefined enum value has no attribute, so the lookup gives null.
            Assert.Null(((LogMemorizeType)99).GetAttributeFirst<FieldAttribute>());
            Assert.Equal("正常的业务审计日志记录", ((object)LogMemorizeType.OperationAuditLog).GetAttributeFirst<FieldAttribute>().Description);
            // Both int and uint convert to the enum member with that number.
            Assert.Equal(LogMemorizeType.OperationAuditLog, 4.ToEnum<LogMemorizeType>());
            Assert.Equal(LogMemorizeType.DebugErrorMemorize, 1u.ToEnum<LogMemorizeType>());

            var goods = new Goods();
            Assert.Equal("a goods row", goods.GetAttributes<FieldAttribute>().Single().Description);
            Assert.Equal("goods", typeof(Goods).GetAttributes<FieldAttribute>(true).Single().DBName);
            Assert.Equal("goods_id", goods.GetCustomAttributeFirstEnitiy<Goods, FieldAttribute>("Id").DBName);
            // A FieldAttribute without arguments has an empty DBName.
            Assert.Equal("", goods.GetCustomAttributeFirstEnitiy<Goods, FieldAttribute>("Name").DBName);
            Assert.Null(goods.GetCustomAttributeFirstEnitiy<Goods, FieldAttribute>("Code"));
            // Only the two properties carrying FieldAttribute are counted, and a string has none.
            Assert.Equal(2, goods.GetFieldAttributeCount());
            Assert.Equal(0, "s".GetFieldAttributeCount());
        }

        [Fact]
        public void ReflectionCallsMethodsAndProperties()
        {
            var goods = new Goods { Name = "n" };
            Assert.Equal(5, goods.InvokeMethod("Add", 2, 3));
            Assert.Equal(7, goods.InvokeMethod<int>("Add", 3, 4));
            Assert.Throws<ArgumentException>(() => goods.InvokeMethod("Missing"));

            Assert.Equal("n", goods.GetPropertyValue("Name"));
            // Name holds "n", which is not an int, so the default 9 comes back.
            Assert.Equal(9, goods.GetPropertyValue<int>("Name", 9));
            Assert.Throws<ArgumentException>(() => goods.GetPropertyValue("Missing"));

            goods.SetPropertyValue("Id", "12");
            Assert.Equal(12, goods.Id);
            // A value that fails conversion leaves the property unchanged.
            goods.SetPropertyValue("Id", "x");
            Assert.Equal(12, goods.Id);
            goods.SetPropertyValue("Name", "m");
            Assert.Equal("m", goods.Name);
            var row = new TargetRow();
            // The text is converted to the property's DateTime type.
            row.SetPropertyValue("Created", "2020-01-02");
            Assert.Equal(new DateTime(2020, 1, 2), row.Created);

            Assert.Equal(new[] { "Id", "Name" }, goods.GetPropertyName());
        }

        [Fact]
        public void SqlTypesMapBothWays()
        {
            Assert.Equal(SqlDbType.BigInt, typeof(long).ToSqlDbType());
            Assert.Equal(SqlDbType.Int, typeof(int).MakeByRefType().ToSqlDbType());
            // A by-ref int maps by its element type, but nullable int has no entry and throws
            // KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => typeof(int?).ToSqlDbType());
            Assert.Equal(typeof(decimal), SqlDbType.Money.ToType());
            // Timestamp maps back to a byte array, while Xml has no mapping.
            Assert.Equal(typeof(byte[]), SqlDbType.Timestamp.ToType());
            Assert.Throws<KeyNotFoundException>(() => SqlDbType.Xml.ToType());
        }
    }
}
