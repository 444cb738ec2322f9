/*
 * Declares a settable set of values tied to one call ID: rating and volume, Wi-Fi and OS details,
 * device, app and SDK version strings, call bar high, low and average figures, and several SDK
 * integers.
 */
namespace Pritenex
{
    public interface IOnCallInfo
    {
        string CallID { get; set; }

        int Rating { get; set; }

        int Volume { get; set; }

        bool IsWifi { get; set; }

        int Os { get; set; }

        string OsVer { get; set; }

        bool IsAecDevice { get; set; }

        string NameDevice { get; set; }

        string AppVer { get; set; }

        string SdkVer { get; set; }

        string SettingUnique { get; set; }

        int CallbarHigh { get; set; }

        int CallbarLow { get; set; }

        double CallbarAvg { get; set; }

        int AecSDK { get; set; }

        int EncodeSDK { get; set; }

        int EchoSDK { get; set; }

        int SampleSDK { get; set; }
    }

}
