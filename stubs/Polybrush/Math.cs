// Stand-in for the Polybrush package's math helpers (UnityEngine.Polybrush): the clamp the game calls.
namespace UnityEngine.Polybrush
{
    public static class Math
    {
        public static int Clamp(int value, int lowerBound, int upperBound) =>
            value < lowerBound ? lowerBound : value > upperBound ? upperBound : value;
    }
}
