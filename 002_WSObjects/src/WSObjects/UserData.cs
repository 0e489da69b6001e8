/*
 * A single user's details as public fields: username, first, last and preferred names, email
 * address and active flag; WS_User.getUser fills it.
 */
using WSObjects;

namespace WSObjects
{
	/// <summary>
	/// Summary description for UserData.
	/// </summary>
	public class UserData
	{
		public UserData()
		{
		}


    public WSTypes.String_ex Username;
    public WSTypes.String_ex FirstName;
    public WSTypes.String_ex LastName;
    public WSTypes.String_ex PreferredName;
    public WSTypes.String_ex EmailAddress;
    public WSTypes.Bool_ex Active;
  }
}
