namespace SolleTec.Droid
{
    public enum NotifyId
    {
        Login = 1,
        CartPayment,
        OnlineTransfer,
        Error
    }


    public delegate void OnPermissionsGranted(string permission);

}
