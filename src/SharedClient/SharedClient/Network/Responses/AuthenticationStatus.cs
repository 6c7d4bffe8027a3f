/*
 * Protobuf response holding a single AuthStatus value under tag 1.
 */
using System;
using ProtoBuf;
using SharedClient;

namespace SharedClient
{
    [ProtoContract]
    [Serializable]
    public class AuthenticationStatus
    {
        [ProtoMember(1)]
        public AuthStatus status { get; set; }
    }
}
