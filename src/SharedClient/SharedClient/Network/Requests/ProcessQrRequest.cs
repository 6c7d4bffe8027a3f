/*
 * Protobuf request for validating a scanned code: device id, share, challenge, password and QR
 * bytes. ValidateQRActivity fills only DeviceId and the Base64-decoded QrData.
 */
using System;

using ProtoBuf;

namespace SharedClient
{
    [Serializable]
    [ProtoContract]
    public class ProcessQrRequest
    {
        [ProtoMember(5)]
        public byte[] QrData { get; set; }

        [ProtoMember(1)]
        public string DeviceId { get; set; }
        [ProtoMember(2)]
        public byte[] share { get; set; }
        [ProtoMember(3)]
        public string challenge { get; set; }
        [ProtoMember(4)]
        public string QrPassword { get; set; }

    }
}
