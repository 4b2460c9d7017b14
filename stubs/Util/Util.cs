// Stand-in for the host platform's SDK: small helpers (strings, lists, objects, JSON conversion, paths, form constants).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Util
{
    /// <summary>
    /// Helpers here work without a web request, so folders resolve under the data folder and
    /// request values come from environment variables.
    /// </summary>
    public static class StringUtils
    {
        public static bool EqualsIgnoreCase(this string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static int LengthOfChar(string s)
        {
            return s == null ? 0 : s.Length;
        }
    }

    public static class ListUtils
    {
        public static bool IsEmpty<T>(this IEnumerable<T> list)
        {
            return list == null || !list.Any();
        }

        public static bool IsEmpty(IEnumerable list)
        {
            return list == null || !list.GetEnumerator().MoveNext();
        }
    }

    public static class ObjectUtils
    {
        public static bool IsNullOrEmpty(object o)
        {
            return o == null || o is DBNull || (o is string && ((string)o).Length == 0);
        }

        public static bool IsNullOrEmptyOrWhiteSpace(this object o)
        {
            return IsNullOrEmpty(o) || (o is string && string.IsNullOrWhiteSpace((string)o));
        }

        public static object CreateCopy(object source)
        {
            return Copy(source, new Dictionary<object, object>(new RefComparer()));
        }

        private static object Copy(object o, Dictionary<object, object> done)
        {
            if (o == null)
            {
                return null;
            }
            var t = o.GetType();
            if (t.IsPrimitive || t.IsEnum || o is string || o is decimal || o is DateTime || o is Type || o is Delegate
                || o is MemberInfo || o is Pointer || o is IntPtr || o is Kingdee.BOS.Context || o is System.Globalization.CultureInfo)
            {
                return o;
            }
            object copy;
            if (done.TryGetValue(o, out copy))
            {
                return copy;
            }
            var arr = o as Array;
            if (arr != null)
            {
                var a = (Array)arr.Clone();
                done[o] = a;
                if (!t.GetElementType().IsPrimitive)
                {
                    var idx = new int[a.Rank];
                    for (int i = 0; i < a.Length; i++)
                    {
                        int r = i;
                        for (int d = a.Rank - 1; d >= 0; d--)
                        {
                            idx[d] = r % a.GetLength(d) + a.GetLowerBound(d);
                            r /= a.GetLength(d);
                        }
                        a.SetValue(Copy(arr.GetValue(idx), done), idx);
                    }
                }
                return a;
            }
            copy = FormatterServices.GetUninitializedObject(t);
            done[o] = copy;
            for (var bt = t; bt != null; bt = bt.BaseType)
            {
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(copy, Copy(f.GetValue(o), done));
                }
            }
            return copy;
        }

        private class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }

    public static class KDObjectConverter
    {
        public static object ConvertObjectToType(IDictionary<string, object> values, Type type, JavaScriptSerializer serializer)
        {
            var obj = Activator.CreateInstance(type);
            foreach (var kv in values)
            {
                var p = type.GetProperty(kv.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p != null && p.CanWrite && kv.Value != null)
                {
                    p.SetValue(obj, serializer.ConvertToType(kv.Value, p.PropertyType));
                }
            }
            return obj;
        }

        public static T DeserializeObject<T>(string json)
        {
            var serializer = new JavaScriptSerializer();
            if (typeof(T) == typeof(JSONArray) || typeof(T) == typeof(JSONObject))
            {
                return (T)ToJson(serializer.DeserializeObject(json));
            }
            return serializer.Deserialize<T>(json);
        }

        public static string SerializeObject(object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }

        private static object ToJson(object value)
        {
            var dict = value as IDictionary<string, object>;
            if (dict != null)
            {
                var o = new JSONObject();
                foreach (var kv in dict)
                {
                    o[kv.Key] = ToJson(kv.Value);
                }
                return o;
            }
            var arr = value as object[];
            if (arr != null)
            {
                var a = new JSONArray();
                a.AddRange(arr.Select(ToJson));
                return a;
            }
            return value;
        }
    }

    public static class PathUtils
    {
        /// <summary>The site's folder (in the data folder); the site has it, so it is made when missing.</summary>
        public static string GetPhysicalPath(string folder)
        {
            // The folder is resolved and created under the data folder, not under the web site's
            // physical folder that the platform maps it to.
            return Directory.CreateDirectory(Path.Combine(Kingdee.BOS.App.Data.DBUtils.DataFolder, folder)).FullName;
        }

        public static string GetPhysicalPath(string folder, string file)
        {
            return Path.Combine(GetPhysicalPath(folder), file);
        }
    }

    public static class RequestUtils
    {
        public static string GetLoginUrl()
        {
            return Environment.GetEnvironmentVariable("LANG_LOGIN_URL") ?? string.Empty;
        }

        public static bool CheckRequestDotNet4()
        {
            return Environment.Version.Major >= 4;
        }

        /// <summary>
        /// This reads an environment variable of that name instead of a key of the request's URL,
        /// and gives defaultValue when the variable is unset.
        /// </summary>
        public static string GetUrlKey(string key, string defaultValue)
        {
            return Environment.GetEnvironmentVariable(key) ?? defaultValue;
        }
    }

    public static class FormConst
    {
        public const string MainPageId = "MainPage";
        public const string INFOPANEL_ID = "InfoPanel";
        public const string MC_MultilanguageCenter = "245c99b600134d6bbc4ccd1829abf679";
        public const string SubSystem_SysSetting = "SysSetting";
        public const string ML_BuildOnLine = "MLBuildOnLine";
    }
}
