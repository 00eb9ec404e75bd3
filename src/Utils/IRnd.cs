/*
 * Declares a seedable random source: a float Value, a random Rotation, chance tests per RndCat,
 * doubles, ints and ranges, and random element picks from arrays or lists. Its deterministic
 * shuffles take the collection by ref.
 */
namespace Utils
{
    using System.Collections.Generic;
    using UnityEngine;

    public interface IRnd
    {
        float Value { get; }
        Quaternion Rotation { get; }
        bool PassRandomChance( RndCat cat, float threshold );
        double NextDouble();
        T RandomElement<T>( T[] array );
        T RandomElement<T>( List<T> list );
        float Range( float min, float max );
        int Range( int min, int max );
        void SetSeed( int seed );
        void DeterministicShuffle<T>( ref List<T> list );
        void DeterministicShuffle<T>( ref T[] array );
        int Next();
    }
}
