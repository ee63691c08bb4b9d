/*
 * View model for one row of a ride list; the pages only create it empty, one per stored ride.
 */
namespace testxamarin
{
    public class RideItemViewModel
    {
    }
}
