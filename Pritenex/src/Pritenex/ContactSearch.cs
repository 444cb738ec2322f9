/*
 * Turns the contact-type filter and search-mode choices into the strings sent for a contact
 * search, through two ToLaxString extension methods. Type All maps to null, and search mode falls
 * back to exact for any value other than Partial.
 */
namespace Pritenex
{
  public static class ContactSearch
  {
    public enum Type
    {
      All,
      Blocked,
      Stranger,
      Associate,
      Friend
    }

    const string BlockedContactType = "Blocked";
    const string StrangerContactType = "Not in Contacts";
    const string AssociateContactType = "Contacts";
    const string FriendContactType = "VIP";
    /// <summary>
    /// Null rather than a string, so All produces no type text at all.
    /// </summary>
    const string AllContactTypes = null;
    static public string ToLaxString(this Type type)
    {
      switch(type)
      {
      case Type.Blocked:
        return BlockedContactType;
      case Type.Stranger:
        return StrangerContactType;
      case Type.Associate:
        return AssociateContactType;
      case Type.Friend:
        return FriendContactType;
      case Type.All:
      // An out-of-range enum value cast into Type also lands here and yields null.
      default:
        return AllContactTypes;
      }
    }

    public enum Mode
    {
      Exact,
      Partial
    }

    const string PartialSearchMode = "partial";
    const string ExactSearchMode = "exact";
    static public string ToLaxString(this Mode mode)
    {
      switch(mode)
      {
      case Mode.Partial:
        return PartialSearchMode;
      case Mode.Exact:
      default:
        return ExactSearchMode;
      }
    }
  }
}
