/*
 * Read-write UseLax flag plus a get-only LaxClient instance.
 */
namespace Pritenex
{
    public interface IContactsSettingsLax
    {
        bool UseLax { set; get; }
        LaxClient LaxClient { get; }
    }
}
