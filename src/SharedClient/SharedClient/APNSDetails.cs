/*
 * Protobuf message holding a user's device token and device id, platform, app name and version, OS
 * version and a production flag.
 */
using ProtoBuf;

namespace SharedClient
{
	[ProtoContract]
	public class APNSDetails
	{
        /// <summary>
        /// Tag numbers identify fields on the wire, not declaration order, so they must stay
        /// unchanged.
        /// </summary>
        [ProtoMember(8)]
        public string DeviceId { get; set; }

        [ProtoMember(1)]
        public string Username { get; set; }

        [ProtoMember(2)]
        public string DeviceToken { get; set; }

        [ProtoMember(3)]
        public string Platform { get; set; }

        [ProtoMember(4)]
        public bool isproduction { get; set; }

        [ProtoMember(5)]
        public string appname { get; set; }


        [ProtoMember(6)]
        public string appversion { get; set; }

        [ProtoMember(7)]
        public string MobileVersion { get; set; }
     }
}
