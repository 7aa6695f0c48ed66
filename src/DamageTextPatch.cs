using HarmonyLib;
using UnityEngine;

namespace CaptainCombatDamage
{
    /// <summary>Hands each hit the game shows to CombatTextManager.Show, in place of the game's own number.</summary>
    [HarmonyPatch(typeof(DamageText), nameof(DamageText.ShowText))]
    internal static class DamageTextPatch
    {
        private static bool Prefix(DamageText.TextType type, Vector3 pos, float dmg, Hit.HitType hitType, bool player)
        {
            CombatTextManager.Show(pos, dmg.ToString("0"), dmg, (int)hitType, (int)type, player);
            return false;
        }
    }
}
