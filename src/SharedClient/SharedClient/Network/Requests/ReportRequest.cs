/*
 * Protobuf report from a device: user name, device id, time, message and notification type. Tag
 * numbers, not declaration order, decide how fields are matched on the wire.
 */
using System;
using ProtoBuf;
namespace SharedClient
{
    [ProtoContract]
    public class ReportRequest
    {
        [ProtoMember(5)]
        public string UserName { get; set; }
        [ProtoMember(1)]
        public string DeviceId { get; set; }
        [ProtoMember(2)]
        public DateTime ReportTime { get; set; }
        [ProtoMember(3)]
        public String Message { get; set; }
        [ProtoMember(4)]
        public String NotificationType { get; set; }
    }
}
