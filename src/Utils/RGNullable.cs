using System;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// A serializable struct that stores an optional value.
    /// </summary>
    /// <typeparam name="T">The type of the value which can optionally be stored.  Best used for basic and enum types.</typeparam>
    /// <remarks>
    /// If you are using this construct, it is HIGHLY RECOMMENDED that you wrap it in a property with the behavior 
    /// of the nullable type version:
    /// 
    /// <example>
    ///     public int? NullableValue    // replacing RGNullable<int> NullableValue
    ///     {
    ///         get
    ///         {
    ///             if (ValueStorage.HasValue)
    ///             {
    ///                 return ValueStorage.Value;
    ///             }
    ///             return null;
    ///         }
    ///         set
    ///         {
    ///             ValueStorage.HasValue = value != null;
    ///             ValueStorage.Value = value ?? default;
    ///         }
    ///     }
    /// </example>
    /// </remarks>
    [Serializable]
    public struct RGNullable<T> : IRGNullable
    {
        public bool HasValue;
        public T Value;

        #region IRGNullable Implementation
        bool IRGNullable.HasValue => HasValue;
        object IRGNullable.Value => Value;
        #endregion

        /// <summary>
        /// Two empty values are equal whatever is left in Value; the stored Value is compared only
        /// when both sides have one.
        /// </summary>
        public bool Equals(RGNullable<T> other)
        {
            if (HasValue && other.HasValue)
            {
                return EqualityComparer<T>.Default.Equals(Value, other.Value);
            }
            return HasValue == other.HasValue;
        }

        public override bool Equals(object obj)
        {
            if (obj is RGNullable<T> rgNullable)
            {
                return Equals(rgNullable);
            }
            return false;
        }

        /// <summary>
        /// Every empty instance hashes alike, matching Equals, which ignores Value when HasValue is
        /// false.
        /// </summary>
        public override int GetHashCode()
        {
            if (HasValue == false)
            {
                return false.GetHashCode();
            }
            // Throws on a null reference-type Value when HasValue is true.
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            if (HasValue == false)
            {
                return "[null]";
            }
            return Value.ToString();
        }
    }
}
