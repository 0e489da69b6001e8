// ReSharper disable InconsistentNaming

namespace WSObjects
{
	/// <summary>
	/// Summary description for ItemListData.
	/// </summary>
	public class ItemListData : ListData<ItemListDetail>
	{
		public ItemListData()
		{
		}
	}
}
