using System;

namespace CaptainCombatDamage
{
    /// <summary>Reports a failed step, which the caller has already caught, so the game goes on.</summary>
    internal static class Guard
    {
        public static void Error(string where, Exception e) { Plugin.Log.LogError("[" + where + "] failed: " + e); }
    }
}
