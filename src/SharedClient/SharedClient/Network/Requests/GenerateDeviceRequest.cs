/*
 * Protobuf request with a registration id, a device version string and a byte share; tag numbers
 * define the wire layout.
 */
using System;

using ProtoBuf;

namespace SharedClient
{
    [Serializable]
    [ProtoContract]
    public class GenerateDeviceRequest
    {
        [ProtoMember(3)]
        public byte[] share { get; set; }
        [ProtoMember(1)]
        public string RegId { get; set; }
        [ProtoMember(2)]
        public string Deviceversion { get; set; }
    }
}
