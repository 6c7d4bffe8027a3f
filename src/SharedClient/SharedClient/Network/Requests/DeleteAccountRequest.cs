/*
 * Protobuf request carrying a device id, account name and user name; tag numbers, not field order,
 * define the wire layout.
 */
using System;

using ProtoBuf;

namespace SharedClient
{
    [Serializable]
    [ProtoContract]
    public class DeleteAccountRequest
    {
        [ProtoMember(3)]
        public string UserName { get; set; }

        [ProtoMember(1)]
        public string DeviceId { get; set; }
        [ProtoMember(2)]
        public string AccountName { get; set; }

    }
}
