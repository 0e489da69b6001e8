using WSObjects;

namespace WSObjects
{
	/// <summary>
	/// Summary description for ItemListDetail.
	/// </summary>
	public class ItemListDetail
	{
		public ItemListDetail()
		{
		}


    public WSTypes.eaCodeType Item;
    public WSTypes.Bool_ex Active;
  }
}
