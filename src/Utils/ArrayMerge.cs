namespace Utils
{
    public static class ArrayMerge
    {
        /// <summary>A new array holding the elements of first followed by those of second.</summary>
        public static T[] Merge<T>(T[] first, T[] second)
        {
            T[] merged = new T[first.Length + second.Length];
            first.CopyTo(merged, 0);
            second.CopyTo(merged, first.Length);
            return merged;
        }
    }
}
