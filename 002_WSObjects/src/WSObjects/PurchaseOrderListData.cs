using WSObjects.WSTypes;
using System.Collections; 

// BEGIN Custom Code Region - Using Declarations
// END Custom Code Region

namespace WSObjects
{
  public class PurchaseOrderListData
	{
		public string TimeStamp;
		private ArrayList _details;
    public void clearDetails()
    {
      if (_details != null)
      {
        _details.Clear();
      }
      _details = null;
    }
    public int addDetail(PurchaseOrderListDetail dt)
    {
      if (_details == null)
      {
        _details = new ArrayList();
      }
      return _details.Add(dt);
    }
    public PurchaseOrderListDetail[] Details
    {
      get
      {
        if (_details != null)
          return (PurchaseOrderListDetail[])_details.ToArray(typeof(PurchaseOrderListDetail));
        else
          return null;
      }
      set
      {
        this.clearDetails();
        if (value != null)
        {
          _details = new ArrayList();
          foreach(PurchaseOrderListDetail it in value)
            _details.Add(it);
        }
      }
    }
		// BEGIN Custom Code Region - Class Variables
		// END Custom Code Region

		public PurchaseOrderListData ()
		{
			// BEGIN Custom Code Region - Class Constructor
			// END Custom Code Region
		}
	}
}
