using System;
using ProtoBuf;
namespace SharedClient
{
    /// <summary>
    /// Type of QR the scanner could detect to navigate within mobile app.
    /// </summary>
    public enum QRTypes
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps them; AccountReset is 3 and Transaction
        /// is 4 even though they are listed the other way round.
        /// </summary>
        ERROR = -1,
        Reserved = 0,
        Activation=1,
        Login=2,
        Transaction=4,
        AccountReset=3,
        Url= 5,
        Text = 6,
        TelephoneNumber = 7,
        SMS=8,
        Email =9,
        Contact=10,
        Password=11,
        Event=12,
        LoginManager=13,
        AssetManagement=14,
        Enote=15,
        ID=16,
        Payment=17,
    }

    /// <summary>
    /// The remaining plain enums take their values from declaration order, so inserting or moving a
    /// member renumbers every later one.
    /// </summary>
    public enum PaymentModeType
    {
        DebitCard,
        CreditCard,
        eWallet,
        Netbanking
    }

    public enum BrowserList
    {
        chrome,
        internetexplorer,
        mozilla,
        Safari,
        Opera,
        unknown,
    }

    public enum SelectedBank
    {
        SolleTec,
        Citi,
        HDFC,
        Axis,
        ICICI,
        SBI,
        Kotak,
        PNB,
        Canara,
        SCB,
        BankofBaroda,
        IndusInd,
        SecureBank
    }

    /// <summary>
    /// ProtoEnum Value fixes the protobuf wire number; changing it breaks decoding of data written
    /// earlier.
    /// </summary>
    [ProtoContract]
    public enum ENoteStatus
    {
        [ProtoEnum(Name = "Consumed", Value = 0)]
        Consumed,
        [ProtoEnum(Name = "Expired", Value = 1)]
        Expired,
        [ProtoEnum(Name = "Insufficient", Value = 2)]
        Insufficient,
        [ProtoEnum(Name = "Success", Value = 3)]
        Success,
        [ProtoEnum(Name = "Error", Value = 4)]
        Error,
        [ProtoEnum(Name = "Waiting", Value = 5)]
        Waiting
    }

    /// <summary>
    /// Level of security of ENote
    /// </summary>
    public enum QRSecurityLevel
    {
        PUBLIC,
        PRIVATE,
        PROTECTED
    }

    public enum AuthStatus
    {
        Waiting,
        Approved,
        Denied,
        Timeout,
        Invalid,
        NotFound
    }
}
