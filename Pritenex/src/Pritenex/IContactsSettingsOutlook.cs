/*
 * Settings made up of a single read-write UseOutlook flag.
 */
namespace Pritenex
{
    public interface IContactsSettingsOutlook
    {
        bool UseOutlook { set; get; }
    }
}
