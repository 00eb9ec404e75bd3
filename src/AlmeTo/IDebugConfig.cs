using System;

namespace AlmeTo
{
    public interface IDebugConfig
    {
        /// <summary>
        /// Get path to the loaded config file
        /// </summary>
        string GetConfigFilePath();
        
        /// <summary>
        /// Get full path to a file in the game executable directory
        /// </summary>
        /// <param name="fileName">Name of the file in the executable's Data directory</param>
        string GetApplicationFilePath( string fileName );

        /// <summary>
        /// Get the full path of a file that can be written to for debug purposes
        /// </summary>
        /// <param name="fileName">Name of the debug file</param>
        string GetWriteConfigOutputPath( string fileName );
        
        /// <summary>
        /// Dump all currently loaded config values to a string
        /// </summary>
        string DebugGetConfigValues();
        
        /// <summary>
        /// List all values that weren't found in the loaded config file
        /// </summary>
        string DebugGetMissingValues();
        
        /// <summary>
        /// A callback for when a missing value is found in the config
        /// </summary>
        event Action<string> OnNonExistantKeyFound;

        /// <summary>
        /// Reload the configuration from file
        /// </summary>
        void ReloadFromFile();
    }
}
