/*
 * Copies property values between objects by reflection and reads a single property by name. Both
 * copy methods walk a property list and read each value through InvokeMember. They switch on the
 * property type's full name to pick a Convert call, then set the value on the target. A property
 * whose read or write throws is skipped silently, so a copy can succeed only in part and still
 * return true. Null values are never copied, which leaves the target's existing value in place.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data.Common;
using System.Data;
using System.Linq;
namespace Fly.FlyCommon
{
    public class EntityHelper
    {
        /// <summary>   
        /// 实体数据从formEntity对象转换到toEntity对象（同类）   
        /// </summary>   
        public static bool ConvertEntity2Entity<T>(T fromEntity, T toEntity) where T : new()
        {
            // The outer catch returns false only for failures outside the per-property loop;
            // exceptions from single properties are swallowed by the inner catch.
            try
            {
                // A null source copies nothing and still returns true.
                if (fromEntity != null)
                {
                    // Public and non-public instance properties of T are both included, so private
                    // properties are copied too.
                    PropertyInfo[] fromProperties = typeof(T).GetProperties(BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

                    if (fromProperties != null && fromProperties.Length > 0)
                    {
                        foreach (PropertyInfo fromProperty in fromProperties)
                        {
                            try
                            {
                                object value = typeof(T).InvokeMember(fromProperty.Name, BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, fromEntity, null);
                                // Properties named ID in any letter case are never copied, so the
                                // target keeps its own key; null source values are also skipped
                                // rather than clearing the target.
                                if (fromProperty != null && value != null && fromProperty.Name.ToUpper() != "ID")
                                {
                                    string typeName = fromProperty.PropertyType.ToString();
                                    switch (typeName)
                                    {
                                        // Type names are matched as strings. A short? property
                                        // reports "System.Nullable`1[System.Int16]", and a
                                        // non-null boxed value of it is a plain short, so the same
                                        // Convert call serves the plain and nullable forms.
                                        case "System.Int16":
                                        case "System.Nullable`1[System.Int16]":
                                            fromProperty.SetValue(toEntity, Convert.ToInt16(value), null);
                                            break;
                                        case "System.Int32":
                                        case "System.Nullable`1[System.Int32]":
                                            fromProperty.SetValue(toEntity, Convert.ToInt32(value), null);
                                            break;
                                        case "System.Int64":
                                        case "System.Nullable`1[System.Int64]":
                                            fromProperty.SetValue(toEntity, Convert.ToInt64(value), null);
                                            break;
                                        case "System.Boolean":
                                        case "System.Nullable`1[System.Boolean]":
                                            fromProperty.SetValue(toEntity, Convert.ToBoolean(value), null);
                                            break;
                                        case "System.DateTime":
                                        case "System.Nullable`1[System.DateTime]":
                                            fromProperty.SetValue(toEntity, Convert.ToDateTime(value), null);
                                            break;
                                        case "System.Decimal":
                                        case "System.Nullable`1[System.Decimal]":
                                            fromProperty.SetValue(toEntity, Convert.ToDecimal(value), null);
                                            break;
                                        case "System.Double":
                                        case "System.Nullable`1[System.Double]":
                                            fromProperty.SetValue(toEntity, Convert.ToDouble(value), null);
                                            break;
                                        // An empty Guid is not copied, so the target keeps its
                                        // current Guid; a Guid? property does not match this case
                                        // and falls to default, which copies it as is.
                                        case "System.Guid":
                                            if ((Guid)value != Guid.Empty)
                                            {
                                                fromProperty.SetValue(toEntity, value, null);
                                            }
                                            break;
                                        // Any other type, including string, enum and Guid?, is set
                                        // exactly as read, since source and target share type T.
                                        default:
                                            {
                                                fromProperty.SetValue(toEntity, value, null);
                                                break;
                                            }
                                    }
                                }
                                continue;//加入此行是确保进行下一次循环
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 实体数据从formEntity对象转换到toEntity对象（不同类之间的实体对应的属性赋值） 
        /// </summary>
        public static bool ConvertEntity2OtherEntity<T, U>(T fromEntity, U toEntity)
        where T : class
        where U : class
        {
            try
            {
                if (fromEntity != null)
                {
                    // fromProperties holds the properties of the target type U and toProperties
                    // those of the source type T; the loop walks U's properties and reads each one
                    // from the source by name.
                    PropertyInfo[] fromProperties = typeof(U).GetProperties(BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    PropertyInfo[] toProperties = typeof(T).GetProperties(BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    List<string> propertyNames = new List<string>();
                    if (toProperties != null)
                    {

                        propertyNames = toProperties.Select(r => r.Name).ToList();
                        // A source type with no instance properties makes the method return false
                        // before anything is copied.
                        if (propertyNames == null || propertyNames.Count < 1) return false;

                    }


                    if (fromProperties != null && fromProperties.Length > 0)
                    {
                        foreach (PropertyInfo fromProperty in fromProperties)
                        {
                            // Target properties with no same-named property on T are skipped;
                            // names must match exactly, including case.
                            if (!propertyNames.Contains(fromProperty.Name))
                            {
                                continue;
                            }
                            try
                            {
                                // The value is read through T by name, so a T property with the
                                // same name but a different type is still read and then converted
                                // by the target property's type below.
                                object value = typeof(T).InvokeMember(fromProperty.Name, BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, fromEntity, null);
                                if (fromProperty != null && value != null)
                                {
                                    // The switch keys on the target property's type, so a source
                                    // int copied into a long target goes through Convert.ToInt64;
                                    // a value that cannot be converted throws and the property is
                                    // left unchanged.
                                    string typeName = fromProperty.PropertyType.ToString();

                                    switch (typeName)
                                    {
                                        case "System.Int16":
                                        case "System.Nullable`1[System.Int16]":
                                            fromProperty.SetValue(toEntity, Convert.ToInt16(value), null);
                                            break;
                                        case "System.Int32":
                                        case "System.Nullable`1[System.Int32]":
                                            fromProperty.SetValue(toEntity, Convert.ToInt32(value), null);
                                            break;
                                        case "System.Int64":
                                        case "System.Nullable`1[System.Int64]":
                                            fromProperty.SetValue(toEntity, Convert.ToInt64(value), null);
                                            break;
                                        case "System.Boolean":
                                        case "System.Nullable`1[System.Boolean]":
                                            fromProperty.SetValue(toEntity, Convert.ToBoolean(value), null);
                                            break;
                                        case "System.DateTime":
                                        case "System.Nullable`1[System.DateTime]":
                                            fromProperty.SetValue(toEntity, Convert.ToDateTime(value), null);
                                            break;
                                        case "System.Decimal":
                                        case "System.Nullable`1[System.Decimal]":
                                            fromProperty.SetValue(toEntity, Convert.ToDecimal(value), null);
                                            break;
                                        case "System.Double":
                                        case "System.Nullable`1[System.Double]":
                                            fromProperty.SetValue(toEntity, Convert.ToDouble(value), null);
                                            break;
                                        case "System.Byte":
                                        case "System.Nullable`1[System.Byte]":
                                            fromProperty.SetValue(toEntity, Convert.ToByte(value), null);
                                            break;
                                        case "System.Guid":
                                        // Guid values, including empty ones, are copied as is
                                        // here, unlike ConvertEntity2Entity, which skips
                                        // Guid.Empty.
                                        case "System.Nullable`1[System.Guid]":
                                            fromProperty.SetValue(toEntity, value, null);
                                            break;
                                        default:
                                            {
                                                // A value whose type does not fit the target
                                                // property is set as its ToString text. This only
                                                // succeeds for string targets, e.g. an enum source
                                                // into a string target gives the enum's name; other
                                                // mismatches throw and the property is skipped.
                                                if (!fromProperty.PropertyType.IsInstanceOfType(value))
                                                {
                                                    fromProperty.SetValue(toEntity, value.ToString(), null);
                                                }
                                                else
                                                {
                                                    fromProperty.SetValue(toEntity, value, null);
                                                }
                                                break;
                                            }
                                    }
                                }
                                continue;//加入此行是确保进行下一次循环
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据属性名称获取实例指定属性的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static object GetInstancePropertyValue<T>(T entity, string propertyName)
            where T : new()
        {
            object value = null;
            try
            {
                if (entity != null)
                {
                    // The runtime type of entity is used, so properties of a derived class are
                    // found even when T is a base type.
                    Type type = entity.GetType();
                    // Only public properties are searched, and the name must match exactly, case
                    // included.
                    PropertyInfo[] propertyInfos = type.GetProperties();
                    foreach (PropertyInfo pi in propertyInfos)
                    {
                        if (pi.Name.Equals(propertyName))
                        {
                            value = pi.GetValue(entity, null);
                            break;

                        }
                    }
                }
            }
            catch
            {
                // A getter that throws also yields null, so null can mean a missing property, a
                // null entity, a failed read or a property whose value is null.
                return null;
            }
            return value;
        }
    }
}
