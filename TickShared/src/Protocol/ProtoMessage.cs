using System.IO;

namespace TickShared
{
	// The static calls the code makes on every protocol message (T.Deserialize(byte[]), T.SerializeToBytes(T)),
	// over protobuf-net's wire format.
	public abstract class ProtoMessage<T> where T : ProtoMessage<T>
	{
		public static T Deserialize(byte[] buffer)
		{
			using (var stream = new MemoryStream(buffer))
				return ProtoBuf.Serializer.Deserialize<T>(stream);
		}

		public static byte[] SerializeToBytes(T instance)
		{
			using (var stream = new MemoryStream())
			{
				ProtoBuf.Serializer.Serialize(stream, instance);
				return stream.ToArray();
			}
		}
	}
}
