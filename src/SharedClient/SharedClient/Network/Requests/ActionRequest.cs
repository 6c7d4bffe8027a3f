/*
 * Protobuf message carrying an app id, user name, secret and message; the wire matches fields by
 * tag number, not by declaration order.
 */
using System;
using ProtoBuf;

namespace SharedClient
{
    [Serializable]
    [ProtoContract]
    public class ActionRequest
    {
        [ProtoMember(4)]
        public string Appid { get; set; }

        [ProtoMember(1)]
        public String Username { get; set; }

        [ProtoMember(2)]
        public String AppSecret { get; set; }
        [ProtoMember(3)]
        public string Message { get; set; }
    }
}
