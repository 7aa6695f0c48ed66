/*
 * Sets the mod up when the loader starts it: Awake binds every setting into a static ConfigEntry
 * field, then has Harmony apply every patch class in this assembly. The static fields are shared
 * with the rest of the mod, which reads their Value each time a number comes up. A change made at
 * run time therefore shows on the next hit, as the tests rely on when they switch ShowLabel or
 * FxLevel between hits.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace CaptainCombatDamage
{
    /// <summary>The class the mod loader starts: binds the settings and applies the Harmony patches.</summary>
    [BepInPlugin(Id, Id, "0.1.35")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as the plug-in's GUID, its name and the Harmony instance id.
        /// </summary>
        public const string Id = "CaptainCombatDamage";

        /// <summary>
        /// Null until Awake runs.
        /// </summary>
        public static ManualLogSource Log;
        public static ConfigEntry<float> Duration, FontScale, ScatterWidth, HeightOffset, ScreenLift;
        public static ConfigEntry<float> StrongHitRatio, SpecialScale;
        public static ConfigEntry<bool> ShowLabel;
        public static ConfigEntry<bool> UseBundle, FxEnabled;
        public static ConfigEntry<int> MaxBundleCount;
        public static ConfigEntry<float> BundleScale, EffectOpacity;
        public static ConfigEntry<FxLevel> FxLevelSetting;

        private void Awake()
        {
            Log = Logger;
            // At 2.4 a plain number lives 0.5 × 2.4 / 1.2 = 1.0 s.
            Duration = Config.Bind("General", "Duration", 1.2f, "Life of a strong number in seconds; plain numbers live 0.5 s of each 1.2");
            FontScale = Config.Bind("General", "FontScale", 1f, "Size multiplier for every number");
            ScatterWidth = Config.Bind("General", "ScatterWidth", 1f, "Multiplier for how far numbers drift sideways");
            HeightOffset = Config.Bind("General", "HeightOffset", 1f, "World units above the hit where numbers start (DoT ticks 0.7 of it)");
            ScreenLift = Config.Bind("General", "ScreenLift", 20f, "Screen pixels every number is lifted by (DoT ticks 0.7 of it)");
            // With the last 20 hits all 10, a hit of 20 is strong at the default 2.
            StrongHitRatio = Config.Bind("Strong", "StrongHitRatio", 2f, "A hit this many times the mean of the last 20 is strong");
            SpecialScale = Config.Bind("Strong", "SpecialScale", 1.6f, "Size multiplier for crit numbers");
            ShowLabel = Config.Bind("Strong", "ShowLabel", true, "Show the kind's label (CRIT!, FIRE...) on strong numbers");
            UseBundle = Config.Bind("Bundle", "UseBundle", true, "Draw strong and DoT numbers from the embedded asset bundle (read once, at the first hit)");
            // Only numbers drawn from the bundle count toward this cap.
            MaxBundleCount = Config.Bind("Bundle", "MaxBundleCount", 30, "Most bundle numbers alive at once; at the cap only strong hits evict the oldest");
            BundleScale = Config.Bind("Bundle", "BundleScale", 1f, "Size multiplier for bundle numbers");
            EffectOpacity = Config.Bind("Bundle", "EffectOpacity", 1f, "Opacity of a bundle number's backdrop, effects, accent and icon");
            FxEnabled = Config.Bind("Bundle", "FxEnabled", true, "Show the bundle numbers' effects");
            FxLevelSetting = Config.Bind("Bundle", "FxLevel", FxLevel.High, "Effect level while 40 or fewer numbers are alive (Low above that)");
            // Patching comes last so that no patched method can run before the fields above are
            // bound.
            new Harmony(Id).PatchAll(typeof(Plugin).Assembly);
        }
    }
}
