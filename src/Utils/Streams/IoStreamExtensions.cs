/*
 * Extension methods turn any object into a MessagePack byte array and back, each through a fresh
 * MemoryStream and the serializer that MessagePackSerializer.Get returns for the type. The type
 * given to Deserialize has to match the one the bytes were packed with.
 */
using System.IO;
using MsgPack.Serialization;
namespace SymeRex.Utils.Streams
{
	public static class IoStreamExtensions
	{
        public static byte[] Serialize<T>(this T obj)
        {
            MessagePackSerializer<T> serializer = MessagePackSerializer.Get<T>();
            byte[] result;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                serializer.Pack(memoryStream, obj);
                // ToArray copies only the bytes written, not the stream's whole internal buffer.
                result = memoryStream.ToArray();
            }
            return result;
        }

        public static T Deserialize<T>(this byte[] bytes)
        {
            MessagePackSerializer<T> serializer = MessagePackSerializer.Get<T>();
            T result;
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                result = serializer.Unpack(memoryStream);
            }
            return result;
        }
	}
}
