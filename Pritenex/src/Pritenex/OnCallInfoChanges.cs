/*
 * Plain settable holder for the eighteen call-info values, with no serialization attributes;
 * AddCallDeviceRequest.CopyData reads any IOnCallInfo like this one to fill the fields it sends.
 */
namespace Pritenex
{
  public class OnCallInfoChanges : IOnCallInfo
  {
    public string CallID {set; get;}
    public int Rating {set; get;}
    public int Volume {set; get;}
    public bool IsWifi {set; get;}
    public int Os {set; get;}
    public string OsVer {set; get;}
    public bool IsAecDevice {set; get;}
    public string NameDevice {set; get;}
    public string AppVer {set; get;}
    public string SdkVer {set; get;}
    public string SettingUnique {set; get;}
    public int CallbarHigh {set; get;}
    public int CallbarLow {set; get;}
    public double CallbarAvg {set; get;}
    public int AecSDK {set; get;}
    public int EncodeSDK {set; get;}
    public int EchoSDK {set; get;}
    public int SampleSDK {set; get;}
  }
}
