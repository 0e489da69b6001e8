/*
 * Extended item list entry as public fields: the item and its active flag, plus OEMNumber, Make,
 * Model, Description and PrefMfgNumber.
 */
using WSObjects;

namespace WSObjects
{
	/// <summary>
	/// Summary description for ItemListDetailEx.
	/// </summary>
	public class ItemListDetailEx
	{
		public ItemListDetailEx()
		{
		}

        public WSTypes.eaCodeType Item;
        public WSTypes.Bool_ex Active;
        public WSTypes.String_ex OEMNumber;
        public WSTypes.eaCodeType Make;
        public WSTypes.eaCodeType Model;
        public WSTypes.String_ex Description;
        public WSTypes.String_ex PrefMfgNumber;

    }
}
