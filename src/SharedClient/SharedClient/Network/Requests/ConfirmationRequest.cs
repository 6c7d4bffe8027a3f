/*
 * Protobuf confirmation request carrying device id, account name, IP, coordinates, a share, a
 * challenge and the raw QR bytes. Tag numbers fix the wire layout, so renumbering one breaks peers
 * that use the old numbers.
 */
using System;

using ProtoBuf;

namespace SharedClient
{
  [Serializable]
  [ProtoContract]
    public class ConfirmationRequest
    {
        [ProtoMember(8)]
        public byte[] QrData { get; set; }

        [ProtoMember(1)]
        public string DeviceId { get; set; }

        [ProtoMember(2)]
        public string AccountName { get; set; }
        [ProtoMember(3)]
        public string IpAddress { get; set; }
        [ProtoMember(4)]
        public double Latitude{ get; set; }
        [ProtoMember(5)]
        public double Longitude { get; set; }
        [ProtoMember(6)]
        public byte[] share { get; set; }
        [ProtoMember(7)]
        public string challenge { get; set; }
    }
}
