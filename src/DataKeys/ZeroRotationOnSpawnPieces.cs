/*
 * Two piece keys with explicit values: SmallCorruption 114, LargeCorruption 115.
 */
namespace DataKeys
{ 
    public enum ZeroRotationOnSpawnPieces
    {
        SmallCorruption = 114,
        LargeCorruption = 115
    }
}
