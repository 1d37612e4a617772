/*
 * Gathers extension and static helpers that move values between forms: loose parsing of database
 * and text values with fallbacks, reflection over properties, methods and attributes, XML and
 * binary serialization, and mapping between CLR types and SqlDbType. The byte helpers form a small
 * framing scheme in which GetTLVbytes writes a tag byte, a length field and a body. TLVBitToString
 * and TLVBitToBytes read one frame at a given offset and report its total size through bitLen, so
 * a caller can walk from frame to frame. Tag 0x02 frames carry UTF-8 text behind a 2-byte UInt16
 * length, and tag 0x04 frames carry raw bytes behind a 4-byte Int32 length. Every multi-byte
 * number goes through BitConverter in machine byte order, and the class holds no state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Data;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// 实体转换帮助类
    /// </summary>
    public static class Types
    {
        /// <summary>
        /// 类型转化-通用方法
        /// </summary>
        /// <param name="val"></param>
        /// <param name="tp"></param>
        /// <returns></returns>
        public static object ConvertType(object val, Type tp)
        {
            // A null target type throws before anything else; a null value then returns null for
            // any target, value types included.
            if (tp == null)
                throw new Exception("要转换的类型错误");
            if (val == null)
                return null;
            // A generic target is replaced by its first type argument, so int? is parsed as int;
            // List<string> would likewise be treated as string.
            if (tp.IsGenericType)
            {
                tp = tp.GetGenericArguments()[0];
            }
            // The lowered name matches System.String, so strings are returned through ToString
            // without parsing.
            if (tp.Name.ToLower() == "string")
            {
                return val.ToString();
            }
            // The target must declare a public static TryParse(string, out T) overload, as int,
            // decimal or DateTime do; the lookup is by exact signature, so culture-taking
            // overloads are not picked.
            var mi = tp.GetMethod("TryParse", BindingFlags.Public | BindingFlags.Static, Type.DefaultBinder, new Type[] { typeof(string), tp.MakeByRefType() }, new ParameterModifier[] { new ParameterModifier(2) });
            // Invoke passes val as the string argument, so val must already be a string at run
            // time; the second slot starts as a default instance and receives TryParse's out
            // value.
            var objs = new object[2] { val, Activator.CreateInstance(tp) };
            bool success = (bool)mi.Invoke(null, objs);
            if (success)
            {
                return objs[1];
            }
            // A failed parse returns a fresh instance created by full name from the target's
            // assembly, which for value types is the zero value: "abc" to int gives 0.
            return tp.Assembly.CreateInstance(tp.FullName, false);
        }

        /// <summary>
        /// 将DB值转化为字符串
        /// </summary>
        /// <param name="rowvalue"></param>
        /// <returns></returns>
        public static string DBVToString(this object rowvalue)
        {
            // null and DBNull.Value both become an empty string, so a missing column value cannot
            // be told apart from an empty text one.
            if (rowvalue != null && rowvalue != DBNull.Value)
            {
                return rowvalue.ToString();
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// 将DB值转化为指定类型的Obj
        /// </summary>
        /// <param name="rowvalue">数据库的一个值</param>
        /// <returns></returns>
        public static T DBValueToObj<T>(this object rowvalue)
        {
            if (rowvalue != null && rowvalue != DBNull.Value)
            {
                // A value whose run-time type already matches T, such as a boxed int for int or
                // int?, is unboxed directly without going through Convert.
                if (rowvalue is T)
                {
                    return (T)rowvalue;
                }
                else
                {
                    // If Convert.ChangeType fails the exception is swallowed and default(T) is
                    // returned: "12" becomes 12 for int and int? while "abc" becomes 0. null and
                    // DBNull also give default(T).
                    object val = default(T);
                    try
                    {
                        val = Convert.ChangeType(rowvalue, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                    }
                    catch (Exception)
                    {
                    }
                    return (T)val;
                }
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// 类型转化 不接受异常
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T ConvertTo<T>(this object value)
        {
            // Uses default(T) as the fallback, so a failed conversion to int gives 0 and to a
            // reference type gives null.
            return ConvertTo<T>(value, default(T));
        }

        /// <summary>
        /// 类型转化 不接受异常
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T ConvertTo<T>(this object value, T defaultValue)
        {
            if (value != null)
            {
                Type targetType = typeof(T);
                // The value's own converter is asked first whether it can convert to T; this call
                // sits outside any try, so its exceptions reach the caller.
                TypeConverter converter = TypeDescriptor.GetConverter(value);
                if (converter != null)
                {
                    if (converter.CanConvertTo(targetType))
                        return (T)converter.ConvertTo(value, targetType);
                }
                // Then T's converter is asked to convert from the value's type. For the string
                // "12" to int the first step declines and Int32Converter parses it to 12; for
                // "abc" the parse throws inside the try and defaultValue is returned.
                converter = TypeDescriptor.GetConverter(targetType);
                if (converter != null)
                {
                    try
                    {
                        if (converter.CanConvertFrom(value.GetType()))
                            return (T)converter.ConvertFrom(value);
                    }
                    catch
                    {
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 类型转化 - 忽略异常信息
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <param name="ignoreException">是否忽略异常</param>
        /// <returns></returns>
        public static T ConvertTo<T>(this object value, T defaultValue, bool ignoreException)
        {
            // With ignoreException false this is the two-argument overload unchanged, so a
            // throwing first converter step propagates.
            if (ignoreException)
            {
                try
                {
                    // Catches exceptions from either step; a value no converter handles returns
                    // defaultValue.
                    return ConvertTo<T>(value, defaultValue);
                }
                catch
                {
                    return defaultValue;
                }
            }
            return ConvertTo<T>(value, defaultValue);
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static int ToInt(this object strValue, int defValue)
        {
            // Only a failed parse returns defValue: "0" with defValue 5 yields 0. strValue must not
            // be null, since ToString is called on it. The other numeric parsers below keep the
            // same rule.
            int ret = 0;
            return int.TryParse(strValue.ToString(), out ret) ? ret : defValue;
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static byte ToTinyInt(this object strValue, byte defValue)
        {
            byte ret = 0;
            // byte.TryParse rejects values outside 0 to 255, so "300" returns defValue rather than
            // wrapping.
            return byte.TryParse(strValue.ToString(), out ret) ? ret : defValue;
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static short ToSmallInt(this object strValue, short defValue)
        {
            short ret = 0;
            // short.TryParse rejects values outside -32768 to 32767, so "40000" returns defValue.
            return short.TryParse(strValue.ToString(), out ret) ? ret : defValue;
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static decimal ToDecimal(this object strValue, decimal defValue)
        {
            decimal ret = 0;
            // decimal.TryParse here accepts thousands separators and a decimal point in the
            // current culture, so in an English culture "1,234.5" gives 1234.5.
            return decimal.TryParse(strValue.ToString(), out ret) ? ret : defValue;
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static long ToBigInt(this object strValue, long defValue)
        {
            long ret = 0;
            // Parses the full Int64 range; anything outside it, or with a fraction such as "1.5",
            // returns defValue.
            return long.TryParse(strValue.ToString(), out ret) ? ret : defValue;
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static decimal ToMoney(this object strValue, decimal defValue)
        {
            decimal ret = 0;
            // Parses exactly as ToDecimal(object, decimal) does; a currency symbol is not
            // accepted, so "$5" returns defValue.
            return decimal.TryParse(strValue.ToString(), out ret) ? ret : defValue;
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static int ToInteger(this object strValue, int defValue)
        {
            int ret = 0;
            // Same parse as ToInt(object, int); the two can be used interchangeably.
            return int.TryParse(strValue.ToString(), out ret) ? ret : defValue;
        }

        /// <summary>
        /// 转为布尔类型
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static bool ToBool(this object expression, bool defValue)
        {
            // Only the texts true and false in any letter case, and 1 and 0, are recognised;
            // "yes", "2" or " true" with a leading space all return defValue, as does null.
            if (expression != null)
            {
                // 开始进行比较
                if (string.Compare(expression.ToString(), "true", true) == 0)
                    return true;
                if (string.Compare(expression.ToString(), "false", true) == 0)
                    return false;
                if (string.Compare(expression.ToString(), "1", true) == 0)
                    return true;
                if (string.Compare(expression.ToString(), "0", true) == 0)
                    return false;
            }
            return defValue;
        }

        /// <summary>
        /// 从指定位置开始读取固定的数据
        /// </summary>
        /// <param name="bytesValue"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] SubBytes(this byte[] bytesValue, int startIndex, int length)
        {
            int len = bytesValue.Length;
            // bytesValue must not be null. A request for the whole array returns the same array
            // rather than a copy, so writing into the result changes the source.
            if (startIndex == 0 && length == len)
                return bytesValue;
            // Any other range must start inside the array and end at or before its end, otherwise
            // null is returned: on a 10-byte array (8, 2) copies two bytes, while (8, 3) and (10,
            // 0) give null.
            if (startIndex < len && (startIndex + length) <= len)
            {
                byte[] buf = new byte[length];
                Buffer.BlockCopy(bytesValue, startIndex, buf, 0, length);
                return buf;
            }
            else
            {
                return null;
            }
        }
        #region

        /// <summary>
        /// These GetBytes overloads write BitConverter's machine byte order, little-endian on
        /// common hardware, and are read back by the matching To* methods further down.
        /// </summary>
        public static byte[] GetBytes(this short value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(this int value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(this long value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// A decimal becomes 16 bytes: the four Int32 parts from Decimal.GetBits (low, middle and
        /// high 32 bits of the 96-bit integer, then the sign and scale flags), each in BitConverter
        /// order; ToDecimal(byte[]) reads this layout back.
        /// </summary>
        public static byte[] GetBytes(this decimal value)
        {
            List<byte> data = new List<byte>();

            int[] bits = Decimal.GetBits(value);

            data.AddRange(BitConverter.GetBytes(bits[0]));
            data.AddRange(BitConverter.GetBytes(bits[1]));
            data.AddRange(BitConverter.GetBytes(bits[2]));
            data.AddRange(BitConverter.GetBytes(bits[3]));
            return data.ToArray();
        }

        /// <summary>
        /// A bool becomes one byte, 1 for true and 0 for false.
        /// </summary>
        public static byte[] GetBytes(this bool value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// A char becomes its two-byte UTF-16 code unit.
        /// </summary>
        public static byte[] GetBytes(this char value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(this double value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(this float value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(this uint value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(this ulong value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(this ushort value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Cuts a UTF-8 body to the 65535 bytes that a 2-byte length field holds, before the
        /// first character that does not fit whole.
        /// </summary>
        private static byte[] CutToUInt16Length(byte[] buf)
        {
            int len = ushort.MaxValue;
            if (buf.Length <= len)
                return buf;
            // Continuation bytes (10xxxxxx) belong to the character that starts before them.
            while ((buf[len] & 0xC0) == 0x80)
                len--;
            // Example: a three-byte character starting at index 65534 puts a continuation byte at
            // 65535, so len steps back to 65534 and that whole character is dropped.
            return buf.SubBytes(0, len);
        }

        public static byte[] GetTLVbytes(this string value, int len)
        {
            // value must not be null and len must not be negative, since Substring and PadLeft
            // take them directly.
            List<byte> data = new List<byte>();

            //head
            data.Add(0x02);

            #region GetBytes

            byte[] strBuffer;
            // len counts characters, not bytes, and a shorter string is padded on the left with
            // spaces to exactly len characters. For "ab" with len 4 the frame is 02, 04 00, then "
            // ab", seven bytes in all on a little-endian machine. The length field holds the UTF-8
            // byte count, which exceeds len when characters take several bytes; a body over 65535
            // bytes is cut to whole characters that fit.
            if (value.Length > len)
            {
                //如果超过了指定长度就截取一部分数据
                strBuffer = CutToUInt16Length(Encoding.UTF8.GetBytes(value.Substring(0, len)));
                // The ushort cast cannot lose bits because CutToUInt16Length keeps the body at
                // 65535 bytes or fewer.
                data.AddRange(((ushort)strBuffer.Length).GetBytes());
                data.AddRange(strBuffer);
            }
            else
            {
                strBuffer = CutToUInt16Length(Encoding.UTF8.GetBytes(value.PadLeft(len)));
                data.AddRange(((ushort)strBuffer.Length).GetBytes());
                data.AddRange(strBuffer);
            }
            #endregion

            return data.ToArray();
        }

        public static byte[] GetTLVbytes(this byte[] value)
        {
            // Builds a tag-0x04 frame: one tag byte, the body length as a 4-byte Int32, then the
            // raw bytes; TLVBitToBytes reads it back. A 3-byte input gives an 8-byte frame, 04 03
            // 00 00 00 and the body, on a little-endian machine.
            List<byte> data = new List<byte>();

            //head
            data.Add(0x04);

            // The cap is 2^30 - 1 bytes, 1073741823; a longer input keeps only its first that many
            // bytes and the length field records that count.
            int len = 1024 * 1024 * 1024 - 1;

            #region GetBytes

            if (value.Length > len)
            {
                //如果超过了最大长度就截取一部分数据
                byte[] buf = value.SubBytes(0, len);

                data.AddRange(buf.Length.GetBytes());
                data.AddRange(buf);
            }
            else
            {
                data.AddRange(value.Length.GetBytes());
                data.AddRange(value);
            }

            #endregion

            return data.ToArray();
        }

        public static byte[] GetTLVbytes(this string value)
        {
            // Uses the same tag 0x02 and 2-byte length layout as the padded overload, but writes
            // the text as is, with no padding; TLVBitToString reads either.
            List<byte> data = new List<byte>();

            //head
            data.Add(0x02);

            // Strings longer than 32767 characters are cut to that many characters before
            // encoding; the length field then holds the UTF-8 byte count, not the character count,
            // and a body over 65535 bytes is cut to whole characters that fit.
            int len = 1024 * 32 - 1;

            #region GetBytes

            byte[] strBuffer;
            if (value.Length > len)
            {
                //如果超过了最大长度就截取一部分数据
                strBuffer = CutToUInt16Length(Encoding.UTF8.GetBytes(value.Substring(0, len)));
                // As above, the cast is exact because the body never exceeds 65535 bytes.
                data.AddRange(((ushort)strBuffer.Length).GetBytes());
                data.AddRange(strBuffer);
            }
            else
            {
                strBuffer = CutToUInt16Length(Encoding.UTF8.GetBytes(value));
                data.AddRange(((ushort)strBuffer.Length).GetBytes());
                data.AddRange(strBuffer);
            }

            #endregion

            return data.ToArray();
        }

        public static byte[] GetBytes(this string value)
        {
            // Plain UTF-8 bytes with no tag or length, unlike GetTLVbytes.
            return Encoding.UTF8.GetBytes(value);
        }

        public static byte[] GetBytes(this string value, int len)
        {
            // Produces a fixed-width field counted in bytes, not characters: longer UTF-8 output
            // is cut to len bytes, shorter output is padded on the right with 0x20 spaces. "ab"
            // with len 4 gives 61 62 20 20, whereas GetTLVbytes pads on the left by characters.
            byte[] strBytes = Encoding.UTF8.GetBytes(value);
            if (strBytes.Length > len)
            {
                return SubBytes(strBytes, 0, len);
            }
            else
            {
                List<byte> data = new List<byte>();
                data.AddRange(strBytes);
                for (int i = data.Count; i < len; i++)
                {
                    data.Add(0x20);
                }
                return data.ToArray();
            }
        }
        #endregion

        #region

        public static bool ToBoolean(this byte[] value, int startIndex)
        {
            return BitConverter.ToBoolean(value, startIndex);
        }

        public static bool ToBoolean(this byte value, int startIndex)
        {
            // Only 0x01 counts as true; any other byte, 0x02 included, gives false, unlike
            // BitConverter.ToBoolean in the array overloads, which treats every nonzero byte as
            // true.
            if (value == 0x01)
            {
                return true;
            }
            return false;
        }

        public static char ToChar(this byte value, int startIndex)
        {
            // The byte becomes the low half of a UTF-16 code unit with a zero high half, which on
            // a little-endian machine maps 0x41 to 'A'.
            byte[] buf = new byte[2] { value, 0 };
            return BitConverter.ToChar(buf, 0);
        }

        public static char ToChar(this byte[] value, int startIndex)
        {
            return BitConverter.ToChar(value, startIndex);
        }

        public static double ToDouble(this byte[] value)
        {
            // The BitConverter readers in this region use machine byte order and throw when fewer
            // bytes than the type needs remain from the start index: 8 for double and long, 4 for
            // int and float, 2 for short and char.
            return BitConverter.ToDouble(value, 0);
        }

        public static double ToDouble(this byte[] value, int startIndex)
        {
            return BitConverter.ToDouble(value, startIndex);
        }

        public static Int16 ToInt16(this byte[] value, int startIndex)
        {
            return BitConverter.ToInt16(value, startIndex);
        }

        public static Int16 ToInt16(this byte[] value)
        {
            return BitConverter.ToInt16(value, 0);
        }

        public static UInt16 ToUInt16(this byte[] value, int startIndex)
        {
            return BitConverter.ToUInt16(value, startIndex);
        }

        public static UInt16 ToUInt16(this byte[] value)
        {
            // TLVBitToString uses this to read the 2-byte length of a tag-0x02 frame.
            return BitConverter.ToUInt16(value, 0);
        }

        public static Int32 ToInt(this byte[] value)
        {
            // Same as ToInt32(byte[]); TLVBitToBytes uses it to read the 4-byte length of a
            // tag-0x04 frame.
            return BitConverter.ToInt32(value, 0);
        }

        public static Int32 ToInt32(this byte[] value)
        {
            return BitConverter.ToInt32(value, 0);
        }

        public static Int32 ToInt32(this byte[] value, int startIndex)
        {
            return BitConverter.ToInt32(value, startIndex);
        }

        public static long ToLong(this byte[] value)
        {
            return BitConverter.ToInt64(value, 0);
        }

        public static long ToLong(this byte[] value, int startIndex)
        {
            return BitConverter.ToInt64(value, startIndex);
        }

        public static float ToSingle(this byte[] value)
        {
            return BitConverter.ToSingle(value, 0);
        }

        public static float ToSingle(this byte[] value, int startIndex)
        {
            return BitConverter.ToSingle(value, startIndex);
        }

        public static decimal ToDecimal(this byte[] value)
        {
            // At least 16 bytes are needed, read as four Int32 values at offsets 0, 4, 8 and 12 in
            // the layout GetBytes(decimal) writes; GetBytes(1.5m) fed back gives 1.5m. The decimal
            // constructor throws if the fourth part holds invalid sign or scale bits.
            if (value.Length < 16)
                throw new Exception("转化为decimal至少要16个字节");

            int[] buff;

            buff = new int[4] { value.ToInt32(0), value.ToInt32(4), value.ToInt32(8), value.ToInt32(12) };

            return new decimal(buff);
        }

        /// <summary>
        /// 去除字节码多余的0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string BitRightTrimX00(this byte[] value)
        {
            // Drops zero bytes from both ends while keeping those between nonzero bytes, then
            // decodes the rest as UTF-8.
            List<byte> data = new List<byte>();
            int index = -1;
            // Once the first nonzero byte is seen, index stays above -1 and every later byte is
            // copied, zeros included; 00 41 00 42 00 00 gives 41 00 42 00 00 here.
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != 0)
                {
                    index = i;
                }
                if (index > -1)
                {
                    data.Add(value[i]);
                }
            }
            // The trailing zeros are then removed from the end, so that example leaves 41 00 42,
            // decoded as A, a NUL character and B.
            for (int i = data.Count - 1; i > -1; i--)
            {
                if (data[i] != 0)
                {
                    break;
                }
                data.RemoveAt(i);
            }
            return Encoding.UTF8.GetString(data.ToArray());
        }

        /// <summary>
        /// 读取字节码的TLV类型，并且返回Bytes数组
        /// </summary>
        /// <param name="value"></param>
        /// <param name="iStateAt"></param>
        /// <param name="bitLen"></param>
        /// <returns></returns>
        public static byte[] TLVBitToBytes(this byte[] value, int iStateAt, ref int bitLen)
        {
            //第一位是类型标识
            byte[] tag = value.SubBytes(iStateAt, 1);
            // Only a 0x04 frame is read: one tag byte, a 4-byte Int32 length in BitConverter byte
            // order, then the body. bitLen is set to the whole frame length so the caller can step
            // to the next frame; a 10-byte body gives 15. iStateAt must lie inside the array,
            // because SubBytes returns null past the end and tag[0] would then throw.
            if (0x04 == tag[0])
            {
                byte[] lengthBytes = value.SubBytes(iStateAt + 1, 4);
                if (lengthBytes != null)
                {
                    int bodyLength = lengthBytes.ToInt();
                    bitLen = bodyLength + 5;
                    // bitLen is assigned before the body is cut, so a length field running past
                    // the end still sets it while the method returns null.
                    return value.SubBytes(iStateAt + 5, bodyLength);
                }
            }
            // Any tag other than 0x04, or fewer than four bytes after the tag, returns null with
            // bitLen unchanged.
            return null;
        }

        /// <summary>
        /// 读取字节码的TLV类型，并且返回字符串编码
        /// </summary>
        /// <param name="value"></param>
        /// <param name="iStateAt"></param>
        /// <param name="bitLen"></param>
        /// <returns></returns>
        public static string TLVBitToString(this byte[] value, int iStateAt, ref int bitLen)
        {
            // Reads one tag-0x02 frame at iStateAt: tag, a 2-byte UInt16 length, then a UTF-8
            // body, and sets bitLen to the body length plus 3. The frame GetTLVbytes("ab", 4)
            // writes gives "  ab" with bitLen 7. As with TLVBitToBytes, iStateAt must lie inside
            // the array.
            string result = "";
            //第一位是类型标识
            byte[] tag = value.SubBytes(iStateAt, 1);
            if (0x02 == tag[0])
            {
                byte[] lengthBytes = value.SubBytes(iStateAt + 1, 2);
                if (lengthBytes != null)
                {
                    ushort bodyLength = lengthBytes.ToUInt16();
                    bitLen = bodyLength + 3;
                    byte[] body = value.SubBytes(iStateAt + 3, bodyLength);
                    if (body != null)
                    {
                        result = body.BitToString();
                    }
                    else
                    {
                        // A body running past the end returns null, yet bitLen has already been
                        // set.
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
            }
            else
            {
                // Any other tag returns null and leaves bitLen unchanged.
                return null;
            }
            return result;
        }

        /// <summary>
        /// 字节码转为字符串
        /// </summary>
        /// <param name="value"></param>
        /// <param name="iStateAt"></param>
        /// <param name="bitLen"></param>
        /// <returns></returns>
        public static string BitToString(this byte[] value, int iStateAt, int bitLen)
        {
            // A range reaching past the end returns an empty string instead of throwing.
            if (value.Length >= (iStateAt + bitLen))
            {
                byte[] v = value.SubBytes(iStateAt, bitLen);
                return v.BitToString();
            }
            else
                return "";
        }

        /// <summary>
        /// 字节码转为字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string BitToString(this byte[] value)
        {
            // Encoding.UTF8 replaces malformed byte sequences with U+FFFD rather than throwing.
            return Encoding.UTF8.GetString(value);
        }

        /// <summary>
        /// These ToString overloads take extra parameters, so a call such as bytes.ToString(3)
        /// binds here rather than to object.ToString; this one decodes from startIndex to the end
        /// of the array.
        /// </summary>
        public static string ToString(this byte[] value, int startIndex)
        {
            byte[] v = value.SubBytes(startIndex, value.Length - startIndex);
            return Encoding.UTF8.GetString(v);
        }

        public static string ToString(this byte[] value, int startIndex, int length)
        {
            // An out-of-range slice makes SubBytes return null, and Encoding.GetString then throws
            // ArgumentNullException.
            byte[] v = value.SubBytes(startIndex, length);
            return Encoding.UTF8.GetString(v);
        }

        public static UInt32 ToUInt32(this byte[] value)
        {
            return BitConverter.ToUInt32(value, 0);
        }

        public static UInt32 ToUInt32(this byte[] value, int startIndex)
        {
            return BitConverter.ToUInt32(value, startIndex);
        }

        public static UInt64 ToUInt64(this byte[] value, int startIndex)
        {
            return BitConverter.ToUInt64(value, startIndex);
        }

        public static Int64 ToInt64(this byte[] value, int startIndex)
        {
            return BitConverter.ToInt64(value, startIndex);
        }

        public static float ToFloat(this byte[] value)
        {
            return BitConverter.ToSingle(value, 0);
        }

        public static float ToFloat(this byte[] value, int startIndex)
        {
            return BitConverter.ToSingle(value, startIndex);
        }

        public static bool ToBool(this byte[] value)
        {
            // The int literal 0 makes this bind to ToBool(byte[], int), not to ToBool(object,
            // bool), so it reads byte 0 with BitConverter, where any nonzero byte is true.
            return ToBool(value, 0);
        }

        public static bool ToBool(this byte[] value, int startIndex)
        {
            return BitConverter.ToBoolean(value, startIndex);
        }

        /// <summary>
        /// The one-argument forms below fall back to 0 or false, so a failed parse cannot be told
        /// apart from a real zero or false.
        /// </summary>
        public static int ToInt(this object strValue)
        {
            return ToInt(strValue, 0);
        }

        public static byte ToTinyInt(this object strValue)
        {
            return ToTinyInt(strValue, 0);
        }

        public static short ToSmallInt(this object strValue)
        {
            return ToSmallInt(strValue, 0);
        }

        public static decimal ToDecimal(this object strValue)
        {
            return ToDecimal(strValue, 0);
        }

        public static long ToBigInt(this object strValue)
        {
            return ToBigInt(strValue, 0);
        }

        public static decimal ToMoney(this object strValue)
        {
            return ToMoney(strValue, 0);
        }

        public static int ToInteger(this object strValue)
        {
            return ToInteger(strValue, 0);
        }

        public static bool ToBool(this object strValue)
        {
            return ToBool(strValue, false);
        }
        #endregion
        #region 获得枚举类型的属性值

        public static T GetAttributeFirst<T>(this Enum eValue) where T : Attribute
        {
            // The field is found by the enum value's name, so a combined flags value such as "A,
            // B" or a number with no named member matches no field and yields null.
            FieldInfo fi = eValue.GetType().GetField(eValue.ToString());

            if (null == fi)
            {
                return null;
            }

            object[] attributes = fi.GetCustomAttributes(typeof(T), false);

            if ((attributes != null) && (attributes.Length > 0)){
                return attributes[0] as T;
            }

            return null;
        }
        /// <summary>
        /// 将 int 转 换成 自 定义 Enum
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="iValue"></param>
        /// <returns></returns>
        public static T ToEnum<T>(this int iValue) where T : struct, IComparable, IFormattable, IConvertible
        {
            // Enum.ToObject does not check that the number is defined, so 99 gives an enum value
            // with no named member instead of throwing.
            return (T)Enum.ToObject(typeof(T), iValue);
        }

        public static T ToEnum<T>(this uint iValue) where T : struct, IComparable, IFormattable, IConvertible
        {
            return (T)Enum.ToObject(typeof(T), iValue);
        }

        #endregion
        #region 属性操作扩展
        /// <summary>
        /// 反射调用方法
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static object InvokeMethod(this object obj, string methodName, params object[] parameters)
        {
            // The reflection calls all end in InvokeMethod<T>(string, object[]); this one returns
            // whatever the method returns, boxed.
            return obj.InvokeMethod<object>(methodName, parameters);
        }

        /// <summary>
        /// 反射
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public static T InvokeMethod<T>(this object obj, string methodName)
        {
            // Passes a null argument array, which MethodInfo.Invoke accepts for a method with no
            // parameters.
            return obj.InvokeMethod<T>(methodName, null);
        }

        /// <summary>
        /// 反射
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static T InvokeMethod<T>(this object obj, string methodName, params object[] parameters)
        {
            Type type = obj.GetType();
            // GetMethod(string) finds only public methods and throws AmbiguousMatchException when
            // the name is overloaded.
            MethodInfo method = type.GetMethod(methodName);
            if (method == null)
                throw new ArgumentException(String.Format("Method '{0}' not found.", methodName), methodName);
            object retVal = method.Invoke(obj, parameters);
            // A null result or one of another type gives default(T): a method returning int read
            // with T as long yields 0, since a boxed int is not a long.
            return retVal is T ? (T)retVal : default(T);
        }

        /// <summary>
        /// 获取object属性值，注意：对象必须有属性
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            // Returns the raw property value, boxed, or null when the property holds null.
            return obj.GetPropertyValue<object>(propertyName, null);
        }

        /// <summary>
        /// 获取object属性值，注意：对象必须有属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static T GetPropertyValue<T>(this object obj, string propertyName)
        {
            return obj.GetPropertyValue<T>(propertyName, default(T));
        }

        public static string[] GetPropertyName<T>(this T obj)
        {
            // Reads typeof(T), the static type at the call site, not obj's run-time type, so a
            // derived object passed as its base type lists only the base type's properties.
            List<string> proNames = new List<string>();
            //只取同时有set和get方法的属性 
            var allProps = from prop in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public) where prop.CanRead && prop.CanWrite select prop;
            //对象obj的属性进行循环 
            foreach (var prop in allProps)
            {
                proNames.Add(prop.Name);
            }
            return proNames.ToArray();
        }
        /// <summary>
        /// 获取object属性值，注意：对象必须有属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetPropertyValue<T>(this object obj, string propertyName, T defaultValue)
        {
            Type type = obj.GetType();
            PropertyInfo property = type.GetProperty(propertyName);
            if (property == null)
                throw new ArgumentException(String.Format("Property '{0}' not found.", propertyName), propertyName);
            object retVal = property.GetValue(obj, null);
            // A value of another type returns defaultValue rather than throwing: an int property
            // read as long gives defaultValue.
            return retVal is T ? (T)retVal : defaultValue;
        }

        /// <summary>
        /// 对象赋值，、注意：对象必须有属性
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public static void SetPropertyValue(this object obj, string propertyName, object value)
        {
            Type type = obj.GetType();
            PropertyInfo property = type.GetProperty(propertyName);
            if (property == null)
                throw new ArgumentException(String.Format("Property '{0}' not found.", propertyName), propertyName);

            // Types are compared by FullName. On a mismatch the value goes through
            // Convert.ChangeType (to the underlying type of a Nullable<>) and any conversion error
            // is swallowed, leaving the property unchanged. value must not be null. Read-only
            // properties are skipped only on this conversion path.
            if (property.PropertyType.FullName != value.GetType().FullName)
            {
                try
                {
                    object converted = Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                    if (property.CanWrite)
                    {
                        property.SetValue(obj, converted, null);
                    }
                }
                catch { }
            }
            else
            {
                property.SetValue(obj, value, null);
            }
        }

        /// <summary>
        /// 获取属性集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetAttributes<T>(this object obj) where T : Attribute
        {
            return obj.GetAttributes<T>(false);
        }

        /// <summary>
        /// 获取属性集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="includeInherited"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetAttributes<T>(this object obj, bool includeInherited)
            where T : Attribute
        {
            // A Type argument is inspected itself rather than System.RuntimeType. The method is an
            // iterator, so nothing runs, and a null obj does not throw, until the result is
            // enumerated.
            Type type = obj as Type ?? obj.GetType();
            foreach (object attribute in type.GetCustomAttributes(typeof(T), includeInherited))
            {
                T item = attribute as T;
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// 获取字段上的第一个自定义属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="eValue"></param>
        /// <returns></returns>
        public static T GetAttributeFirst<T>(this object eValue) where T : Attribute
        {
            // Works like the Enum overload but for any object; it finds something only when
            // ToString returns the name of a public field of the object's own type, as a boxed
            // enum does.
            FieldInfo fi = eValue.GetType().GetField(eValue.ToString());

            if (null == fi)
            {
                return null;
            }

            object[] attributes = fi.GetCustomAttributes(typeof(T), false);

            if ((attributes != null) && (attributes.Length > 0))
            {
                return attributes[0] as T;
            }

            return null;
        }

        /// <summary>
        /// 获取属性集合里的自定义属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="D"></typeparam>
        /// <param name="evalue"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static D GetCustomAttributeFirstEnitiy<T, D>(this T evalue, string propertyName)
            where D : System.Attribute
        {
            // A missing property returns null here, whereas GetPropertyValue throws for one; only
            // attributes declared directly on the property are read.
            PropertyInfo property = evalue.GetType().GetProperty(propertyName);

            if (null == property)
            {
                return null;
            }

            object[] attributes = property.GetCustomAttributes(typeof(D), false);

            if ((attributes != null) && (attributes.Length > 0))
            {
                return attributes[0] as D;
            }

            return null;
        }
        /// <summary>
        /// 判断是否是指定类型
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        public static bool IsType(this object obj, Type type)
        {
            // An exact type match: a derived type returns false, unlike InstanceOf; a null obj
            // throws from GetType.
            return obj.GetType().Equals(type);
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T Type2T<T>(this object value)
        {
            // A plain cast, so unboxing needs the exact type: a boxed int cast to long throws
            // InvalidCastException.
            return (T)value;
        }

        /// <summary>
        /// 判断是否是数组
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool IsArray(this object obj)
        {
            return obj is Array;
        }

        /// <summary>
        /// 判断是否是DBNull
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool IsDBNull(this object obj)
        {
            // Goes through IsType, so a null obj throws rather than returning false.
            return obj.IsType(typeof(DBNull));
        }
        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] Serialize(this object value)
        {
            // BinaryFormatter needs the whole object graph to be marked serializable and throws
            // SerializationException otherwise.
            MemoryStream stream = new MemoryStream();
            BinaryFormatter b = new BinaryFormatter();
            b.Serialize(stream, value);
            return stream.ToArray();
        }

        /// <summary>
        /// 检查Null值
        /// </summary>
        /// <param name="this"></param>
        /// <param name="parameterName">参数名</param>
        public static void CheckOnNull(this object @this, string parameterName)
        {
            // Throws only for a null reference; DBNull.Value and empty strings pass.
            if (@this.IsNull())
                throw new ArgumentNullException(parameterName);
        }

        /// <summary>
        /// 检查是为Null值
        /// </summary>
        /// <param name="this"></param>
        /// <param name="parameterName">参数名</param>
        /// <param name="message">信息</param>
        public static void CheckOnNull(this object @this, string parameterName, string message)
        {
            if (@this.IsNull())
                throw new ArgumentNullException(parameterName, message);
        }

        /// <summary>
        /// 是否为 Null
        /// </summary>
        /// <param name="this"></param>
        /// <returns></returns>
        public static bool IsNull(this object @this)
        {
            // A plain null check; DBNull.Value is an object and counts as not null.
            return (@this == null);
        }

        /// <summary>
        /// 是否不为 Null
        /// </summary>
        /// <param name="this"></param>
        /// <returns></returns>
        public static bool IsNotNull(this object @this)
        {
            return !@this.IsNull();
        }

        /// <summary>
        /// 显式转换对象
        /// </summary>
        /// <typeparam name="T">要转换到的目标类型</typeparam>
        /// <param name="value">要进行转换的对象</param>
        /// <returns>转换的之后的结果或默认值</returns>
        public static T UnsafeCast<T>(this object value)
        {
            // Null gives default(T); any other value is cast directly and throws
            // InvalidCastException when the type does not match.
            return (value.IsNull() == false) ? (T)value : default(T);
        }

        /// <summary>
        /// 显式转换对象
        /// </summary>
        /// <typeparam name="T">要转换到的目标类型</typeparam>
        /// <param name="value">要进行转换的对象</param>
        /// <returns>转换的之后的结果或默认值</returns>
        public static T SafeCast<T>(this object value)
        {
            // The is test runs first, so a mismatched value or null gives default(T) without
            // throwing.
            return (value is T) ? value.UnsafeCast<T>() : default(T);
        }

        /// <summary>
        /// 判断实例是否是类型 T 的实例
        /// </summary>
        /// <param name="value">实例</param>
        /// <typeparam name="T">类型</typeparam>
        /// <returns>实例是否是类型 T 的实例</returns>
        public static bool InstanceOf<T>(this object value)
        {
            // A null value is never an instance, so it gives false.
            return value is T;
        }

        /// <summary>
        /// Xml序列化为文件
        /// </summary>
        /// <param name="o"></param>
        /// <param name="fileName"></param>
        public static void SerializeXmlFile(this object o, string fileName)
        {
            // The serializer is built for the run-time type, so a derived object writes its own
            // members.
            XmlSerializer xs = new XmlSerializer(o.GetType());
            // FileMode.Create creates the file or truncates an existing one.
            using (FileStream writer = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                xs.Serialize(writer, o);
            }
        }

        /// <summary>
        /// Xml反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static T DeserializeXmlFile<T>(string fileName)
        {

            T result;
            XmlSerializer xs = new XmlSerializer(typeof(T));

            // FileMode.Open throws if the file does not exist. DTD processing is prohibited and no
            // resolver is set, so a document with a DOCTYPE throws and no external resources are
            // fetched.
            using (FileStream reader = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (XmlReader xr = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                result = (T)xs.Deserialize(xr);
            }
            return result;
        }

        /// <summary>
        /// Xml序列化实体为字符串
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string SerializeXml(this object o)
        {
            XmlSerializer xs = new XmlSerializer(o.GetType());

            StringBuilder sb = new StringBuilder();

            // StringWriter reports UTF-16, so the XML declaration written into the string says
            // encoding="utf-16".
            using (TextWriter w = new StringWriter(sb))
            {
                xs.Serialize(w, o);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Xml反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T DeserializeXml<T>(this string xml)
        {
            return (T)Deserialize(xml, typeof(T));
        }

        /// <summary>
        /// Xml反序列化
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object Deserialize(string xml, Type type)
        {
            object result;
            XmlSerializer xs = new XmlSerializer(type);

            // Uses the same reader settings as DeserializeXmlFile, so a DOCTYPE is rejected;
            // malformed XML makes XmlSerializer throw InvalidOperationException.
            using (TextReader tr = new StringReader(xml))
            using (XmlReader xr = XmlReader.Create(tr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                result = xs.Deserialize(xr);
            }

            return result;
        }
        /// <summary>
        /// 转换成指定类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T ToType<T>(this object value)
        {
            // The rethrow keeps the original stack trace. Convert.ChangeType needs an IConvertible
            // value, and null to a value type throws InvalidCastException; a Nullable<> target is
            // converted to its underlying type.
            try
            {
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 类型转Sql类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static SqlDbType ToSqlDbType(this Type type)
        {
            try
            {
                // The map is rebuilt on every call and keyed by the CLR full name.
                Dictionary<String, String> typeList = new Dictionary<string, string>();
                typeList.Add("System.Int64", "BigInt");
                typeList.Add("System.Byte[]", "Binary");
                typeList.Add("System.Boolean", "Bit");
                typeList.Add("System.String", "NVarChar");
                typeList.Add("System.Char[]", "NVarChar");
                typeList.Add("System.DateTime", "DateTime");
                typeList.Add("System.Decimal", "Decimal");
                typeList.Add("System.Double", "Float");
                typeList.Add("System.Int32", "Int");
                typeList.Add("System.Single", "Real");
                typeList.Add("System.Int16", "SmallInt");
                typeList.Add("System.Object", "Variant");
                typeList.Add("System.Byte", "TinyInt");
                typeList.Add("System.Guid", "UniqueIdentifier");


                // TrimEnd('&') strips the by-ref marker, so an out or ref parameter type such as
                // System.Int32& maps like System.Int32 to Int. An unmapped type, including int? or
                // uint, throws KeyNotFoundException, which the catch rethrows unchanged.
                return (SqlDbType)Enum.Parse(typeof(SqlDbType), typeList[type.FullName.TrimEnd("&".ToCharArray())]);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sql类型转类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Type ToType(this SqlDbType type)
        {
            try
            {
                // The mapping is many-to-one and not the inverse of ToSqlDbType: Char, NChar,
                // VarChar and Text all give string, but string maps back only to NVarChar.
                Dictionary<String, String> typeList = new Dictionary<string, string>();
                typeList.Add("BigInt", "System.Int64");
                typeList.Add("Binary", "System.Byte[]");
                typeList.Add("Bit", "System.Boolean");
                typeList.Add("Char", "System.String");
                typeList.Add("DateTime", "System.DateTime");
                typeList.Add("Date", "System.DateTime");
                typeList.Add("Decimal", "System.Decimal");
                typeList.Add("Float", "System.Double");
                typeList.Add("Image", "System.Byte[]");
                typeList.Add("Int", "System.Int32");
                typeList.Add("Money", "System.Decimal");
                typeList.Add("NChar", "System.String");
                typeList.Add("NText", "System.String");
                typeList.Add("Numeric", "System.Decimal");
                typeList.Add("NVarChar", "System.String");
                typeList.Add("Real", "System.Single");
                typeList.Add("SmallDateTime", "System.DateTime");
                typeList.Add("SmallInt", "System.Int16");
                typeList.Add("SmallMoney", "System.Decimal");
                typeList.Add("Variant", "System.Object");
                typeList.Add("Text", "System.String");
                typeList.Add("Timestamp", "System.Byte[]");
                typeList.Add("TinyInt", "System.Byte");
                typeList.Add("UniqueIdentifier", "System.Guid");
                typeList.Add("VarBinary", "System.Byte[]");
                typeList.Add("VarChar", "System.String");

                // Keys are the enum member names; a member with no entry, such as Xml or
                // DateTime2, throws KeyNotFoundException. Type.GetType finds these core types by
                // name alone.
                return Type.GetType(typeList[type.ToString()]);
            }
            catch
            {
                throw;
            }
        }

        public static int GetFieldAttributeCount<T>(this T evalue) 
        {
            var props = evalue.GetType().GetProperties();
            // Counts public properties of the run-time type that carry FieldAttribute directly,
            // not through inheritance; an object with none gives 0.
            var fieldProps = from prop in props where prop.GetCustomAttributes(typeof(FieldAttribute), false).Where(c => c != null).Count() > 0 select prop;
            if (fieldProps != null && fieldProps.Count()> 0)
            {
                return fieldProps.Count();
            }
            return 0;
        }
        #endregion
    }
}
