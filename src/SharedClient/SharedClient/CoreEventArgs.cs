using System;
using ProtoBuf;
using Newtonsoft.Json;
namespace SharedClient
{


   
    /// <summary>
    /// Members are matched on the wire by their ProtoMember number, so keep existing numbers when
    /// adding or reordering properties.
    /// </summary>
    [ProtoContract]

    public class LoadEdhanRequest
    {
        [ProtoMember(2)]
        public string UserName { get; set; }


        [ProtoMember(1)]
        public double TotalBalance { get; set; }
    }


    #region Request

    [ProtoContract]
    public class ENoteRequest
    {
        [ProtoMember(12)]
        public string Appid { get; set; }

        [ProtoMember(1)]
        public string Username { get; set; }

        [ProtoMember(2)]
        public string AppSecret { get; set; }

        [ProtoMember(3)]
        public string Amount { get; set; }

        [ProtoMember(4)]
        public string ClientIp { get; set; }

        [ProtoMember(5)]
        public byte ClientBrowser { get; set; }	

        [ProtoMember(6)]
        public int QrVersion { get; set; }

        [ProtoMember(7)]
        public int QrKeyLength { get; set; }

        /// <summary>
        /// protobuf-net writes the enum as its integer value, so changing enum member values
        /// changes what is sent.
        /// </summary>
        [ProtoMember(8)]
        public QRSecurityLevel QrSecLevel { get; set; }

        [ProtoMember(9)]
        public string ENotePassword {get; set; }

        [ProtoMember(10)]
        public string EnoteId { get; set; }

		[ProtoMember(11)]
		public DateTime ExpiryTime { get; set; }
    }

    [ProtoContract]
    public class ConsumeEdhanRequest
    {
        [ProtoMember(5)]
        public string ENoteId { get; set; }

        [ProtoMember(1)]
        public string UserName { get; set; }

        [ProtoMember(2)]
        public double Amount { get; set; }

        [ProtoMember(3)]
        public string Password { get; set; }

        [ProtoMember(4)]
        public string ConsumerUsername { get; set; }
    }
    #endregion


    #region Responses
    [ProtoContract]
    public class BalanceEnquiry
    {
        [ProtoMember(4)]
        public string Username { get; set; }

        /// <summary>
        /// Balances are strings in the responses, while LoadEdhanRequest.TotalBalance and
        /// ConsumeEdhanRequest.Amount are doubles. A numeric amount therefore changes type between
        /// request and response.
        /// </summary>
        [ProtoMember(1)]
        public string TotalBalance { get; set; }

        [ProtoMember(2)]
        public string ActiveBalance { get; set; }

        [ProtoMember(3)]
        public ENoteStatus status { get; set; }
    }

    [ProtoContract]
    public class EnoteStatusRequest
    {
        [ProtoMember(2)]
        public string Username { get; set; }

        [ProtoMember(1)]
        public string ENoteId { get; set; }
    }

    [ProtoContract]
    public class ConsumeResponse
    {
        [ProtoMember(4)]
        public string ConsumerUserName { get; set; }

        [ProtoMember(1)]
        public string TotalBalance { get; set; }

        [ProtoMember(2)]
        public string ActiveBalance { get; set; }

        [ProtoMember(3)]
        public ENoteStatus status { get; set; }
    }

   

    #endregion

    #region Securecart
    [ProtoContract]
    public class NotificationStatusInfo
    {
		[ProtoMember(1)]
		public string NotificationId { get; set; }
    }
    #endregion

    #region Model
    /// <summary>
    /// Unlike the message types above, this class has no ProtoContract or ProtoMember attributes.
    /// </summary>
    public class SecurecartPush
	{
		public byte[] QrData { get; set; }

		public string Amount { get; set; }

		public Guid TransactionId { get; set; }

		public string Username { get; set; }
	}

    public class BankAccount
    {
        public string AccountName { get; set; }

        public string AccountNumber { get; set; }
    }
    #endregion
}

/// <summary>
/// Handlers get the status in the event args. AccountsActivity also reads a boxed bool outcome from
/// the sender argument.
/// </summary>
public delegate void ServiceResponseEventHandler(object sender, SharedClient.ServiceResponseEventArgs e);
