/// <summary>
/// Zone kinds: SpawnZone is 2, so POISpawner and Lamp follow as 3 and 4, and no member has the
/// value 1.
/// </summary>
public enum ZoneType
{
    NotSpecified = 0,
    SpawnZone = 2,
    POISpawner,
    Lamp
}
