// Stand-ins for two of the engine's packages that no registry serves: TextMeshPro (TMPro), whose
// text the screen that host/ prints shows, and Unity.Mathematics (math.floorlog2). Only the members
// that src/ calls.
namespace TMPro
{
    public class TextMeshPro : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}

namespace Unity.Mathematics
{
    public static class math
    {
        /// <summary>The largest n with 2^n no more than x, for x above 0.</summary>
        public static int floorlog2(int x) => System.Numerics.BitOperations.Log2((uint)x);
    }
}
