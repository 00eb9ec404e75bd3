/*
 * Stores a value and a maximum as a readonly pair with memberwise equality, ordering and hashing.
 * Conversions to numeric types go through the quotient value/max, while comparisons and equality
 * use the two fields directly, so equal fractions are not treated as equal.
 */
using System;
using System.Diagnostics.CodeAnalysis;

[Serializable]
public readonly struct Ratio : IEquatable<Ratio>, IComparable<Ratio>, IComparable, IConvertible
{
    /// <summary>
    /// Numerator of the ratio, kept as given with no check against max.
    /// </summary>
    public readonly int value;
    public readonly int max;

    /// <summary>
    /// Any pair is accepted, including zero or negative max and value above max.
    /// </summary>
    public Ratio(int value, int max)
    {
        this.value = value;
        this.max = max;
    }

    public override string ToString()
    {
        // For example, value 3 and max 10 print as "3/10".
        return $"{value}/{max}";
    }
        
    #region IEquatable

    public bool Equals(Ratio other)
    {
        return value == other.value && max == other.max;
    }

    public override bool Equals(object obj)
    {
        return obj is Ratio other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Multiplication overflow wraps instead of throwing, so large values still hash.
        unchecked
        {
            return (value * 397) ^ max;
        }
    }

    #endregion
        
    #region IComparable
        
    /// <summary>
    /// Orders by value first and by max only on ties, not by quotient: 1/2 sorts before 2/4 and
    /// 3/10 sorts after 2/2.
    /// </summary>
    public int CompareTo(Ratio other)
    {
        int valueComparison = value.CompareTo(other.value);
        if( valueComparison != 0 ) return valueComparison;
        return max.CompareTo(other.max);
    }

    public int CompareTo(object obj)
    {
        // A null object counts as smaller than any ratio, and any other non-Ratio type throws.
        if( obj == null ) return 1;
        if( !(obj is Ratio other) )
            throw new ArgumentException("Object must be of type Ratio");
        return CompareTo(other);
    }
        
    #endregion
        
    #region Operators

    public static bool operator ==(Ratio left, Ratio right)
    {
        return left.Equals(right);
    }
        
    public static bool operator !=(Ratio left, Ratio right)
    {
        return !left.Equals(right);
    }
        
    public static bool operator <(Ratio left, Ratio right)
    {
        return left.CompareTo(right) < 0;
    }
        
    public static bool operator >(Ratio left, Ratio right)
    {
        return left.CompareTo(right) > 0;
    }
        
    public static bool operator <=(Ratio left, Ratio right)
    {
        return left.CompareTo(right) <= 0;
    }
        
    public static bool operator >=(Ratio left, Ratio right)
    {
        return left.CompareTo(right) >= 0;
    }
        
    #endregion
        
    #region IConvertible (for easy Debug.Log-ing)
        
    public TypeCode GetTypeCode()
    {
        return TypeCode.Object;
    }

    /// <summary>
    /// Looks only at value, so 0/5 is false and 3/0 is true.
    /// </summary>
    public bool ToBoolean(IFormatProvider provider)
    {
        return value != 0;
    }

    byte IConvertible.ToByte(IFormatProvider provider)
    {
        return Convert.ToByte( GetDoubleValue() );
    }

    char IConvertible.ToChar(IFormatProvider provider)
    {
        return Convert.ToChar( GetDoubleValue() );
    }

    DateTime IConvertible.ToDateTime(IFormatProvider provider)
    {
        return Convert.ToDateTime( GetDoubleValue() );
    }

    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
        return Convert.ToDecimal( GetDoubleValue() );
    }

    double IConvertible.ToDouble(IFormatProvider provider)
    {
        return GetDoubleValue();
    }

    short IConvertible.ToInt16(IFormatProvider provider)
    {
        return Convert.ToInt16( GetDoubleValue() );
    }

    int IConvertible.ToInt32(IFormatProvider provider)
    {
        // Convert rounds the quotient to the nearest integer, with halves going to the even
        // neighbour, so 1/2 gives 0 and 3/2 gives 2.
        return Convert.ToInt32( GetDoubleValue() );
    }

    long IConvertible.ToInt64(IFormatProvider provider)
    {
        return Convert.ToInt64( GetDoubleValue() );
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
        return Convert.ToSByte( GetDoubleValue() );
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
        return Convert.ToSingle( GetDoubleValue() );
    }

    string IConvertible.ToString(IFormatProvider provider)
    {
        return ToString();
    }

    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
        return Convert.ChangeType( GetDoubleValue(), conversionType );
    }

    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
        return Convert.ToUInt16( GetDoubleValue() );
    }

    uint IConvertible.ToUInt32(IFormatProvider provider)
    {
        return Convert.ToUInt32( GetDoubleValue() );
    }

    ulong IConvertible.ToUInt64(IFormatProvider provider)
    {
        return Convert.ToUInt64( GetDoubleValue() );
    }

    /// <summary>
    /// A zero max yields 0 instead of dividing, so every numeric conversion of n/0 returns zero.
    /// </summary>
    private double GetDoubleValue()
    {
        return max != 0 ? (double)value / max : 0;
    }

    #endregion
}
