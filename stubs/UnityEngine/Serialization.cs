// Stand-in for the Unity engine's JsonUtility (public and [SerializeField] fields, no properties, through
// System.Text.Json), Resources (text assets read from the Resources folder beside the program), TextAsset and
// the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute
    {
        public readonly float height;
        public SpaceAttribute() { height = 8f; }
        public SpaceAttribute(float height) { this.height = height; }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_Options = MakeOptions(false);
        static readonly JsonSerializerOptions s_Pretty = MakeOptions(true);

        static JsonSerializerOptions MakeOptions(bool pretty)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(FieldsOnly);
            return new JsonSerializerOptions
            {
                WriteIndented = pretty,
                IncludeFields = true,
                TypeInfoResolver = resolver,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            };
        }

        static bool Serializable(Type t)
        {
            return !typeof(Object).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetCustomAttribute<NonSerializedAttribute>() != null || f.IsInitOnly || !Serializable(f.FieldType)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    FieldInfo field = f;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    // As in Unity, a null string is written as an empty one.
                    p.Get = field.FieldType == typeof(string) ? o => field.GetValue(o) ?? "" : o => field.GetValue(o);
                    p.Set = (o, v) => field.SetValue(o, v);
                    info.Properties.Add(p);
                }
            }
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Options);
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            return JsonSerializer.Deserialize(json, type, s_Options);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            object read = FromJson(json, objectToOverwrite.GetType());
            if (read == null) return;
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                for (Type t = objectToOverwrite.GetType(); t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (doc.RootElement.TryGetProperty(f.Name, out _)) f.SetValue(objectToOverwrite, f.GetValue(read));
            }
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() { m_Bytes = new byte[0]; }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        /// <summary>The Resources folder: UNITY_RESOURCES_PATH, else "Resources" beside the program.</summary>
        public static string root
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                return string.IsNullOrEmpty(path) ? System.IO.Path.Combine(AppContext.BaseDirectory, "Resources") : path;
            }
        }

        /// <summary>Objects that the program itself provides under a resource path (prefabs built in code).</summary>
        public static readonly Dictionary<string, Func<Object>> providers = new Dictionary<string, Func<Object>>();

        static string FindFile(string path)
        {
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.Combine(root, path));
            string stem = System.IO.Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir))
                if (System.IO.Path.GetFileNameWithoutExtension(f) == stem) return f;
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        /// <summary>
        /// Only objects registered in providers and files loaded as TextAsset come back here. A
        /// file whose name matches becomes a TextAsset whatever its extension, and any other
        /// requested type gives null. Unity, by contrast, loads prefabs, textures and other
        /// imported assets, and gives a TextAsset only for text-type files.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (providers.TryGetValue(path, out Func<Object> make))
            {
                Object made = make();
                if (systemTypeInstance.IsInstanceOfType(made)) return made;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path);
                if (file != null) return new TextAsset(System.IO.Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return (T[])LoadAll(path, typeof(T)); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            string dir = System.IO.Path.Combine(root, path);
            if (Directory.Exists(dir) && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string[] files = Directory.GetFiles(dir);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files)
                    found.Add(new TextAsset(System.IO.Path.GetFileNameWithoutExtension(f), File.ReadAllBytes(f)));
            }
            Array result = Array.CreateInstance(systemTypeInstance, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
