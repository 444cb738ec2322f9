/*
 * Editable profile fields for a change request; the telephone number and email-verified flag are
 * fixed at null and false through explicit interface members, so they cannot be set here.
 */
namespace Pritenex
{
  public class ProfileChanges : IProfile
  {
    public string FirstName {set;get;}
    public string LastName {set;get;}
    public string Email {set;get;}
    public string MobilePhone {set;get;}
    public string City {set;get;}
    public string State {set;get;}
    public string Country {set;get;}
    public string Company {set;get;}
    string IProfile.TelephoneNumber
    {
      get{ return null;}
    }
    bool IProfile.EmailVerified
    {
      get{ return false;}
    }

  }
}
