/*
 * Defines the message exchanged between NetBench and its server, and the byte layouts built on it.
 * Write and Read frame a packet on the TCP stream, and NetBench's receive and send threads call
 * them for every packet. The tagged object serializer turns payload values into bytes and back
 * through reflection, with two locked caches: one for type lookups by name, one for each type's
 * ordered field list. CacheChunk lays out one piece of a cached file for upload, and Crc32
 * checksums a file before CheckCRC asks the server about it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

/// <summary>
/// One NetBench message and its wire format, shared by the client (NetBench) and the server stand-in.
///
/// Wire format. A connection is a TCP stream of packets, each written as four little-endian int32 values,
/// msgType, from, to and the payload length (-1 for no payload), followed by the payload bytes.
/// SerializeData/DeserializeData write an object as a tagged value: byte 0 is null; byte 1 is followed by the
/// type's full name (a BinaryWriter string) and its value: an enum as an int64; a primitive or string as
/// BinaryWriter writes it; byte[] as an int32 length and its bytes; any other array as an int32 length and each
/// element as a tagged value; a [Serializable] class or struct as each of its fields not marked [NonSerialized]
/// (base class first, in declaration order) as a tagged value. CRCs are CRC-32 (IEEE).
/// </summary>
public class NetBenchPacket
{
    /// <summary>
    /// Members go on the wire as their int32 position, starting with Data at 0, so inserting or
    /// reordering members changes every later value and the range IsClientState checks.
    /// </summary>
    public enum MessageType
    {
        Data,
        IDget,
        GiveGameVersion,
        FullAuth,
        NewClient,
        ClientQuit,
        ConnTerminated,
        SetClientName,
        SetShard,
        SetShardUnidirectional,
        Client_SetCustomInt1,
        Client_SetCustomInt2,
        Client_SetCustomInt3,
        Client_SetCustomInt4,
        Client_SetCustomInt5,
        Client_SetCustomInt6,
        Client_SetCustomInt7,
        Client_SetCustomInt8,
        Client_SetCustomFloat1,
        Client_SetCustomFloat2,
        Client_SetCustomFloat3,
        AllocationRequest,
        AllocationConfirm,
        CompletePersistentData,
        PersistentDataPatch,
        PersistentDataRemove,
        PersistentDataNuke,
        AllPDUs,
        ClaimPDU,
        ReleasePDU,
        FreePDU,
        DonatePDU,
        FlagSet,
        FlagUnSet,
        FlagRemove,
        IntSet,
        CacheFetch,
        CacheCRCCorrect,
        CacheCRCWrong,
        CacheStoreRequest,
        CacheStoreChunk,
        RQusConvArray,
        GRarrayConvert,
        RestartSession,
        ExpireSession
    }

    public MessageType msgType;
    public byte[] data1;
    public int from;
    public int to;

    internal static bool IsClientState(MessageType t)
    {
        // Relies on the client-state messages being contiguous: SetClientName is 7 and
        // Client_SetCustomFloat3 is 20.
        return t >= MessageType.SetClientName && t <= MessageType.Client_SetCustomFloat3;
    }

    internal void Write(BinaryWriter writer)
    {
        writer.Write((int)msgType);
        writer.Write(from);
        writer.Write(to);
        // The header is always 16 bytes: a 5-byte payload makes a 21-byte packet, a null payload
        // writes -1 and no bytes, and an empty array writes 0 and reads back as an empty array
        // rather than null.
        writer.Write(data1 == null ? -1 : data1.Length);
        if (data1 != null)
            writer.Write(data1);
    }

    internal static NetBenchPacket Read(BinaryReader reader)
    {
        NetBenchPacket p = new NetBenchPacket();
        p.msgType = (MessageType)reader.ReadInt32();
        p.from = reader.ReadInt32();
        p.to = reader.ReadInt32();
        int length = reader.ReadInt32();
        // A negative length leaves data1 null, matching what Write sends for a missing payload.
        if (length >= 0)
        {
            p.data1 = reader.ReadBytes(length);
            // ReadBytes returns fewer bytes at stream end instead of throwing, so a packet cut
            // short is rejected here.
            if (p.data1.Length != length)
                throw new EndOfStreamException();
        }
        return p;
    }

    #region Object serialization
    /// <summary>
    /// Both caches are filled on first use and guarded by locks on themselves.
    /// </summary>
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
    static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

    internal static byte[] Serialize(object o)
    {
        MemoryStream m = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(m))
            WriteObject(writer, o);
        return m.ToArray();
    }

    internal static object Deserialize(byte[] data)
    {
        // A null payload decodes as null, the same as a payload holding the null tag.
        if (data == null)
            return null;
        using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            return ReadObject(reader);
    }

    internal static void WriteObject(BinaryWriter writer, object o)
    {
        if (o == null)
        {
            writer.Write((byte)0);
            return;
        }
        Type t = o.GetType();
        writer.Write((byte)1);
        // The type name is written before every value, including each element of a non-byte array.
        writer.Write(t.FullName);
        // Must come before the type-code switch, since an enum type reports its underlying type's
        // code and would otherwise be written as a plain integer and read back without its enum
        // type.
        if (t.IsEnum)
        {
            writer.Write(Convert.ToInt64(o));
            return;
        }
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Boolean: writer.Write((bool)o); return;
            case TypeCode.Byte: writer.Write((byte)o); return;
            case TypeCode.SByte: writer.Write((sbyte)o); return;
            case TypeCode.Int16: writer.Write((short)o); return;
            case TypeCode.UInt16: writer.Write((ushort)o); return;
            case TypeCode.Int32: writer.Write((int)o); return;
            case TypeCode.UInt32: writer.Write((uint)o); return;
            case TypeCode.Int64: writer.Write((long)o); return;
            case TypeCode.UInt64: writer.Write((ulong)o); return;
            case TypeCode.Single: writer.Write((float)o); return;
            case TypeCode.Double: writer.Write((double)o); return;
            case TypeCode.Decimal: writer.Write((decimal)o); return;
            case TypeCode.Char: writer.Write((char)o); return;
            case TypeCode.String: writer.Write((string)o); return;
        }
        // Byte arrays are written raw instead of one tagged value per byte.
        if (o is byte[] bytes)
        {
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        else if (o is Array elements)
        {
            writer.Write(elements.Length);
            foreach (object element in elements)
                WriteObject(writer, element);
        }
        else
        {
            // Fields throws SerializationException for a type not marked [Serializable].
            foreach (FieldInfo f in Fields(t))
                WriteObject(writer, f.GetValue(o));
        }
    }

    internal static object ReadObject(BinaryReader reader)
    {
        if (reader.ReadByte() == 0)
            return null;
        // Resolve throws SerializationException if the name matches no loaded type.
        Type t = Resolve(reader.ReadString());
        if (t.IsEnum)
            return Enum.ToObject(t, reader.ReadInt64());
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Boolean: return reader.ReadBoolean();
            case TypeCode.Byte: return reader.ReadByte();
            case TypeCode.SByte: return reader.ReadSByte();
            case TypeCode.Int16: return reader.ReadInt16();
            case TypeCode.UInt16: return reader.ReadUInt16();
            case TypeCode.Int32: return reader.ReadInt32();
            case TypeCode.UInt32: return reader.ReadUInt32();
            case TypeCode.Int64: return reader.ReadInt64();
            case TypeCode.UInt64: return reader.ReadUInt64();
            case TypeCode.Single: return reader.ReadSingle();
            case TypeCode.Double: return reader.ReadDouble();
            case TypeCode.Decimal: return reader.ReadDecimal();
            case TypeCode.Char: return reader.ReadChar();
            case TypeCode.String: return reader.ReadString();
        }
        if (t.IsArray)
        {
            int length = reader.ReadInt32();
            // Every element needs at least one byte, so a length above the bytes left is rejected
            // before allocating: with 100 bytes left, a length of 1000000 throws.
            if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position)
                throw new SerializationException("Bad array length " + length);
            if (t == typeof(byte[]))
                return reader.ReadBytes(length);
            Array elements = Array.CreateInstance(t.GetElementType(), length);
            for (int i = 0; i < length; i++)
                elements.SetValue(ReadObject(reader), i);
            return elements;
        }
        // No constructor runs, so field values come only from the stream, read in the same order
        // Fields gave the writer.
        object o = RuntimeHelpers.GetUninitializedObject(t);
        foreach (FieldInfo f in Fields(t))
            f.SetValue(o, ReadObject(reader));
        return o;
    }

    /// <summary>The fields written for a [Serializable] type: base class first, declaration order.</summary>
    static FieldInfo[] Fields(Type t)
    {
        lock (fields)
        {
            FieldInfo[] result;
            if (fields.TryGetValue(t, out result))
                return result;
            // Only the type itself must carry the attribute; base classes contribute their fields
            // without it.
            if (!t.IsDefined(typeof(SerializableAttribute), false))
                throw new SerializationException(t.FullName + " is not marked [Serializable]");
            List<FieldInfo> ordered = new List<FieldInfo>();
            for (Type type = t; type != null && type != typeof(object) && type != typeof(ValueType); type = type.BaseType)
            {
                List<FieldInfo> own = new List<FieldInfo>();
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false))
                        own.Add(f);
                // GetFields does not promise an order, so fields are sorted by metadata token to
                // get declaration order.
                own.Sort((x, y) => x.MetadataToken.CompareTo(y.MetadataToken));
                // Inserting at the front puts each base class's fields before its subclass's: Base
                // with a and Derived with b gives a, b.
                ordered.InsertRange(0, own);
            }
            result = ordered.ToArray();
            fields.Add(t, result);
            return result;
        }
    }

    /// <summary>Finds a type by full name, in this assembly first, then the core library, then the others loaded.</summary>
    static Type Resolve(string name)
    {
        lock (types)
        {
            Type t;
            if (types.TryGetValue(name, out t))
                return t;
            // Type.GetType with a bare full name searches only the calling assembly and the core
            // library, so other loaded assemblies are scanned next.
            t = typeof(NetBenchPacket).Assembly.GetType(name) ?? Type.GetType(name);
            if (t == null)
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    if ((t = a.GetType(name)) != null)
                        break;
            if (t == null)
                throw new SerializationException("Unknown type " + name);
            // Only successful lookups are cached, so an unknown name is searched again each time.
            types.Add(name, t);
            return t;
        }
    }
    #endregion

    /// <summary>A chunk of a cached file: [string name][uint total length][uint offset][bytes].</summary>
    internal static byte[] CacheChunk(string name, byte[] data, int offset, int length)
    {
        MemoryStream m = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(m))
        {
            writer.Write(name);
            // The total file length goes in every chunk, so the receiver can size its buffer from
            // any chunk.
            writer.Write((uint)data.Length);
            writer.Write((uint)offset);
            writer.Write(data, offset, length);
        }
        return m.ToArray();
    }

    internal static uint Crc32(byte[] data)
    {
        // Starts with all bits set and inverts at the end, one bit per inner step; empty data
        // gives 0.
        uint crc = 0xFFFFFFFF;
        foreach (byte value in data)
        {
            crc ^= value;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }
}
