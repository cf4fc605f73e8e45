// Stand-in for MsgPack.Serialization.MessagePackSerializer of the outside MsgPack library: packs and
// unpacks any public type in the MessagePack format, handed on to the MessagePack package with its
// contractless resolver (public members by name, no attributes needed).
using System.IO;
using MessagePack;
using MessagePack.Resolvers;

namespace MsgPack.Serialization
{
    public static class MessagePackSerializer
    {
        public static MessagePackSerializer<T> Get<T>()
        {
            return new MessagePackSerializer<T>();
        }
    }

    public class MessagePackSerializer<T>
    {
        private static readonly MessagePackSerializerOptions Options = ContractlessStandardResolver.Options;

        internal MessagePackSerializer()
        {
        }

        /// <summary>Writes one packed object at the stream's position.</summary>
        public void Pack(Stream stream, T objectTree)
        {
            global::MessagePack.MessagePackSerializer.Serialize(stream, objectTree, Options);
        }

        /// <summary>
        /// Reads one packed object at the stream's position; a seekable stream is left just after
        /// it, so objects packed back to back are read one by one.
        /// </summary>
        public T Unpack(Stream stream)
        {
            if (!stream.CanSeek)
                return global::MessagePack.MessagePackSerializer.Deserialize<T>(stream, Options);
            var start = stream.Position;
            var rest = new byte[stream.Length - start];
            stream.ReadExactly(rest, 0, rest.Length);
            int bytesRead;
            var result = global::MessagePack.MessagePackSerializer.Deserialize<T>(rest, Options, out bytesRead);
            stream.Position = start + bytesRead;
            return result;
        }
    }
}
