/*
 * Authenticated request carrying per-call device and quality data, each property mapped to a
 * camel-case wire field. It implements the same call-info interface as its sources, so CopyData
 * can fill it from any IOnCallInfo, such as an OnCallInfoChanges, before it is serialized. The
 * inherited key, version and token fields are not touched by CopyData and are set separately.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class AddCallDeviceRequest : AuthenticatedRequest, IOnCallInfo
  {
    /// <summary>
    /// Copies all eighteen call-info values one assignment at a time; a null argument throws on the
    /// first read. A property added to the interface also needs a line here, or the request sends
    /// that property's default.
    /// </summary>
    public void CopyData(IOnCallInfo other)
    {
      this.CallID = other.CallID;
      this.Rating = other.Rating;
      this.Volume = other.Volume;
      this.IsWifi = other.IsWifi;
      this.Os = other.Os;
      this.OsVer = other.OsVer;
      this.IsAecDevice = other.IsAecDevice;
      this.NameDevice = other.NameDevice;
      this.AppVer = other.AppVer;
      this.SdkVer = other.SdkVer;
      this.SettingUnique = other.SettingUnique;
      this.CallbarHigh = other.CallbarHigh;
      this.CallbarLow = other.CallbarLow;
      this.CallbarAvg = other.CallbarAvg;
      this.AecSDK = other.AecSDK;
      this.EncodeSDK = other.EncodeSDK;
      this.EchoSDK = other.EchoSDK;
      this.SampleSDK = other.SampleSDK;
    }
    [DataMemberAttribute(Name = "callID")]
    public string CallID {set;get;}
    [DataMemberAttribute(Name = "rating")]
    public int Rating {set;get;}
    [DataMemberAttribute(Name = "volume")]
    public int Volume {set;get;}
    [DataMemberAttribute(Name = "isWifi")]
    public bool IsWifi {set;get;}
    [DataMemberAttribute(Name = "os")]
    public int Os {set;get;}
    [DataMemberAttribute(Name = "osVer")]
    public string OsVer {set;get;}
    [DataMemberAttribute(Name = "isAecDevice")]
    public bool IsAecDevice {set;get;}
    [DataMemberAttribute(Name = "nameDevice")]
    public string NameDevice {set;get;}
    [DataMemberAttribute(Name = "appVer")]
    public string AppVer {set;get;}
    [DataMemberAttribute(Name = "sdkVer")]
    public string SdkVer {set;get;}
    [DataMemberAttribute(Name = "settingUnique")]
    public string SettingUnique {set;get;}
    [DataMemberAttribute(Name = "callbarHigh")]
    public int CallbarHigh {set;get;}
    [DataMemberAttribute(Name = "callbarLow")]
    public int CallbarLow {set;get;}
    /// <summary>
    /// The average call-bar value is the only double among these metrics; high and low are ints.
    /// </summary>
    [DataMemberAttribute(Name = "callbarAvg")]
    public double CallbarAvg {set;get;}
    [DataMemberAttribute(Name = "aecSDK")]
    public int AecSDK {set;get;}
    [DataMemberAttribute(Name = "encodeSDK")]
    public int EncodeSDK {set;get;}
    [DataMemberAttribute(Name = "echoSDK")]
    public int EchoSDK {set;get;}
    [DataMemberAttribute(Name = "sampleSDK")]
    public int SampleSDK {set;get;}
  }
}
