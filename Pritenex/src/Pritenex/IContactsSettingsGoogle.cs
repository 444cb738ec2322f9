/*
 * Read-write settings pairing a UseGoogle flag with OAuth2Parameters from the GData client
 * library.
 */
using Google.GData.Client;

namespace Pritenex
{
    public interface IContactsSettingsGoogle
    {
        bool UseGoogle { set; get; }
        OAuth2Parameters OAuth2Params { set; get; }
    }
}
