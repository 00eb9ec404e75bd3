/*
 * A network player record whose equality operators, Equals and hash code all compare only ID. Two
 * records with the same ID but a different nickname or master-client flag count as equal and
 * collide in hashed collections.
 */
namespace Boardgame.Networking
{
    public struct NetworkPlayer
    {
        public PlayerId ID;
        public string nickname;
        public bool isMasterClient;

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b)
        {
            return a.ID == b.ID;
        }

        public static bool operator !=(NetworkPlayer a, NetworkPlayer b)
        {
            return a.ID != b.ID;
        }

        public override bool Equals(object obj)
        {
            if (obj is NetworkPlayer other)
            {
                return ID == other.ID;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
