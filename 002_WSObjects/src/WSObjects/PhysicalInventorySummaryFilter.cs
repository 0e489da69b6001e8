/*
 * Two choices for a physical inventory summary: no filtering, or only open-status entries.
 */
namespace WSObjects
{
    public enum PhysicalInventorySummaryFilter
    {
        Unfiltered,
        StatusOpen
    }
}
