/*
 * Protobuf payload of identifier, share bytes, timestamp and encrypted bytes; CustomPayload is a
 * plain wrapper that exposes one Payload as result.
 */
using ProtoBuf;

namespace SharedClient
{
    [ProtoContract]
    public class Payload
    {
        [ProtoMember(4)]
        public byte[] encrytedData { get; set; }
        [ProtoMember(1)]
        public string identifier { get; set; }
        [ProtoMember(2)]
        public byte[] shareData { get; set; }
        [ProtoMember(3)]
        public long timestamp { get; set; }
    }
    public class CustomPayload
    {
        public Payload result { get; set; }
    }
}
