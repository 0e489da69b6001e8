/*
 * ListData specialization whose details are ItemListDetailEx entries; it adds no members.
 */
using System.Web;


namespace WSObjects
{
    public class ItemListDataEx : ListData<ItemListDetailEx>
    {
    }
}
