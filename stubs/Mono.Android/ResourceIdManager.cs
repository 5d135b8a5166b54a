// Stand-in for the one member of Mono.Android that Resource.Designer.cs calls; no Android
// workload exists here. Android updates the ids of library resources; there are none here.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
