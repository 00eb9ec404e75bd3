/*
 * Wraps an int achievement id with value equality, so ids compare and hash by number and work as
 * dictionary keys.
 */
namespace Boardgame.Achievements
{
	public readonly struct AchievementId
	{
		/// <summary>
		/// -1 is reserved as the invalid id.
		/// </summary>
		public static readonly AchievementId Invalid = new AchievementId(-1);
		
		public readonly int Value;
		
		public AchievementId(int value)
		{
			Value = value;
		}

		public static bool operator ==(AchievementId a, AchievementId b)
		{
			return a.Value == b.Value;
		}

		public static bool operator !=(AchievementId a, AchievementId b)
		{
			return !(a == b);
		}

		public bool Equals(AchievementId other)
		{
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is AchievementId other && Equals(other);
		}

		/// <summary>
		/// Hashes the same int that equality compares, keeping the two consistent.
		/// </summary>
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return $"AchievementId{{ {Value} }}";
		}
	}

	
}
