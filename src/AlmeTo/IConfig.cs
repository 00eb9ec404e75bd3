/*
 * Declares keyed configuration lookups for string, bool and int values, each with an overload that
 * takes a fallback value.
 */
namespace AlmeTo
{
    public interface IConfig
    {
        string GetString( string key );

        string GetString( string key, string defaultReturnValue );

        bool GetBool( string key );
        
        bool GetBool( string key, bool defaultVal );

        int GetInt( string key );

        int GetInt( string key, int defaultVal );
    }
}
