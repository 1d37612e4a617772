/*
 * Copies values between objects of two types by matching public property names case-insensitively
 * through reflection, and merges one EntityCollection into another by a key property. Every Copy
 * overload ends in Copy<S,D>(destination, source, excludeName). That method walks the properties
 * of S, skips excluded names and passes each same-named destination property to GetPropertyValue.
 * GetPropertyValue converts the value to the destination type and writes it only when it differs
 * from the current value, clamping dates with ValueOK. UpdateData pairs items through FindEntity,
 * updates matches in place, appends copies of unmatched source items and returns the destination
 * items that have no source counterpart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Reflection;

namespace ElteTor.Aliexpress.Common.Utility
{
    /// <summary>
    /// 实体对象 直接FAST COPY
    /// </summary>
    public static class CopyEnitiy
    {
        /// <summary>
        /// 数据集 修改
        /// </summary>
        public static D[] UpdateData<S, D>(this EntityCollection<S> source, EntityCollection<D> destination, string keyFildName, params string[] excludeName)
            where S : class, new()
            where D : class, new()
        {

            // A null collection on either side gives null, the same result as a merge in which
            // every destination item had a source match.
            if (destination == null || null == source)
                return null;

            // Unmatched source items are appended only after the loop, so FindEntity sees just the
            // original destination items. Two new source items with the same key are therefore
            // both appended.
            List<S> newItems = new List<S>();//新增的数据
            Type typeS = typeof(S);
            foreach (S model in source)
            {
                // When S has no public property named keyFildName in any casing, the method
                // returns null at the first item, before anything is changed. An empty source
                // skips this check.
                PropertyInfo pi = typeS.GetProperty(keyFildName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                if (null == pi)
                    return null;

                object keyValue = pi.GetValue(model, null);
                // keyValue must not be null, because FindEntity calls keyValue.Equals on it.
                D dest = FindEntity<D>(destination, keyFildName, keyValue);//根据 key值 查找传人的 bdc 实体对象
                // No destination item has this key, so the item is queued for insertion. Otherwise
                // the existing destination object is overwritten in place, with excludeName
                // honoured.
                if (null == dest)
                {
                    newItems.Add(model);
                }
                else
                {
                    Copy<S, D>(model, dest, excludeName);
                }
            }//end for each

            foreach (S model in newItems)
            {
                // Each queued item becomes a new D built by the excludeName overload and is added
                // to destination.
                destination.Add(Copy<S, D>(model, excludeName));
            }

            //bf 删除在数据库没有存在的数据
            List<D> unmatchedItems = new List<D>();//
            Type typeD = typeof(D);
            // This pass runs after the additions, so the appended items are checked too. Each one
            // matches the source item it came from and is never reported.
            foreach (D model in destination)
            {
                // If D lacks the key property, FindEntity<D> in the first pass matched nothing, so
                // every source item was appended before the method returns null here.
                PropertyInfo pi = typeD.GetProperty(keyFildName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                if (null == pi)
                    return null;

                object keyValue = pi.GetValue(model, null);
                S s = FindEntity<S>(source, keyFildName, keyValue);//根据 key值 查找传人的 bdc 实体对象
                if (null == s)
                {
                    unmatchedItems.Add(model);
                }
            }

            // When every destination item has a source match the result is null, not an empty
            // array.
            if (unmatchedItems.Count > 0)
                return unmatchedItems.ToArray();
            else
                return null;
        }

        /// <summary>
        /// 根据 Key 查找 数据集中 相对应实体
        /// </summary>
        /// <typeparam name="D"></typeparam>
        /// <param name="destination"></param>
        /// <param name="keyFildName"></param>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        private static D FindEntity<D>(EntityCollection<D> destination,string keyFildName, object keyValue)
            where D : class, new()
        {

            // Scans every public property of each item, compares names case-insensitively and
            // returns the first item whose key value Equals keyValue. It returns null when nothing
            // matches or the collection is empty. Boxed Equals also compares types, so an int key
            // 5 never matches a long key 5.
            Type typeD = typeof(D);
            foreach (D model in destination)
            {
                foreach (PropertyInfo pi in typeD.GetProperties())
                {
                    if (pi.Name.ToLower() == keyFildName.ToLower())
                    {
                        object o = pi.GetValue(model, null);
                        if (keyValue.Equals(o))
                        {
                            return model;
                        }
                    }
                }
                
            }
            return null;
        }

        /// <summary>
        /// 数据对象(tempModel) 直接复制到 建立一个新的数据类型
        /// </summary>
        public static D Copy<S, D>(this S source)
            where S : class, new()
            where D : class, new()
        {
            // With explicit type arguments, passing (d, source) selects the (destination, source)
            // overload. Its property count is discarded and the new D is returned.
            D d = new D();
            Copy<S, D>(d, source);
            return d;
        }

        /// <summary>
        /// 数据对象(tempModel) 直接复制到 建立一个新的数据类型
        /// </summary>
        public static D Copy<S, D>(this S source, params string[] excludeName)
            where S : class,new()
            where D : class,new()
        {
            // A call without exclusions binds to the parameterless overload above, which C#
            // prefers over this params form.
            D d = new D();
            Copy<S, D>(d, source, excludeName);
            return d;
        }

        /// <summary>
        /// 单个对象的类型同名属性copy
        /// </summary>
        public static D Copy<S, D>(this S source, D destination, params string[] excludeName) 
            where S : class,new()
            where D : class,new() 
        {
            Copy<S, D>(destination, source, excludeName);
            return destination;
        }

        /// <summary>
        /// 类型同名属性copy
        /// </summary>
        public static D[] Copy<S, D>(this S[] source, params string[] excludeName)
            where S : class,new()
            where D : class,new()
        {
            // A null array gives null. A null element becomes a new D with default values, because
            // the core Copy returns 0 without touching it.
            if (null == source)
                return null;
            List<D> ls = new List<D>();
            foreach (S model in source)
            {
                ls.Add(Copy<S, D>(model, excludeName));
            }
            return ls.ToArray();
        }


        public static D[] Copy<S, D>(this S[] source)
            where S : class,new()
            where D : class,new()
        {
            return Copy<S,D>(source, new string[] { });
        }

        /// <summary>
        /// 类型同名属性copy
        /// </summary>
        public static EntityCollection<D> Copy<S, D>(this Collection<S> source, params string[] excludeName)
            where S : class, new()
            where D : class, new()
        {

            if (null == source) return null;
            EntityCollection<D> ls = new EntityCollection<D>();
            foreach (S s in source)
            {
                ls.Add(Copy<S, D>(s, excludeName));
            }
            return ls;
        }


        /// <summary>
        /// 类型同名属性copy
        /// </summary>
        public static EntityCollection<D> Copy<S, D>(this Collection<S> source)
            where S : class, new()
            where D : class, new()
        {
            return Copy<S, D>(source, new string[] { });
        }


        /// <summary>
        /// 类型同名属性copy
        /// </summary>
        public static EntityCollection<D> Copy<S, D>(this EntityCollection<S> source, params string[] excludeName)
            where S : class, new()
            where D : class, new()
        {

            if (null == source) return null;

            EntityCollection<D> ls = new EntityCollection<D>();

            foreach (S s in source)
            {
                ls.Add(Copy<S, D>(s, excludeName));
            }
            return ls;
        }

        /// <summary>
        /// 类型同名属性copy
        /// </summary>
        public static EntityCollection<D> Copy<S, D>(this EntityCollection<S> source)
            where S : class, new()
            where D : class, new()
        {
            // A null literal for a params string[] arrives as a null array, and the core Copy
            // later replaces it with an empty one.
            return Copy<S, D>(source, null);
        }


        /// <summary>
        ///  属性值 赋值
        /// </summary>
        /// <typeparam name="T">实体对象</typeparam>
        /// <returns></returns>
        private static T GetPropertyValue<T>(T target, PropertyInfo pi, object tempValue, object desValue)
        {
            // Writes tempValue into property pi of target, picking a conversion by property type.
            // It writes only when the result differs from desValue, the destination's current
            // value, and pi is writable. A Nullable<T> property is handled as T, so an int?
            // destination receives an int.
            Type propertyType = pi.PropertyType;

            try
            {
                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    propertyType = propertyType.GetGenericArguments()[0];
                }

                // A null source clears the destination only when the destination holds a non-null,
                // non-DBNull value. A destination that is already null is left untouched.
                if (null == tempValue)
                {
                    if (desValue != null && desValue != DBNull.Value && pi.CanWrite)
                        pi.SetValue(target, null, null);
                }
                else if (propertyType.IsEnum)
                {
                    // A value not defined in the enum is skipped: source 7 for an enum with
                    // members 0, 1 and 2 leaves the destination unchanged. Enum.ToObject turns the
                    // number into the enum type, so the comparison with desValue is between like
                    // types.
                    if (propertyType.IsEnumDefined(tempValue))
                    {
                        object enumValue = Enum.ToObject(propertyType, tempValue);
                        if (!enumValue.Equals(desValue))
                        {
                            if (pi.CanWrite)
                                pi.SetValue(target, enumValue, null);
                        }
                    }
                }
                else if (propertyType == typeof(System.DateTime))
                {
                    // A source DateTime.MinValue is treated as "not set" and skipped, and so is an
                    // empty or unparsable string.
                    DateTime parsedTime;

                    if (tempValue is System.DateTime)
                    {
                        if (!tempValue.Equals(desValue))
                        {
                            DateTime dt = (DateTime)tempValue;
                            if (dt != DateTime.MinValue && pi.CanWrite)
                                pi.SetValue(target, ValueOK(dt), null);
                        }
                    }
                    else if (tempValue is System.String)
                    {
                        // DateTime.TryParse(string, out) uses the current thread culture, so
                        // whether a string parses depends on culture settings. A parsed value is
                        // also clamped by ValueOK.
                        if (DateTime.TryParse(tempValue as string, out parsedTime) && !parsedTime.Equals(desValue))
                        {
                            if (pi.CanWrite)
                                pi.SetValue(target, ValueOK(parsedTime), null);
                        }

                    }
                }
                else if (!(tempValue is System.String) && propertyType.FullName == typeof(System.String).FullName)
                {
                    if (!tempValue.Equals(desValue))
                    {
                        if (pi.CanWrite)
                            pi.SetValue(target, tempValue.ToString(), null);
                    }
                }
                else
                {
                    // Differing type names trigger Convert.ChangeType. For example, an int 5 going
                    // into a long property becomes 5L and is compared with the current value as a
                    // long.
                    if (tempValue.GetType().FullName != propertyType.FullName)
                    {
                        try
                        {
                            object converted = Convert.ChangeType(tempValue, propertyType);
                            if (!converted.Equals(desValue))
                            {
                                if (pi.CanWrite)
                                    pi.SetValue(target, converted, null);
                            }
                        }
                        catch
                        {
                            // When ChangeType fails, the raw value is written directly. This
                            // succeeds, for example, when a derived-class object goes into a
                            // base-class property. If that write throws too, the outer catch
                            // repeats the conversion and its exception leaves the method.
                            pi.SetValue(target, tempValue, null);
                        }
                    }
                    else
                    {
                        // Same type: reference types without an Equals override compare by
                        // reference, so a distinct object with equal content is still written.
                        if (!tempValue.Equals(desValue))
                        {
                            if (pi.CanWrite)
                                pi.SetValue(target, tempValue, null);
                        }
                    }
                }
            }
            catch
            {
                // Conversion uses the property type, with Nullable<> unwrapped. Any exception
                // thrown here goes to the caller.
                object converted = Convert.ChangeType(tempValue, propertyType);

                if (!object.Equals(converted, desValue))
                {
                    if (pi.CanWrite)
                        pi.SetValue(target, converted, null);
                }
            }

            return target;
        }
        /// <summary>
        /// 防止时间值超出边界
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static DateTime ValueOK(DateTime dt)
        {
            // Clamps into 1754-01-01 through 9999-12-31 00:00:00. So 0001-01-01 becomes
            // 1754-01-01, and 9999-12-31 18:00 becomes 9999-12-31 00:00 because the upper bound is
            // midnight.
            DateTime sqlLow = new DateTime(1754, 1, 1);
            DateTime sqlHigh = new DateTime(9999, 12, 31);
            if (dt < sqlLow)
            {
                return sqlLow;
            }
            else if (dt > sqlHigh)
            {
                return sqlHigh;
            }

            return dt;
        }

        /// <summary>
        /// 类型同名属性copy
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="source"></param>
        public static int Copy<S, D>(D destination, S source, params string[] excludeName)
            where S : class, new()
            where D : class, new()
        {

            if (null == destination || null == source)
                return 0;

            if (excludeName == null)
                excludeName = new string[] { };
            List<string> excludedNames = new List<string>();
            foreach (string s in excludeName)
            {
                // Names are lowered so that exclusion is case-insensitive. A null entry in
                // excludeName throws here.
                excludedNames.Add(s.ToLower());
            }

            int cnt = 0;
            // Destination properties come from the runtime type, so a subclass instance exposes
            // its extra properties. Source properties come from the static type S.
            Type destType = destination.GetType();
            Type sourceType = typeof(S);
            foreach (PropertyInfo pi in sourceType.GetProperties())
            {
                if (!excludedNames.Contains(pi.Name.ToLower()))
                {
                    // Matching ignores case, so source "Name" fills destination "name". A source
                    // property with no destination counterpart is skipped and not counted.
                    PropertyInfo destProperty = destType.GetProperty(pi.Name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                    if (null != destProperty)
                    {
                        object tempValue = pi.GetValue(source, null);
                        object desValue = destProperty.GetValue(destination, null);
                        destination = GetPropertyValue<D>(destination, destProperty, tempValue, desValue);

                        cnt++;
                    }
                }

            }
            return cnt;
        }
    }
}
