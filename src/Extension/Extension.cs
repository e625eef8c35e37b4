using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommonLib.Extension
{
    /// <summary>
    /// Reflection-based copy helpers.
    /// </summary>
    public static class Extension
    {
        /// <summary>
        /// Copies public fields only, from a new instance made by the parameterless constructor.
        /// Fields whose type implements ICloneable get Clone(). Other fields are copied by
        /// reference, and null fields stay null. Lists and dictionaries then get copies of their own
        /// whose cloneable elements are clones.
        /// </summary>
        public static T Clone<T>(this T objSrc)
        {
            T obj = (T)System.Activator.CreateInstance(objSrc.GetType());
            System.Type type = obj.GetType();
            // Source and copy have the same runtime type, so fieldinfos[i] and MemberFieldinfo[i]
            // refer to the same field.
            FieldInfo[] fieldinfos = type.GetFields();
            System.Type MemberType = objSrc.GetType();
            FieldInfo[] MemberFieldinfo = MemberType.GetFields();

            int i = 0;
            foreach (FieldInfo f in MemberFieldinfo)
            {
                //判断类型是否继承了 ICloneable 接口
                System.Type tType = f.FieldType.GetInterface("ICloneable", true);
                if (tType != null)
                {
                    System.ICloneable Clone = (System.ICloneable)f.GetValue(objSrc);
                    fieldinfos[i].SetValue(obj, Clone == null ? null : Clone.Clone());
                }
                else
                {
                    fieldinfos[i].SetValue(obj, f.GetValue(objSrc));
                }
               
                //判断类型是否实现了 IEnumerable 接口	
                System.Type IDIEnum = f.FieldType.GetInterface("IEnumerable", true);
                if (IDIEnum != null && f.GetValue(objSrc) != null)
                {
                    IEnumerable sourceItems = (IEnumerable)f.GetValue(objSrc);
                    System.Type IDList = fieldinfos[i].FieldType.GetInterface("IList", true);
                    System.Type DicList = fieldinfos[i].FieldType.GetInterface("IDictionary", true);
                    int index = 0;
                    // A list or dictionary copied above by reference is replaced by a new one of
                    // the same type, so the clones below go into the copy and not into the source.
                    if ((IDList != null || DicList != null) && ReferenceEquals(fieldinfos[i].GetValue(obj), sourceItems))
                    {
                        fieldinfos[i].SetValue(obj, Activator.CreateInstance(fieldinfos[i].FieldType, sourceItems));
                    }
                    if (IDList != null)
                    {
                        IList listg = (IList)fieldinfos[i].GetValue(obj);
                        foreach (object v in sourceItems)
                        {
                            tType = v == null ? null : v.GetType().GetInterface("ICloneable", true);
                            if (tType != null)
                            {
                                System.ICloneable Clone = (System.ICloneable)v;
                                listg[index] = Clone.Clone();
                            }
                            index++;

                        }

                    }
                    else if (DicList != null)
                    {
                        System.Collections.IDictionary dictionary =
                          (System.Collections.IDictionary)fieldinfos[i].GetValue(obj);
                        foreach (System.Collections.DictionaryEntry item in (IDictionary)sourceItems)
                        {
                            tType = item.Value == null ? null : item.Value.GetType().GetInterface("ICloneable", true);
                            if (tType != null)
                            {
                                System.ICloneable Clone = (System.ICloneable)item.Value;
                                dictionary[item.Key] = Clone.Clone();
                            }
                        }
                    }


                }
                i++;
            }
            return obj;
        }

        /// <summary>
        /// Element-wise clone into a new List. The result is always a List&lt;T&gt;, whatever the
        /// input's concrete type.
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }
    }
}
