// Stand-in for Android.Telephony (Android host API): this machine is no phone.
namespace Android.Telephony
{
    public enum PhoneType
    {
        None = 0
    }

    public class TelephonyManager : Java.Lang.Object
    {
        public PhoneType PhoneType { get { return PhoneType.None; } }
    }
}
