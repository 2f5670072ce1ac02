// Stand-in for UnityEngine (Unity engine): JsonUtility over public and [SerializeField] fields. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)) yield return f;
        }

        public static string ToJson(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms)) Write(w, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteStartObject(); w.WriteEndObject(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case IConvertible c when v.GetType().IsPrimitive: w.WriteNumberValue(c.ToInt64(CultureInfo.InvariantCulture)); return;
                case IList list:
                    w.WriteStartArray();
                    foreach (object e in list) Write(w, e);
                    w.WriteEndArray();
                    return;
            }
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(v.GetType()))
            {
                w.WritePropertyName(f.Name);
                object fv = f.GetValue(v);
                if (fv == null && f.FieldType == typeof(string)) w.WriteStringValue("");
                else Write(w, fv);
            }
            w.WriteEndObject();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) return Read(doc.RootElement, type);
        }

        static object Read(JsonElement e, Type t)
        {
            if (t == typeof(string)) return e.GetString();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item, et));
                if (!t.IsArray) return list;
                Array a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            // Creates the object without calling a constructor and never rejects a type. Unity's
            // FromJson throws for types derived from UnityEngine.Object, such as MonoBehaviour.
            object o = RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in Fields(t))
                if (e.TryGetProperty(f.Name, out JsonElement fe)) f.SetValue(o, Read(fe, f.FieldType));
            return o;
        }
    }
}
