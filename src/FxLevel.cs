namespace CaptainCombatDamage
{
    /// <summary>Bundle effect levels, lowest first, so a level compares with the ones below it.</summary>
    public enum FxLevel
    {
        Low,
        Medium,
        High
    }
}
