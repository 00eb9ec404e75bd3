/*
 * Identifies books by id, with None as 0, and declares tracking calls for a boombox cassette being
 * grabbed, inserted, played, ejected and played to the end.
 */
namespace Bowser
{
    public enum BookId
    {
        None,
        Bestiary1,
        BookOfHeroes,
        BookOfFactions,
        BookTipsAndTricks,
        Bestiary2,
        Bestiary3,
        NewBook7,
        NewBook8,
        NewBook9,
        NewBook10,
    }

    public interface IBoomboxTracking
    {
        void TrackBoomboxCassetteGrabbed(string cassetteTrack);
        void TrackBoomboxCassetteInserted(string cassetteTrack);
        void TrackBoomboxCassettePlayed(string cassetteTrack);
        void TrackBoomboxCassetteEjected(string cassetteTrack, float percentagePlayed);
        void TrackBoomboxCassettePlayedToTheEnd(string cassetteTrack);
    }
}
