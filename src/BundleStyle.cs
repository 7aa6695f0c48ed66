using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CaptainCombatDamage
{
    /// <summary>The loaded number instance a manager entry animates.</summary>
    internal class BundleInstance
    {
        public string Key;                          // prefab name (non-null => bundle-backed entry)
        public GameObject Go;
        public Animator Anim;
        public TMP_Text Number;
        public TMP_Text Label;
        public GameObject Fx, FxLow, FxMed, FxHigh;
        public GameObject Tier2, Tier3, Accent;
        public Graphic Rim;
        public CanvasGroup[] Fade;                  // backdrop / fx / accent / icon (opacity pass)
    }

    /// <summary>
    /// Optional asset-bundle style. Loads an embedded bundle that shares the CD_* prefab names;
    /// the manager swaps to it per entry and falls back to code style if the bundle is missing/unsupported.
    /// </summary>
    internal static class BundleStyle
    {
        private const string BundleName = "combatdamagetext";

        /// <summary>
        /// Set before any work, so a disabled, missing or failed load is never retried and
        /// Available stays false for the session.
        /// </summary>
        private static bool _tried;
        private static AssetBundle _bundle;
        private static readonly Dictionary<string, GameObject> _prefabs
            = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Stack<BundleInstance>> _pool
            = new Dictionary<string, Stack<BundleInstance>>();
        private const int PoolMax = 24; // idle extras past this are destroyed (memory discipline)

        /// <summary>
        /// The first read runs Load, so the bundle is loaded lazily the first time any caller asks
        /// for it.
        /// </summary>
        public static bool Available { get { if (!_tried) Load(); return _bundle != null; } }

        private static void Load()
        {
            _tried = true;
            // Load runs only once, so if UseBundle is off at that moment, turning it on later is
            // never picked up.
            if (!Plugin.UseBundle.Value) return;
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                string resName = null;
                foreach (string n in asm.GetManifestResourceNames())
                    if (n == BundleName || n.EndsWith("." + BundleName)) { resName = n; break; }
                if (resName == null)
                {
                    Plugin.Log.LogInfo("[Bundle] not embedded, using code style");
                    return;
                }
                byte[] data;
                using (Stream s = asm.GetManifestResourceStream(resName))
                using (MemoryStream ms = new MemoryStream()) { s.CopyTo(ms); data = ms.ToArray(); }

                _bundle = AssetBundle.LoadFromMemory(data);
                if (_bundle == null) { Plugin.Log.LogWarning("[Bundle] LoadFromMemory failed, using code style"); return; }

                // Keyed by asset name. If two assets share a name, the last one loaded replaces
                // the earlier one.
                foreach (GameObject p in _bundle.LoadAllAssets<GameObject>())
                    _prefabs[p.name] = p;

                // Unsupported-shader gate: text whose shader the game can't draw =>
                // treat the whole bundle as unavailable, table stays empty.
                foreach (KeyValuePair<string, GameObject> kv in _prefabs)
                {
                    // includeInactive is true so text under disabled child nodes is checked as
                    // well.
                    TMP_Text t = kv.Value.GetComponentInChildren<TMP_Text>(true);
                    if (t != null && t.fontSharedMaterial != null && t.fontSharedMaterial.shader != null
                        && !t.fontSharedMaterial.shader.isSupported)
                    {
                        Plugin.Log.LogWarning("[Bundle] TMP shader unsupported, using code style");
                        // Unload(true) also destroys the loaded prefabs, so the table is cleared
                        // along with it.
                        _bundle.Unload(true);
                        _bundle = null;
                        _prefabs.Clear();
                        return;
                    }
                }
                Plugin.Log.LogInfo("[Bundle] loaded " + _prefabs.Count + " prefabs");
            }
            catch (Exception e)
            {
                // Any exception leaves Available false, and Has then rejects every prefab name.
                _bundle = null;
                Plugin.Log.LogWarning("[Bundle] load error, using code style: " + e.Message);
            }
        }

        public static bool Has(string prefabName) { return Available && _prefabs.ContainsKey(prefabName); }

        /// <summary>A pooled-or-fresh instance of the bundle prefab, already parented to parent.</summary>
        public static BundleInstance Get(string prefabName, Transform parent)
        {
            if (!Has(prefabName)) return null;
            Stack<BundleInstance> pool;
            // Pooled instances whose GameObject was destroyed, or that lost their Number text, are
            // thrown away while popping. A kept one moves under the parent asked for now.
            if (_pool.TryGetValue(prefabName, out pool))
                while (pool.Count > 0)
                {
                    BundleInstance r = pool.Pop();
                    if (r.Go != null && r.Number != null) { r.Go.transform.SetParent(parent); return r; }
                }

            // A fresh instance starts inactive. The caller activates it only after configuring it.
            GameObject go = UnityEngine.Object.Instantiate(_prefabs[prefabName], parent);
            go.name = prefabName;
            go.SetActive(false);
            BundleInstance b = new BundleInstance
            {
                Key = prefabName,
                Go = go,
                Anim = go.GetComponent<Animator>(),
                Number = Child<TMP_Text>(go, "Number"),
                Label = Child<TMP_Text>(go, "Label"),
                Fx = Find(go, "Fx"),
                FxLow = Find(go, "Fx/Low"),
                FxMed = Find(go, "Fx/Medium"),
                FxHigh = Find(go, "Fx/High"),
                Tier2 = Find(go, "Fx/Tier2"),
                Tier3 = Find(go, "Fx/Tier3"),
                Accent = Find(go, "Accent"),
                Rim = Child<Graphic>(go, "Accent/Rim")
            };
            // Fade order is backdrop, fx, accent, icon. A missing node leaves a null slot, which
            // ApplyOpacity skips.
            b.Fade = new CanvasGroup[] { AddGroup(Find(go, "Backdrop")), AddGroup(b.Fx), AddGroup(b.Accent), AddGroup(Find(go, "Icon")) };
            // An instance without a Number text can't show a value, so it is destroyed. The null
            // result sends the caller to the code style.
            if (b.Number == null) UnityEngine.Object.Destroy(go);
            return b.Number == null ? null : b;
        }

        /// <summary>Opacity pass: apply the configured opacity to the instance's CanvasGroup components.</summary>
        public static void ApplyOpacity(BundleInstance b)
        {
            float a = Plugin.EffectOpacity.Value;
            if (b.Fade == null) return;
            foreach (CanvasGroup g in b.Fade)
                if (g != null) g.alpha = a;
        }

        private static CanvasGroup AddGroup(GameObject go)
        {
            if (go == null) return null;
            CanvasGroup g = go.GetComponent<CanvasGroup>();
            if (g == null) g = go.AddComponent<CanvasGroup>();
            // The group is added only to drive alpha. Interaction and raycasts are off, so numbers
            // never catch UI input.
            g.interactable = false;
            g.blocksRaycasts = false;
            return g;
        }

        public static void Release(BundleInstance b)
        {
            // Deactivated first, so idle pooled instances don't render.
            b.Go.SetActive(false);
            Stack<BundleInstance> pool;
            if (!_pool.TryGetValue(b.Key, out pool)) _pool[b.Key] = pool = new Stack<BundleInstance>();
            // The limit is per prefab: 24 idle instances are kept, and the 25th release is
            // destroyed instead.
            if (pool.Count < PoolMax) pool.Push(b);
            else UnityEngine.Object.Destroy(b.Go); // memory discipline: idle extras are destroyed
        }

        // VFX performance ladder by live-entry count: <=40 full, 41-80 grade override, >80 no FX.
        public static void ApplyFx(BundleInstance b, int activeCount, int tier)
        {
            // Example: 30 live entries gives full FX at the configured level; 60 keeps FX on but
            // forces Low; 81 turns all FX off.
            bool fx = Plugin.FxEnabled.Value && activeCount <= 80;
            // Above 40 live entries, Low overrides the configured level, even when that level is
            // High.
            FxLevel lvl = activeCount > 40 ? FxLevel.Low : Plugin.FxLevelSetting.Value;
            Set(b.Fx, fx);
            Set(b.FxLow, fx);
            Set(b.FxMed, fx && lvl >= FxLevel.Medium);
            Set(b.FxHigh, fx && lvl >= FxLevel.High);
            // Tier nodes need Medium or better. Tier 2 shows Tier2 only; tier 3 shows both Tier2
            // and Tier3.
            Set(b.Tier2, fx && lvl >= FxLevel.Medium && tier >= 2);
            Set(b.Tier3, fx && lvl >= FxLevel.Medium && tier >= 3);
        }

        public static void ApplyAccent(BundleInstance b, bool on, Color color)
        {
            Set(b.Accent, on);
            // The rim colour is only written when the accent is on. A hidden accent keeps its
            // previous colour.
            if (on && b.Rim != null) b.Rim.color = color;
        }

        /// <summary>
        /// Checks activeSelf to skip redundant SetActive calls. Null nodes are ignored, so prefabs
        /// may leave out any optional node.
        /// </summary>
        private static void Set(GameObject go, bool v) { if (go != null && go.activeSelf != v) go.SetActive(v); }
        private static GameObject Find(GameObject root, string path)
        { Transform t = root.transform.Find(path); return t != null ? t.gameObject : null; }
        private static T Child<T>(GameObject root, string path) where T : Component
        { Transform t = root.transform.Find(path); return t != null ? t.GetComponent<T>() : null; }
    }
}
