/*
 * Plain holder pairing a user name and notification id with raw QR payload bytes.
 */
using System;
namespace SharedClient
{
    public class PushNotificationInfo
    {
        public string UserName { get; set; }

        public byte[] QrData { get; set; }

        public Guid NotificationId { get; set; }
    }
}
