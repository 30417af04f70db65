// Stand-in for Android.Runtime (Mono.Android): the resource id fix-up the generated Resource class calls,
// and JavaList, a list handed to Java as an ArrayList.
using System.Collections.Generic;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // On Android this fixes up the ids of library resources once; the stand-in's ids are final.
        public static void UpdateIdValues()
        {
        }
    }

    public class JavaList<T> : List<T>
    {
    }
}
