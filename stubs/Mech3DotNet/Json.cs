// Stand-in for the game-data library's data binding: JSON blocks are read with System.Text.Json into the
// library's types. Fields are included and keep their C# spelling; enums are written as their names (numbers are
// accepted too). A union type (a class with Variant and As*() accessors) is written as an object with one member
// named after the variant, holding its payload: {"ByRange": {"min": 1, "max": 2}}; a variant without a payload
// may also be written as its bare name: "None".
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mech3AxInterop;

namespace Mech3DotNet
{
    public enum GameType { MW, PM, RC }

    /// <summary>The payload type that a union variant carries.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class PayloadAttribute : Attribute
    {
        public Type type;
        public PayloadAttribute(Type type) { this.type = type; }
    }

    /// <summary>Base of the library's union types: the variant and its payload.</summary>
    public abstract class Union<TVariants> where TVariants : struct, Enum
    {
        public TVariants Variant { get; internal set; }
        internal object payload;

        protected T As<T>(TVariants variant)
        {
            if (!Variant.Equals(variant))
                throw new InvalidOperationException("The value is " + Variant + ", not " + variant);
            return (T)payload;
        }

        protected bool Is(TVariants variant)
        {
            return Variant.Equals(variant);
        }
    }

    internal sealed class UnionConverter<TUnion, TVariants> : JsonConverter<TUnion>
        where TUnion : Union<TVariants>, new() where TVariants : struct, Enum
    {
        public override TUnion Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            TUnion u = new TUnion();
            if (reader.TokenType == JsonTokenType.String)
            {
                u.Variant = Enum.Parse<TVariants>(reader.GetString());
                return u;
            }
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException("A " + typeof(TUnion).Name + " is an object or a variant name");
            reader.Read();
            if (reader.TokenType != JsonTokenType.PropertyName)
                throw new JsonException("A " + typeof(TUnion).Name + " names its variant");
            string name = reader.GetString();
            u.Variant = Enum.Parse<TVariants>(name);
            reader.Read();
            PayloadAttribute p = typeof(TVariants).GetField(name).GetCustomAttribute<PayloadAttribute>();
            if (p != null)
                u.payload = JsonSerializer.Deserialize(ref reader, p.type, options);
            else
                reader.Skip();
            reader.Read();
            if (reader.TokenType != JsonTokenType.EndObject)
                throw new JsonException("A " + typeof(TUnion).Name + " holds one variant");
            return u;
        }

        public override void Write(Utf8JsonWriter writer, TUnion value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(value.Variant.ToString());
            if (value.payload != null)
                JsonSerializer.Serialize(writer, value.payload, value.payload.GetType(), options);
            else
                writer.WriteNullValue();
            writer.WriteEndObject();
        }
    }

    /// <summary>Reads blocks of an archive into the library's types.</summary>
    public static class Archive
    {
        public static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public static T FromJson<T>(string text)
        {
            return JsonSerializer.Deserialize<T>(text, options);
        }

        /// <summary>The named block of an archive read as JSON; throws when the block is missing.</summary>
        public static T Block<T>(Wrapper.RawDataBlock[] blocks, string name)
        {
            Wrapper.RawDataBlock b = Wrapper.GetBlockEntry(blocks, name);
            if (b == null)
                throw new KeyNotFoundException("No block named " + name);
            return FromJson<T>(b.dataAsText);
        }

        /// <summary>Every block of the archive read as JSON, by block name.</summary>
        public static Dictionary<string, T> AllBlocks<T>(string path, GameType gameType)
        {
            Dictionary<string, T> res = new Dictionary<string, T>();
            foreach (Wrapper.RawDataBlock b in Wrapper.ReaderMain(path, gameType))
                res[b.onlyFileName] = FromJson<T>(b.dataAsText);
            return res;
        }
    }
}
