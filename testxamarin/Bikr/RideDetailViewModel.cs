/*
 * View model for one ride's detail; RidePage keeps a field of this type and sets nothing on it.
 */
namespace Bikr
{
    public class RideDetailViewModel
    {
    }
}
