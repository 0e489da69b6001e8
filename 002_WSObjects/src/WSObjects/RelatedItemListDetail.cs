/*
 * Data holder implementing IItem with the same eight auto-properties as HostItemListDetail: code,
 * name, remarks, serial number, description, decimal yield, model and make.
 */
namespace WSObjects
{
	/// <summary>
	/// Summary description for RelatedItemListDetail.
	/// </summary>
	public class RelatedItemListDetail : IItem
    {
		public RelatedItemListDetail()
		{
		}
    public string Code { get; set; }
    public string Name { get; set; }
 		public string Remarks { get; set; }
    public string SerialNumber { get; set; }
    public string Description { get; set; }
    public decimal Yield { get; set; }
    public string Model { get; set; }
    public string Make { get; set; }
  }
}
