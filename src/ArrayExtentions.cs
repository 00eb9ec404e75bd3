/// <summary>
/// Overwrites every slot of an array, or the half-open index range from first up to end, with one
/// value.
/// </summary>
public static class ArrayExtentions
{
    public static void Fill<T>(this T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
            array[i] = value;
    }

    public static void Fill<T>(this T[] array, T value, int first, int end)
    {
        for (int i = first; i < end; i++)
            array[i] = value;
    }
}
