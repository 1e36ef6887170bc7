// Stand-in for Mono.Android's ResourceIdManager: on a device it fixes up resource ids at start; here there are none to fix.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
