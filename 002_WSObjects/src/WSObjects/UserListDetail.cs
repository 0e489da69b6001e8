using WSObjects;

namespace WSObjects
{
	/// <summary>
	/// Summary description for UserListDetail.
	/// </summary>
	public class UserListDetail
	{
		public UserListDetail()
		{
		}

    public WSTypes.String_ex UserName;
    public WSTypes.String_ex Name;
  }
}
