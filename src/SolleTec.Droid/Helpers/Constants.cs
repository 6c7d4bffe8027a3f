namespace SolleTec.Droid
{
    public enum NotifyId
    {
        Login = 1,
        CartPayment,
        OnlineTransfer,
        Error
    }

    // The banks SharedPrefs.SelectedBank counts (0 to 12), in the order ConfirmationActivity switches on them.
    public enum Bank
    {
        Idm,
        Abbl,
        Pnb,
        Uco,
        Barb,
        Bom,
        Csb,
        Dcb,
        Alb,
        Rbl,
        Idb,
        Cnb,
        Boi
    }


    public delegate void OnPermissionsGranted(string permission);

}
