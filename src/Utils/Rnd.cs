using System;
using UnityEngine;
using System.Linq;

namespace Utils
{
    /// <summary>
    /// Clients of this class are requesting a (seeded) factory for a random number generator.
    /// The client has a choice of configuring the factory.  The default configuration
    /// is to use a (seeded) implementation of Random based on the C# API Random class.
    /// 
    /// If the client wishes to provide a different factory method, that method should be
    /// passed in to SetFactory.  At the very start of the game, we typically make a call
    /// to Rnd.SetFactory to choose the random generator for the game.  However, after that,
    /// for testing purposes, or certain special cases, we also allow the factory to be change
    /// and reset at given points in the game.
    ///
    /// NOTE: Currently it is only possible to set one random generator for the whole
    /// game that covers the whole of game play.  In a Replay scenario, you could end up with
    /// the last Replay having effected the internal generators state.  Since there is only
    /// one global generator.  So, whatever you do you have to call this method with
    /// SetFactory before carrying on in a Replay situation.
    /// </summary>
    public static class Rnd
    {
        /// <summary>
        /// Null until first read; the Factory getter fills in a SystemRandom factory lazily, so
        /// callers never see null.
        /// </summary>
        private static Func<int, IRnd> _factory;
        public static Func<int, IRnd> Factory
        {
            get
            {
                if (_factory == null)
                {
                    _factory = seed => new SystemRandom(seed);
                }
                return _factory;
            }

            set
            {
                SetFactory(value);
            }
        }
    
        /// <summary>
        /// Passing null restores the default SystemRandom factory rather than leaving the factory
        /// unset.
        /// </summary>
        public static void SetFactory(Func<int, IRnd> factory)
        {
            if (factory == null)
            {
                factory = (seed) => new SystemRandom(seed);
            }
            _factory = factory;
        }

        /// <summary>
        /// Seed -1 makes SystemRandom use an unseeded System.Random, so results differ per machine
        /// and run and must not drive networked game state.
        /// </summary>
        public static IRnd NetworkUnsafeRandom()
        {
            return Factory(-1);
        }
    }

    /// <summary>
    /// This is a (seeded) implementation of the Random pseudo-random number generator.
    /// </summary>
    public class SystemRandom : IRnd
    {
        private System.Random _rnd;

        public SystemRandom(int seed)
        {
            // -1 is reserved as the "no fixed seed" marker; any other value, including 0, gives a
            // repeatable sequence.
            if (seed == -1)
            {
                _rnd = new System.Random();
            }
            else
            {
                _rnd = new System.Random(seed);
            }
        }

        /// <summary>
        /// A value ranging between 0.0 and 1.0, inclusive.
        /// </summary>
        public float Value
        {
            get
            {
                // NextDouble never returns 1.0, so the result lies in [0, 1), although float
                // rounding can still produce 1.0.
                return (float)_rnd.NextDouble();
            }
        }

        /// <summary>
        /// A quaternion that represents a random rotation in 3D.
        /// </summary>
        public Quaternion Rotation
        {
            get
            {
                // Normalizing four uniform components gives a valid unit rotation; if all four
                // come out as zero the normalized result is not a rotation.
                var rot = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                return rot.normalized;
            }
        }

        /// <summary>
        /// Uniformly random generates true/false with given probability.
        /// For example, if threshold is 0.25, the probability distribution
        /// of true to false is 1:3.  Similar for 0.5, 0.01, 0.99, 0.001 and
        /// probability of false approaches one.  A threshold of 0. effectively 
        /// means there is not chance of passing the test (always false), and 
        /// a threshold of 1. effectively means that there is no chance of 
        /// the test failing (always true).
        /// </summary>
        /// <returns>
        /// Returns true or false with given probability.
        /// </returns>
        public bool PassRandomChance(RndCat cat, float threshold)
        {
            if (threshold < 0.0f)
            {
                return false;
            }
            // <seealso cref="Value"/>
            return Value <= threshold;
        }

        /// <summary>
        /// Returns a uniformly distributed random double value between 0.0 inclusive and 1.0 exclusive.
        /// </summary>
        public double NextDouble()
        {
            return _rnd.NextDouble();
        }

        public T RandomElement<T>(T[] array)
        {
            // Upper bound is exclusive, so every index is reachable. An empty array throws.
            return array[Range(0, array.Length)];
        }

        public T RandomElement<T>(System.Collections.Generic.List<T> list)
        {
            return list[Range(0, list.Count)];
        }

        public float Range(float min, float max)
        {
            // Gives a value in [min, max); with min == max it returns min.
            return (float)_rnd.NextDouble() * (max - min) + min;
        }

        public int Range(int min, int max)
        {
            // max is exclusive; System.Random throws if min > max.
            return _rnd.Next(min, max);
        }

        public int Next()
        {
            return _rnd.Next();
        }

        /// <summary>
        /// Replaces the generator, so the sequence restarts from the new seed.
        /// </summary>
        public void SetSeed(int seed)
        {
            _rnd = new System.Random(seed);
        }

        /// <summary>
        /// Fisher–Yates shuffle. Each step swaps position n with a random k in [0, n]; for 3 items
        /// that takes two swaps. The result depends only on the generator state, so the same seed
        /// gives the same order.
        /// </summary>
        public void DeterministicShuffle<T>(ref System.Collections.Generic.List<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                // n + 1 keeps n as a possible pick, so an item can stay in place; without it the
                // shuffle would be biased.
                int k = Range(0, n + 1);
                (list[k], list[n]) = (list[n], list[k]);
            }
        }

        public void DeterministicShuffle<T>(ref T[] array)
        {
            int n = array.Length;
            while (n > 1)
            {
                n--;
                int k = Range(0, n + 1);
                (array[k], array[n]) = (array[n], array[k]);
            }
        }
    }

    /// <summary>
    /// Keeps normal randomness but never passes a chance roll and never shuffles, so tests can
    /// follow a fixed path.
    /// </summary>
    public class BrainTestRandom : IRnd
    {
        private readonly SystemRandom rnd;

        public BrainTestRandom(int seed)
        {
            rnd = new SystemRandom(seed);
        }

        public bool PassRandomChance(RndCat cat, float threshold)
        {
            return false;
        }

        public float Value => rnd.Value;

        public Quaternion Rotation => new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized;

        public int Next()
        {
            return rnd.Next();
        }
        public double NextDouble()
        {
            return rnd.NextDouble();
        }
        public T RandomElement<T>(T[] array)
        {
            return rnd.RandomElement(array);
        }

        public T RandomElement<T>(System.Collections.Generic.List<T> list)
        {
            return rnd.RandomElement(list);
        }

        public float Range(float min, float max)
        {
            return rnd.Range(min, max);
        }

        public int Range(int min, int max)
        {
            return rnd.Range(min, max);
        }

        public void SetSeed(int seed)
        {
            rnd.SetSeed(seed);
        }

        public void DeterministicShuffle<T>(ref System.Collections.Generic.List<T> list)
        {
        }

        public void DeterministicShuffle<T>(ref T[] array)
        {
        }
    }

    // This random seed implementation guarantees the same results each time if any of 
    // the Range RandomElement etc. are called the same, so it's great for unit testing
    // other behaviours.
    public class StubbedRandom : IRnd
    {
        public StubbedRandom(float stubbedValue)
        {
            Value = stubbedValue;
        }

        public float Value { get; }
        /// <summary>
        /// All four components equal Value after clamping, so the rotation is the same on every
        /// call.
        /// </summary>
        public Quaternion Rotation => new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized;

        //This is used to control the result of an enemy miss scenario, since ensuring that works is not possible with the other behaviour of this class.
        public bool enemyMissReturnValue;

        /// <summary>
        /// Only EnemyMiss can be steered, through enemyMissReturnValue; every other category fails.
        /// </summary>
        public bool PassRandomChance(RndCat cat, float threshold)
        {
            if (cat == RndCat.EnemyMiss)
            {
                return enemyMissReturnValue;
            }
            else
            {
                return false;
            }
        }

        public double NextDouble()
        {
            return Value;
        }
        public T RandomElement<T>(T[] array)
        {
            int randomIndex = Range(0, array.Length);
            return array[randomIndex];
        }

        public T RandomElement<T>(System.Collections.Generic.List<T> list)
        {
            int randomIndex = Range(0, list.Count);
            return list[randomIndex];
        }

        /// <summary>
        /// Always returns Value clamped to [min, max], so repeated calls give identical results.
        /// </summary>
        public float Range(float min, float max)
        {
            if (Value < min) return min;
            if (Value > max) return max;
            return Value;
        }

        /// <summary>
        /// Clamps into [min, max - 1] so the result is a valid exclusive-upper index. With Value
        /// 5.7 and the range (0, 4) it gives 3; the cast truncates.
        /// </summary>
        public int Range(int min, int max)
        {
            // Guards the empty range, where max - 1 would fall below min.
            if (min == max)
                return min;
            return (int)Range((float)min, max - 1f);
        }

        public int Next()
        {
            // Truncates, so a stubbed Value below 1 always yields 0.
            return (int)Value;
        }

        public void SetSeed(int seed)
        { }

        public void DeterministicShuffle<T>(ref System.Collections.Generic.List<T> list)
        {
        }

        public void DeterministicShuffle<T>(ref T[] array)
        {
        }
    }

    /// <summary>
    /// Draws come from _rnd, which only SetActualSeed or the constructor re-seed. Shuffles instead
    /// use lastSeed, which SetSeed updates without touching _rnd.
    /// </summary>
    public class RandomWithControlledSeed : IRnd
    {
        private System.Random _rnd;

        public int lastSeed;

        public RandomWithControlledSeed(int seed = 0)
        {
            SetActualSeed(seed);
            lastSeed = seed;
        }

        /// <summary>
        /// A value ranging between 0.0 and 1.0, inclusive.
        /// </summary>
        public float Value
        {
            get
            {
                return (float)_rnd.NextDouble();
            }
        }

        /// <summary>
        /// A quaternion that represents a random rotation in 3D.
        /// </summary>
        public Quaternion Rotation
        {
            get
            {
                var rot = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                return rot.normalized;
            }
        }

        /// <summary>
        /// Never passes a random chance.
        /// </summary>
        /// <returns>
        /// Always returns false.
        /// </returns>
        public bool PassRandomChance(RndCat cat, float threshold)
        {
            return false;
        }

        public T RandomElement<T>(T[] array)
        {
            return array[Range(0, array.Length)];
        }

        public T RandomElement<T>(System.Collections.Generic.List<T> list)
        {
            return list[Range(0, list.Count)];
        }

        public double NextDouble()
        {
            return _rnd.NextDouble();
        }

        public float Range(float min, float max)
        {
            return (float)_rnd.NextDouble() * (max - min) + min;
        }

        public int Range(int min, int max)
        {
            return _rnd.Next(min, max);
        }

        public int Next()
        {
            return _rnd.Next();
        }

        /// <summary>
        /// Changes only the seed used by the next shuffle; the running generator keeps going.
        /// </summary>
        public void SetSeed(int seed)
        {
            lastSeed = seed;
        }

        public void SetActualSeed(int seed)
        {
            _rnd = new System.Random(seed);
        }

        /// <summary>
        /// A fresh generator on every call means the same lastSeed always yields the same
        /// permutation, no matter how many draws came before.
        /// </summary>
        public void DeterministicShuffle<T>(ref System.Collections.Generic.List<T> list)
        {
            Utils.SystemRandom rnd = new SystemRandom(lastSeed);
            rnd.DeterministicShuffle(ref list);
        }

        public void DeterministicShuffle<T>(ref T[] array)
        {
            Utils.SystemRandom rnd = new SystemRandom(lastSeed);
            rnd.DeterministicShuffle(ref array);
        }
    }

    public static class RndExt
    {
        /// <summary>
        /// Taking the square root of the radius spreads points evenly over the area; a plain
        /// uniform radius would cluster them at the centre.
        /// </summary>
        public static Vector2 Disk(this IRnd rnd) // Pick a point uniformly from a disk (circle)
        {
            float θ = rnd.Range(0.0f, 2.0f * Mathf.PI);
            float r = Mathf.Sqrt(rnd.Range(0.0f, 1.0f));
            return new Vector2(Mathf.Cos(θ) * r, Mathf.Sin(θ) * r);
        }
    }

    /// <summary>
    /// weights holds running totals, not individual weights. Adding A:1, B:3 stores [1, 4] with
    /// TotalWeight 4.
    /// </summary>
    public class WeightedRandom<T>
    {
        private System.Collections.Generic.List<T> entries;
        private System.Collections.Generic.List<float> weights;

        public float TotalWeight { get; private set; }

        public WeightedRandom()
        {
            entries = new System.Collections.Generic.List<T>();
            weights = new System.Collections.Generic.List<float>();
            TotalWeight = 0f;
        }

        /// <summary>
        /// Assumes a non-negative weight; a negative one would break the ascending order that
        /// GetFromRandom relies on.
        /// </summary>
        public void Add(T item, float weigth)
        {
            TotalWeight = TotalWeight + weigth;
            entries.Add(item);
            weights.Add(TotalWeight);
        }

        /// <summary>
        /// Removes every equal entry. Each entry's own weight is recovered from neighbouring
        /// totals, and later totals shift down by it. The i-- re-checks the slot that moved into i.
        /// </summary>
        public void Remove(T item)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].Equals(item))
                {
                    var w = weights[i] - (i > 0 ? weights[i - 1] : 0f);
                    TotalWeight = TotalWeight - w;
                    weights.RemoveAt(i);
                    entries.RemoveAt(i);
                    for (int j = i; j < weights.Count; j++)
                    {
                        weights[j] -= w;
                    }
                    i--;
                }
            }
        }

        /// <summary>
        /// Scales the input onto the running totals and returns the first entry whose total reaches
        /// that value. With [1, 4], 0.5 maps to 2 and picks B.
        /// </summary>
        public T GetFromRandom(float normalizedRandomValue)
        {
            if (normalizedRandomValue < 0f || normalizedRandomValue > 1f)
            {
                throw new System.Exception("Invalid ranomd value!");
            }

            float value = TotalWeight * normalizedRandomValue;
            for (int i = 0; i < weights.Count; i++)
            {
                if (value <= weights[i])
                {
                    return entries[i];
                }
            }
            // Reached only when the list is empty, or when float error leaves the value above the
            // last total.
            return default;
        }

        public void Clear()
        {
            TotalWeight = 0f;
            weights.Clear();
            entries.Clear();
        }

        public int Count => entries.Count;

        public T DebugGetFromIndex(int i)
        {
            return entries[i];
        }

    }
}
