namespace DataKeys
{
    /// <summary>
    /// Named dissipate values for StatusEffectData.useOnDissipate (an int, -1 when unused).
    /// </summary>
    public static class AbilityType
    {
        public const int RespawnReset = 0;
    }
}
