// Stand-in for Mirror's serialization: NetworkWriter and NetworkReader over a byte buffer, the Write*/Read*
// extensions that GeneratedNetworkCode registers, and the Writer<T>/Reader<T> registries.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static class Writer<T> { public static Action<NetworkWriter, T> write; }
    public static class Reader<T> { public static Func<NetworkReader, T> read; }

    public class NetworkWriter
    {
        byte[] buffer = new byte[64];
        public int Position;

        public void WriteBlittable<T>(T value) where T : unmanaged
        {
            int size = Unsafe.SizeOf<T>();
            Ensure(size);
            MemoryMarshal.Write(buffer.AsSpan(Position), in value);
            Position += size;
        }

        public void WriteBytes(byte[] array, int offset, int count)
        {
            Ensure(count);
            Array.Copy(array, offset, buffer, Position, count);
            Position += count;
        }

        void Ensure(int size)
        {
            if (Position + size > buffer.Length) Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Position + size));
        }

        public ArraySegment<byte> ToArraySegment() => new ArraySegment<byte>(buffer, 0, Position);
    }

    public class NetworkReader
    {
        readonly ArraySegment<byte> buffer;
        public int Position;
        public NetworkReader(ArraySegment<byte> segment) { buffer = segment; }

        public T ReadBlittable<T>() where T : unmanaged => MemoryMarshal.Read<T>(ReadBytesSegment(Unsafe.SizeOf<T>()));

        public ArraySegment<byte> ReadBytesSegment(int count)
        {
            if (Position + count > buffer.Count) throw new System.IO.EndOfStreamException("ReadBytesSegment out of range: " + count);
            var segment = buffer.Slice(Position, count);
            Position += count;
            return segment;
        }
    }

    public static class NetworkWriterExtensions
    {
        public static void WriteByte(this NetworkWriter writer, byte value) => writer.WriteBlittable(value);
        public static void WriteSByte(this NetworkWriter writer, sbyte value) => writer.WriteBlittable(value);
        public static void WriteChar(this NetworkWriter writer, char value) => writer.WriteBlittable(value);
        public static void WriteBoolean(this NetworkWriter writer, bool value) => writer.WriteBlittable(value);
        public static void WriteUInt16(this NetworkWriter writer, ushort value) => writer.WriteBlittable(value);
        public static void WriteInt16(this NetworkWriter writer, short value) => writer.WriteBlittable(value);
        public static void WriteUInt32(this NetworkWriter writer, uint value) => writer.WriteBlittable(value);
        public static void WriteInt32(this NetworkWriter writer, int value) => writer.WriteBlittable(value);
        public static void WriteUInt64(this NetworkWriter writer, ulong value) => writer.WriteBlittable(value);
        public static void WriteInt64(this NetworkWriter writer, long value) => writer.WriteBlittable(value);
        public static void WriteSingle(this NetworkWriter writer, float value) => writer.WriteBlittable(value);
        public static void WriteDouble(this NetworkWriter writer, double value) => writer.WriteBlittable(value);
        public static void WriteDecimal(this NetworkWriter writer, decimal value) => writer.WriteBlittable(value);
        public static void WriteVector2(this NetworkWriter writer, Vector2 value) => writer.WriteBlittable(value);
        public static void WriteVector3(this NetworkWriter writer, Vector3 value) => writer.WriteBlittable(value);
        public static void WriteVector4(this NetworkWriter writer, Vector4 value) => writer.WriteBlittable(value);
        public static void WriteVector2Int(this NetworkWriter writer, Vector2Int value) => writer.WriteBlittable(value);
        public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value) => writer.WriteBlittable(value);
        public static void WriteColor(this NetworkWriter writer, Color value) => writer.WriteBlittable(value);
        public static void WriteColor32(this NetworkWriter writer, Color32 value) => writer.WriteBlittable(value);
        public static void WriteQuaternion(this NetworkWriter writer, Quaternion value) => writer.WriteBlittable(value);
        public static void WriteRect(this NetworkWriter writer, Rect value) => writer.WriteBlittable(value);
        public static void WritePlane(this NetworkWriter writer, Plane value) => writer.WriteBlittable(value);
        public static void WriteRay(this NetworkWriter writer, Ray value) => writer.WriteBlittable(value);
        public static void WriteMatrix4x4(this NetworkWriter writer, Matrix4x4 value) => writer.WriteBlittable(value);
        public static void WriteGuid(this NetworkWriter writer, Guid value) => writer.WriteBlittable(value);

        // Strings and byte arrays carry their size + 1, so that 0 stands for null.
        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null) { writer.WriteUInt16(0); return; }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            writer.WriteUInt16(checked((ushort)(bytes.Length + 1)));
            writer.WriteBytes(bytes, 0, bytes.Length);
        }

        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer) =>
            writer.WriteBytesAndSizeSegment(buffer == null ? default : new ArraySegment<byte>(buffer));

        public static void WriteBytesAndSizeSegment(this NetworkWriter writer, ArraySegment<byte> buffer)
        {
            if (buffer.Array == null) { writer.WriteUInt32(0); return; }
            writer.WriteUInt32(checked((uint)buffer.Count + 1));
            writer.WriteBytes(buffer.Array, buffer.Offset, buffer.Count);
        }

        // Networked objects travel as their netId, a behaviour with its index on the object.
        public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity value) => writer.WriteUInt32(value == null ? 0 : value.netId);
        public static void WriteTransform(this NetworkWriter writer, Transform value) => writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());
        public static void WriteGameObject(this NetworkWriter writer, GameObject value) => writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());

        public static void WriteNetworkBehaviour(this NetworkWriter writer, NetworkBehaviour value)
        {
            writer.WriteNetworkIdentity(value == null ? null : value.netIdentity);
            if (value != null) writer.WriteByte((byte)value.ComponentIndex);
        }

        public static void WriteUri(this NetworkWriter writer, Uri uri) => writer.WriteString(uri?.ToString());
    }

    public static class NetworkReaderExtensions
    {
        public static byte ReadByte(this NetworkReader reader) => reader.ReadBlittable<byte>();
        public static sbyte ReadSByte(this NetworkReader reader) => reader.ReadBlittable<sbyte>();
        public static char ReadChar(this NetworkReader reader) => reader.ReadBlittable<char>();
        public static bool ReadBoolean(this NetworkReader reader) => reader.ReadBlittable<bool>();
        public static short ReadInt16(this NetworkReader reader) => reader.ReadBlittable<short>();
        public static ushort ReadUInt16(this NetworkReader reader) => reader.ReadBlittable<ushort>();
        public static int ReadInt32(this NetworkReader reader) => reader.ReadBlittable<int>();
        public static uint ReadUInt32(this NetworkReader reader) => reader.ReadBlittable<uint>();
        public static long ReadInt64(this NetworkReader reader) => reader.ReadBlittable<long>();
        public static ulong ReadUInt64(this NetworkReader reader) => reader.ReadBlittable<ulong>();
        public static float ReadSingle(this NetworkReader reader) => reader.ReadBlittable<float>();
        public static double ReadDouble(this NetworkReader reader) => reader.ReadBlittable<double>();
        public static decimal ReadDecimal(this NetworkReader reader) => reader.ReadBlittable<decimal>();
        public static Vector2 ReadVector2(this NetworkReader reader) => reader.ReadBlittable<Vector2>();
        public static Vector3 ReadVector3(this NetworkReader reader) => reader.ReadBlittable<Vector3>();
        public static Vector4 ReadVector4(this NetworkReader reader) => reader.ReadBlittable<Vector4>();
        public static Vector2Int ReadVector2Int(this NetworkReader reader) => reader.ReadBlittable<Vector2Int>();
        public static Vector3Int ReadVector3Int(this NetworkReader reader) => reader.ReadBlittable<Vector3Int>();
        public static Color ReadColor(this NetworkReader reader) => reader.ReadBlittable<Color>();
        public static Color32 ReadColor32(this NetworkReader reader) => reader.ReadBlittable<Color32>();
        public static Quaternion ReadQuaternion(this NetworkReader reader) => reader.ReadBlittable<Quaternion>();
        public static Rect ReadRect(this NetworkReader reader) => reader.ReadBlittable<Rect>();
        public static Plane ReadPlane(this NetworkReader reader) => reader.ReadBlittable<Plane>();
        public static Ray ReadRay(this NetworkReader reader) => reader.ReadBlittable<Ray>();
        public static Matrix4x4 ReadMatrix4x4(this NetworkReader reader) => reader.ReadBlittable<Matrix4x4>();
        public static Guid ReadGuid(this NetworkReader reader) => reader.ReadBlittable<Guid>();

        public static string ReadString(this NetworkReader reader)
        {
            ushort size = reader.ReadUInt16();
            return size == 0 ? null : Encoding.UTF8.GetString(reader.ReadBytesSegment(size - 1));
        }

        public static byte[] ReadBytesAndSize(this NetworkReader reader)
        {
            var segment = reader.ReadBytesAndSizeSegment();
            return segment.Array == null ? null : segment.ToArray();
        }

        public static ArraySegment<byte> ReadBytesAndSizeSegment(this NetworkReader reader)
        {
            uint size = reader.ReadUInt32();
            return size == 0 ? default : reader.ReadBytesSegment(checked((int)(size - 1)));
        }

        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader) =>
            NetworkIdentity.spawned.TryGetValue(reader.ReadUInt32(), out var identity) ? identity : null;
        public static Transform ReadTransform(this NetworkReader reader) => reader.ReadNetworkIdentity()?.transform;
        public static GameObject ReadGameObject(this NetworkReader reader) => reader.ReadNetworkIdentity()?.gameObject;

        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader reader)
        {
            var v = reader.ReadNetworkBehaviourSyncVar();
            return NetworkIdentity.spawned.TryGetValue(v.netId, out var identity) ? identity.GetComponents<NetworkBehaviour>()[v.componentIndex] : null;
        }

        public static NetworkBehaviour.NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader reader)
        {
            uint netId = reader.ReadUInt32();
            return netId == 0 ? default : new NetworkBehaviour.NetworkBehaviourSyncVar(netId, reader.ReadByte());
        }

        public static Uri ReadUri(this NetworkReader reader) => reader.ReadString() is string s ? new Uri(s) : null;
    }
}
