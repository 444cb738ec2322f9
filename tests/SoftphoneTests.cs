/*
 * Drives Softphone through logins, calls between its own two lines, conferences, audio settings
 * and refused requests. Each test checks both the returned TOK_ErrorCode and the exact sequence of
 * events. Phone subscribes to the twelve events shown and writes each one as a short string. Take
 * returns and clears that list, so a test calls Take before an action to drop older events and
 * after it to compare only that action's events. LoginAndLogout uses two Phone objects to show
 * that logging a number in on one forces it off the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pritenex.Softphone;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Softphone's public members and events on the engine stand-in.
    /// </summary>
    public class SoftphoneTests
    {
        /// <summary>
        /// The first login reports these two semicolon-joined names back as a list.
        /// </summary>
        private const string Server = "sip1.standin.example;sip2.standin.example";
        private const TOK_ErrorCode Success = TOK_ErrorCode.TOK_ERROR_CODE_SUCCESS;
        /// <summary>
        /// Line ids are kept as ints so they can be compared with GetLine results. None marks
        /// errors that belong to no line.
        /// </summary>
        private static readonly int Line1 = LineId.TOK_LINE_LINE1, Line2 = LineId.TOK_LINE_LINE2, None = LineId.TOK_LINE_NONE;

        /// <summary>
        /// A softphone that writes down every event it raises.
        /// </summary>
        private sealed class Phone : IDisposable
        {
            public readonly Softphone Softphone = new Softphone();
            /// <summary>
            /// The handlers below append to this list in arrival order, and Take empties it.
            /// </summary>
            public readonly List<string> Events = new List<string>();

            public Phone()
            {
                Softphone.StateChange += state => Events.Add("state " + state);
                Softphone.ServerAddrUpdate += addresses => Events.Add("servers " + string.Join(",", addresses));
                Softphone.ForceLogout += number => Events.Add("forced out " + number);
                Softphone.DataUpdate += (number, type) => Events.Add("update " + number + " " + type);
                Softphone.Reconnect += number => Events.Add("reconnect " + number);
                // The connected status is written as "connected", and any other status by its enum
                // name, as in "1 TOK_LINE_STATUS_DIALING".
                Softphone.LineStatusChange += (line, status) => Events.Add(line + " " + (status == TOK_LineStatus.TOK_LINE_STATUS_CONNECTED ? "connected" : status.ToString()));
                // Only the to and from numbers go into the string; the id, name and display
                // arguments are dropped.
                Softphone.IncomingCall += (line, to, id, from, name, display) => Events.Add(line + " call to " + to + " from " + from);
                Softphone.CallingIdUpdate += (line, id, number, name) => Events.Add(line + " talks to " + number);
                Softphone.CallQualityChange += (line, quality) => Events.Add(line + " quality " + quality);
                Softphone.IncomingDtmf += (line, digit) => Events.Add(line + " dtmf " + digit);
                Softphone.PlaceCallFailed += (line, status) => Events.Add(line + " failed " + status);
                Softphone.ConferenceEvent += (line, e, id) => Events.Add(line + " " + e + " " + id);
            }

            /// <summary>
            /// Password, version, platform, app and device are fixed, so callers vary only the
            /// number.
            /// </summary>
            public TOK_ErrorCode Login(string number) => Softphone.Login(Server, number, "secret", "3.6", "Linux", "test", "device-1");

            /// <summary>
            /// The events since the last look.
            /// </summary>
            public string[] Take()
            {
                // The array is copied before Clear, so later events don't change what was
                // returned.
                var taken = Events.ToArray();
                Events.Clear();
                return taken;
            }

            public void Dispose() => Softphone.Dispose();
        }

        [Fact]
        public void LoginAndLogout()
        {
            using var first = new Phone();
            using var second = new Phone();
            // The first login reports the server list first, then the logged-in state.
            Assert.Equal(Success, first.Login("5550200"));
            Assert.Equal(new[] { "servers sip1.standin.example,sip2.standin.example", "state TOK_STATE_LOGGED_IN" }, first.Take());
            Assert.Equal(Success, first.Login("5550201"));
            Assert.Equal((Line1, Line2), (first.Softphone.GetLine("5550200"), first.Softphone.GetLine("5550201")));
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_NO_FREE_LINE, first.Login("5550202"));
            Assert.Equal(Success, first.Softphone.KeepAlive());

            first.Take();
            Assert.Equal(Success, first.Softphone.UpdateLoginCredentials("5550200", TOK_LoginMethod.TOK_LOGIN_METHOD_ACCESS_TOKEN, "token"));
            Assert.Equal(Success, first.Softphone.SetMobileNetwork(TOK_MobileNetworkType.TOK_NETWORK_TYPE_CELLULAR));
            Assert.Equal(new[] { "update 5550200 TOK_DATA_UPDATE_TYPE_CREDENTIALS", "reconnect 5550200", "reconnect 5550201" }, first.Take());

            Assert.Equal(Success, second.Login("5550200"));
            Assert.Equal(new[] { "forced out 5550200", "state TOK_STATE_LOGGED_IN" }, first.Take());
            Assert.Equal((None, Line1), (first.Softphone.GetLine("5550200"), second.Softphone.GetLine("5550200")));

            // Logging out the last number reports logged out; KeepAlive and a repeated Logout then
            // return NOT_LOGGED_IN.
            Assert.Equal(Success, first.Softphone.Logout("5550201"));
            Assert.Equal(new[] { "state TOK_STATE_LOGGED_OUT" }, first.Take());
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_NOT_LOGGED_IN, first.Softphone.KeepAlive());
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_NOT_LOGGED_IN, first.Softphone.Logout("5550201"));

            // Once the second phone is disposed, the number logs in on the first again. Logout on
            // the disposed object still returns Success, while KeepAlive returns NO_SOFTPHONE.
            second.Dispose();
            Assert.Equal(Success, first.Login("5550200"));
            Assert.Equal(Success, second.Softphone.Logout("5550200"));
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_NO_SOFTPHONE, second.Softphone.KeepAlive());
        }

        [Fact]
        public void ACallBetweenTheTwoLines()
        {
            using var phone = new Phone();
            phone.Login("5550210");
            phone.Login("5550211");
            phone.Take();

            Assert.Equal(Success, phone.Softphone.PlaceCall(Line1, "5550211"));
            Assert.Equal(new[] { "1 TOK_LINE_STATUS_DIALING", "1 TOK_LINE_STATUS_RINGBACK", "2 TOK_LINE_STATUS_INCOMING", "2 call to 5550211 from 5550210" }, phone.Take());
            Assert.NotEmpty(phone.Softphone.GetCallId(Line1));
            Assert.Equal(phone.Softphone.GetCallId(Line1), phone.Softphone.GetCallId(Line2));

            // Answering connects the answering line first, then the caller. Each line reports its
            // remote number and a quality of 5.
            Assert.Equal(Success, phone.Softphone.Answer(Line2));
            Assert.Equal(new[] { "2 connected", "2 talks to 5550210", "2 quality 5", "1 connected", "1 talks to 5550211", "1 quality 5" }, phone.Take());
            // Each digit arrives on the other line as its own event; a character such as x is
            // refused.
            Assert.Equal(Success, phone.Softphone.SendDtmf(Line1, "7#"));
            Assert.Equal(new[] { "2 dtmf 7", "2 dtmf #" }, phone.Take());
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, phone.Softphone.SendDtmf(Line1, "x"));

            phone.Softphone.Hold(Line1, true);
            phone.Softphone.Mute(Line2, true);
            Assert.Equal(new[] { "1 TOK_LINE_STATUS_HOLD", "2 TOK_LINE_STATUS_HELD", "2 TOK_LINE_STATUS_MUTED", "1 TOK_LINE_STATUS_REMOTE_MUTED" }, phone.Take());
            phone.Softphone.Hold(Line1, false);
            phone.Take();

            // Hanging up disconnects and idles the hanging-up line first, then the other, and
            // clears the call id.
            Assert.Equal(Success, phone.Softphone.Hangup(Line2));
            Assert.Equal(new[] { "2 TOK_LINE_STATUS_DISCONNECTED", "2 TOK_LINE_STATUS_IDLE", "1 TOK_LINE_STATUS_DISCONNECTED", "1 TOK_LINE_STATUS_IDLE" }, phone.Take());
            Assert.Empty(phone.Softphone.GetCallId(Line1));

            phone.Softphone.PlaceCall(Line2, "5550210");
            phone.Take();
            Assert.Equal(Success, phone.Softphone.Reject(Line1, TOK_RejectTreatment.TOK_REJECT_TREATMENT_BUSY, null));
            Assert.Equal(new[] { "1 TOK_LINE_STATUS_REJECTED", "1 TOK_LINE_STATUS_IDLE", "2 TOK_LINE_STATUS_BUSY", "2 TOK_LINE_STATUS_IDLE" }, phone.Take());

            phone.Softphone.PlaceCall(Line2, "5550210");
            phone.Softphone.Accept(Line1);
            phone.Take();
            Assert.Equal(Success, phone.Softphone.Transfer(Line1, "5550299"));
            Assert.Equal(new[] { "1 TOK_LINE_STATUS_TRANSFERRED", "1 TOK_LINE_STATUS_IDLE", "2 TOK_LINE_STATUS_TRANSFERRED", "2 TOK_LINE_STATUS_DIALING", "2 connected", "2 talks to 5550299", "2 quality 5" }, phone.Take());
        }

        [Fact]
        public void AConference()
        {
            using var phone = new Phone();
            phone.Login("5550220");
            phone.Softphone.PlaceCall(Line1, "5550299");
            phone.Take();

            // Creating raises CREATED with id 0, then one PARTICIPANT_ADDED per party. Id 1 is the
            // local number and id 2 the called one.
            Assert.Equal(Success, phone.Softphone.CreateConference(Line1));
            Assert.Equal(new[] { "1 TOK_CONF_EVENT_CREATED 0", "1 TOK_CONF_EVENT_PARTICIPANT_ADDED 1", "1 TOK_CONF_EVENT_PARTICIPANT_ADDED 2" }, phone.Take());
            Assert.NotEmpty(phone.Softphone.GetConferenceNumber(Line1));
            // The start time is in Unix seconds and must fall within the past minute.
            Assert.InRange(phone.Softphone.GetConferenceStartTime(Line1), (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Assert.Equal(("5550220", "5550299"), (phone.Softphone.GetConfParticipantCallerId(Line1, 1), phone.Softphone.GetConfParticipantCallerId(Line1, 2)));

            // Removing participant 2 raises REMOVED. GetConfParticipants then reports the
            // remaining participant 1 as ADDED, and removing 2 again gives NOT_FOUND.
            Assert.Equal(Success, phone.Softphone.RemoveConfParticipant(Line1, 2));
            Assert.Equal(Success, phone.Softphone.GetConfParticipants(Line1));
            Assert.Equal(new[] { "1 TOK_CONF_EVENT_PARTICIPANT_REMOVED 2", "1 TOK_CONF_EVENT_PARTICIPANT_ADDED 1" }, phone.Take());
            Assert.Empty(phone.Softphone.GetConfParticipantCallerId(Line1, 2));
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_NOT_FOUND, phone.Softphone.RemoveConfParticipant(Line1, 2));

            // Terminating raises TERMINATED with id 0 and clears the conference number.
            Assert.Equal(Success, phone.Softphone.TerminateConference(Line1));
            Assert.Equal(new[] { "1 TOK_CONF_EVENT_TERMINATED 0" }, phone.Take());
            Assert.Empty(phone.Softphone.GetConferenceNumber(Line1));
        }

        [Fact]
        public void AudioSettingsAndVolumes()
        {
            Softphone.InitWaveAudio(0, 0);
            using var phone = new Phone();
            // A second CreateAudio without a DestroyAudio in between gives INVALID_STATE.
            Assert.Equal(Success, phone.Softphone.CreateAudio());
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, phone.Softphone.CreateAudio());
            Assert.Equal(Success, phone.Softphone.DestroyAudio());

            phone.Softphone.OutputVolume = 70;
            // MaxVolume + 1 is out of range, so 70 stays and the range message is stored as the
            // last error under None.
            phone.Softphone.OutputVolume = Softphone.MaxVolume + 1;
            phone.Softphone.InputVolume = 30;
            phone.Softphone.OutputMuted = true;
            Assert.Equal((70, 30, true), (phone.Softphone.OutputVolume, phone.Softphone.InputVolume, phone.Softphone.OutputMuted));
            Assert.Equal("The volume must be from 0 to 100.", phone.Softphone.GetLastError(None));

            Assert.Equal(Success, phone.Softphone.SetEchoMode(TOK_EchoMode.TOK_ECHO_MODE_ON));
            Assert.Equal(Success, phone.Softphone.SetEncodingMode(TOK_EncodingMode.TOK_ENCODING_MODE_WIDEBAND));
            Assert.Equal(Success, phone.Softphone.SetMobileAecMode(TOK_MobileAecMode.TOK_MOBILE_AEC_MODE_ON));
            // 11025 is not a named sample rate, so the value cast into the enum is refused.
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, phone.Softphone.SetSampleRate((TOK_SampleRate)11025));
            Assert.Equal(Success, phone.Softphone.SetSampleRate(TOK_SampleRate.TOK_SAMPLE_RATE_16000));
            Assert.Equal(Success, phone.Softphone.SetProxyInfo(TOK_ProxyType.TOK_PROXY_TYPE_SOCKS, "proxy.example", 1080, TOK_SocksProxyVersion.TOK_SOCKS_PROXY_VERSION_5));
            // An empty host with port 0 is refused.
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, phone.Softphone.SetProxyInfo(TOK_ProxyType.TOK_PROXY_TYPE_HTTP, "", 0, TOK_SocksProxyVersion.TOK_SOCKS_PROXY_VERSION_5));

            // A fresh Guid name keeps each run's recording apart.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            phone.Login("5550230");
            phone.Softphone.PlaceCall(Line1, "5550299");
            Assert.Equal(Success, phone.Softphone.RecordCall(Line1, file));
            Assert.Equal(Success, phone.Softphone.StopRecordCall(Line1));
            // In a standard WAV header the sample rate is the 32-bit value at offset 24, so this
            // shows that the 16000 setting reached the file.
            Assert.Equal(16000, BitConverter.ToInt32(File.ReadAllBytes(file), 24));
            File.Delete(file);
            Assert.NotEmpty(phone.Softphone.GetVersion());
        }

        [Fact]
        public void RefusedCallsGiveAnErrorCodeAndTheReason()
        {
            using var phone = new Phone();
            // An empty password is refused before any line exists, so the reason is read under
            // None.
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_AUTHENTICATION_FAILED, phone.Softphone.Login(Server, "5550240", "", "3.6", "Linux", "test"));
            Assert.Equal("No password or access token was given.", phone.Softphone.GetLastError(None));
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_NOT_LOGGED_IN, phone.Softphone.PlaceCall(Line1, "5550299"));

            phone.Login("5550240");
            phone.Take();
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_ARGUMENT, phone.Softphone.PlaceCall(Line1, ""));
            Assert.Equal(new[] { "1 failed TOK_PLACE_CALL_STATUS_INVALID_NUMBER" }, phone.Take());
            Assert.Equal("Not a number to call: ", phone.Softphone.GetLastError(Line1));
            // Answer with nothing ringing gives INVALID_STATE and a message that names the line.
            Assert.Equal(TOK_ErrorCode.TOK_ERROR_CODE_INVALID_STATE, phone.Softphone.Answer(Line1));
            Assert.Equal("No call is ringing on line 1.", phone.Softphone.GetLastError(Line1));
        }
    }
}
