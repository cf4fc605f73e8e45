/*
 * A memory stream that reports CanTimeout as true and stores the read and write timeouts it is
 * given, and that packs or unpacks MessagePack objects at its current position. After Serialize
 * the position sits past the written data, so it must be reset before Deserialize reads it back.
 */
using System.IO;
using MsgPack.Serialization;
namespace SymeRex.Utils.Streams
{
	public class MsgPackStream : MemoryStream
	{
        public MsgPackStream()
        {
        }

		public override bool CanTimeout
		{
			get
			{
				return true;
			}
		}

		public override int ReadTimeout { get; set; }

		public override int WriteTimeout { get; set; }

		public MsgPackStream(byte[] buffer) : base(buffer)
		{
		}

        public void Serialize<T>(T obj)
        {
            MessagePackSerializer<T> serializer = MessagePackSerializer.Get<T>();
            serializer.Pack(this, obj);
        }

        public T Deserialize<T>()
        {
            MessagePackSerializer<T> serializer = MessagePackSerializer.Get<T>();
            return serializer.Unpack(this);
        }
	}
}
