// The protobuf-net serializer behind the served ISerializer of StackExchange.Redis.Extensions.Core,
// which serves no protobuf serializer package.
namespace StackExchange.Redis.Extensions.Core
{
    using System.IO;

    public class ProtobufSerializer : ISerializer
    {
        public byte[] Serialize<T>(T item)
        {
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, item);
                return stream.ToArray();
            }
        }

        public T Deserialize<T>(byte[] serializedObject)
        {
            using (var stream = new MemoryStream(serializedObject))
            {
                return ProtoBuf.Serializer.Deserialize<T>(stream);
            }
        }
    }
}
