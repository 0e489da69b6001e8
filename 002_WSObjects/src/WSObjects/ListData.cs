/*
 * Generic list container: details are added one at a time into a lazily created ArrayList and read
 * back as a typed array copy, alongside a TimeStamp string.
 */
using System.Collections;

namespace WSObjects
{
	/// <summary>
	/// Summary description for ListData.
	/// </summary>
	public class ListData<T> : IItemListData<T>
  {


    public string TimeStamp { get; set; }

		private ArrayList _details;

		public void clearDetails()
		{
			if ( _details != null )
				_details.Clear();
		}

		public int addDetail( T dt )
		{
			if ( _details == null )
				_details = new ArrayList();
			return _details.Add( dt );
		}

		public T[] Details
		{
			get
			{
        // Null only until the first addDetail or non-null assignment; clearing keeps the list, so
        // afterwards an empty array is returned.
        if ( _details == null )
          return null;
        return (T[])_details.ToArray( typeof( T ) );
      }
			set
			{
				clearDetails();
				if ( value != null )
				{
					_details = new ArrayList();
					foreach ( T el in value )
					{
						_details.Add( el );
					}
				}
			}
		}
	}
}
