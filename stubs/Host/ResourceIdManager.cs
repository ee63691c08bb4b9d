// Stand-in for Android.Runtime (Xamarin.Android): the Resource designer's static constructors call
// UpdateIdValues, which on a device fixes up library resource ids. Off-device there is nothing to fix.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
