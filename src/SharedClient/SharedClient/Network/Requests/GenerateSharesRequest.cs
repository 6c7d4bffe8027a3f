/*
 * Protobuf request wrapping raw image bytes under tag 1.
 */
using System;

using ProtoBuf;

namespace SharedClient
{
    [Serializable]
    [ProtoContract]
    public class GenerateSharesRequest
    {
        [ProtoMember(1)]
        public byte[] imageData { get; set; }
    }
}
