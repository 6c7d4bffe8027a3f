using System;

using ProtoBuf;

namespace SharedClient
{
    [Serializable]
    [ProtoContract]
    public class GenerateSharesRequest
    {
        [ProtoMember(0)]
        public byte[] imageData { get; set; }
    }
}
