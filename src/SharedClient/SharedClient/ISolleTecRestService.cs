using ProtoBuf;

namespace SharedClient

{
    /// <summary>
    /// Each void call reports its result only through the matching Complete event, so handlers
    /// should be attached before the call is made.
    /// </summary>
    public interface ISolleTecRestService
    {
        void GenerateShares(byte[] imgData);
        event ServiceResponseEventHandler GenerateSharesComplete;

        void GenerateDeviceId(byte[] share);
        /// <summary>
        /// Both overloads report through the same GenerateDeviceIdComplete event.
        /// </summary>
        void GenerateDeviceId(GenerateDeviceRequest deviceRequestArgs);
        event ServiceResponseEventHandler GenerateDeviceIdComplete;

        void ValidateSolleTec(ProcessQrRequest qrRequestArgs);
        event ServiceResponseEventHandler ValidateSolleTecComplete;

        /// <summary>
        /// Approve and Deny take the same request type but raise separate events.
        /// </summary>
        void ApproveSolleTecCode(ConfirmationRequest qrRequestArgs);
        event ServiceResponseEventHandler ApproveSolleTecCodeComplete;

        void DenySolleTecCode(ConfirmationRequest qrRequestArgs);
        event ServiceResponseEventHandler DenySolleTecCodeComplete;

        void DeleteLinkedAccount(DeleteAccountRequest qrRequestArgs);
        event ServiceResponseEventHandler DeleteLinkedAccountComplete;

        /// <summary>
        /// The event name uses different casing: GenerateActionQrCodeComplete.
        /// </summary>
        void GenerateActionQRCode(ActionRequest request);
        event ServiceResponseEventHandler GenerateActionQrCodeComplete;

        void ExtractBase64FromUID(string userID);
        event ServiceResponseEventHandler ExtractBase64FromUIDComplete;

        void VerifyTransactionStatus(string guid);
        event ServiceResponseEventHandler VerifyTransactionStatusComplete;
        #region EnoteOperations

        void GenerateEnoteQRCode(ENoteRequest request);
        event ServiceResponseEventHandler GenerateEnoteQRCodeComplete;

        void LoadMoney(LoadEdhanRequest edhanRequest);
        event ServiceResponseEventHandler LoadMoneyComplete;

        void BalanceEnquiry(string userName);
        event ServiceResponseEventHandler BalanceEnquiryComplete;

        void ConsumeENote(ConsumeEdhanRequest consumeEdhanRequest);
        event ServiceResponseEventHandler ConsumeENoteComplete;

        void GetEnoteStatus(EnoteStatusRequest enoterequest);
        event ServiceResponseEventHandler GetEnoteStatusComplete;

        #endregion

        #region PushNotifications
        /// <summary>
        /// Event names here are shortened (SendDeviceInfoComplete, SendPushNotifAckComplete) and do
        /// not mirror the method names.
        /// </summary>
        void SendDeviceInfoDetails(APNSDetails deviceInforequest);
        event ServiceResponseEventHandler SendDeviceInfoComplete;

        void SendPushNotificationAck(NotificationStatusInfo notifcationInfo);
        event ServiceResponseEventHandler SendPushNotifAckComplete;
        #endregion
    }
}
