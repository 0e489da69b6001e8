/*
 * Non-generic counterpart of ListData for UserListDetail entries, with a public TimeStamp field.
 * Unlike ListData, clearing discards the list, so Details returns null after clearDetails or after
 * assigning null.
 */
using System.Collections;

namespace WSObjects
{
	/// <summary>
	/// Summary description for UserListData.
	/// </summary>
	public class UserListData
	{

		public string TimeStamp;

		private ArrayList _details;

		public void clearDetails()
		{
			if ( _details != null )
				_details.Clear();
			_details = null;
		}

		public int addDetail( UserListDetail dt )
		{
			if ( _details == null )
				_details = new ArrayList();
			return _details.Add( dt );
		}

		public UserListDetail[] Details
		{
			get
			{
				if ( _details != null )
				{
					// Each read builds a new array, so replacing its elements does not change the
					// stored list.
					return (UserListDetail[]) _details.ToArray( typeof( UserListDetail ) );
				}
				return null;
			}
			set
			{
				clearDetails();
				if ( value != null )
				{
					_details = new ArrayList();
					foreach ( UserListDetail el in value )
					{
						_details.Add( el );
					}
				}
			}
		}
	}
}
