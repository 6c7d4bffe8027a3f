/*
 * Carries the outcome of service calls. ServiceResponseEventArgs holds an HTTP status and a
 * message for completion events, and two protobuf contracts describe code data. ValidateQRActivity
 * picks its branch from StatusCode and, on success, casts the event sender to SolleTecInfo.
 */
using System;
using System.Net;
using ProtoBuf;

namespace SharedClient
{
    public class ServiceResponseEventArgs : EventArgs
    {
        public HttpStatusCode StatusCode;
        public string Message;

        /// <summary>
        /// The default is OK with an empty message, so OK alone does not prove a body arrived;
        /// ValidateQRActivity also checks that the sender is not null.
        /// </summary>
        public ServiceResponseEventArgs()
        {
            StatusCode = HttpStatusCode.OK;
            Message = "";
        }

        public ServiceResponseEventArgs(HttpStatusCode code)
        {
            StatusCode = code;
            Message = "";
        }

        public ServiceResponseEventArgs(HttpStatusCode code, string message)
        {
            StatusCode = code;
            Message = message;
        }
    }
    /// <summary>
    /// Protobuf contract for a code's origin: uid, client IP and browser, server IP, domain, and an
    /// image path under tag 6.
    /// </summary>
    [ProtoContract]
    [Serializable]
    public class SolleTecCode
    {
        [ProtoMember(6)]
        public string QrCodePath { get; set; }
        [ProtoMember(1)]
        public string uid { get; set; }
        [ProtoMember(2)]
        public string ClientIp { get; set; }
        [ProtoMember(3)]
        public string ClientBrowser { get; set; }
        [ProtoMember(4)]
        public string ServerIp { get; set; }
        [ProtoMember(5)]
        public string Domain { get; set; }
        
    }
    /// <summary>
    /// Decoded code details returned by validation. QrType selects the flow in ValidateQRActivity,
    /// and Amount is sent as a string, not a number.
    /// </summary>
    [ProtoContract]
    [Serializable]
    public class SolleTecInfo
    {
        [ProtoMember(14)]
        public string ApplicationId { get; set; }

        [ProtoMember(1)]
        public string ApplicationName { get; set; }

        [ProtoMember(2)]
        public string AppDescription { get; set; }

        [ProtoMember(3)]
        public string UserName { get; set; }

        [ProtoMember(4)]
        public QRTypes QrType { get; set; }

        [ProtoMember(5)]
        public string Message { get; set; }
        [ProtoMember(6)]
        public string ClientIp { get; set; }
        [ProtoMember(7)]
        public string ServerIp { get; set; }
        [ProtoMember(8)]
        public string ClientBrowser { get; set; }
        [ProtoMember(9)]
        public string Domain { get; set; }
        [ProtoMember(10)]
        public string EnotePassword { get; set; }
        [ProtoMember(11)]
        public QRSecurityLevel QrSecLevel { get; set; }
        [ProtoMember(12)]
        public string Amount { get; set; }
        [ProtoMember(13)]
        public string EnoteId { get; set; }
    }
}
