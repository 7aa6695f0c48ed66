using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CaptainCombatDamage
{
    /// <summary>
    /// Pooled, purely visual combat text: crit scatter (fountain arc + gravity overtake +
    /// random drift), damage-type colours, crit pop-scale and fade timing.
    /// Damage logic is never touched — DamageText float payloads only.
    /// </summary>
    internal class CombatTextManager : MonoBehaviour
    {
        /// <summary>
        /// One manager component, added to the DamageText object on the first Show.
        /// </summary>
        private static CombatTextManager _inst;

        // Label colours from the design spec (hit-type readability + element identity).
        private static readonly Color Gold = new Color(1.00f, 0.91f, 0.16f, 1f);    // lightning / resisted rim
        private static readonly Color Titanium = new Color(0.78f, 0.86f, 1.00f, 1f); // blunt/pierce/slash
        private static readonly Color Amber = new Color(1.00f, 0.50f, 0.00f, 1f);    // crit
        private static readonly Color Green = new Color(0.35f, 0.90f, 0.20f, 1f);    // poison
        private static readonly Color Red = new Color(1.00f, 0.22f, 0.10f, 1f);      // fire
        private static readonly Color Ice = new Color(0.29f, 0.63f, 0.96f, 1f);      // frost
        private static readonly Color Soul = new Color(0.94f, 0.96f, 1f, 1f);        // spirit
        private static readonly Color Grey = new Color(0.50f, 0.51f, 0.55f, 1f);     // normal/DoT tint

        // ---- v0.1.24 strong-hit (scene "stands out") state ----
        private static int _camFrame = -1;
        /// <summary>
        /// Rolling window of the last 20 non-strong hit values. Its mean is the baseline for
        /// "strong".
        /// </summary>
        private static readonly Queue<float> _recent = new Queue<float>();

        private enum Kind
        {
            Normal, Crit, Poison, Fire, Frost, Lightning, Blunt, Pierce, Slash, Dot, Player, Spirit
        }

        // Label text per kind (exact spec strings; Blunt/Pierce/Slash use discrete labels, not heat).
        private class KindInfo
        {
            public readonly string Prefab;        // bundle prefab with the element label (CD_<Kind>)
            public readonly string PrefabNoLabel; // label-less variant (CD_<Kind>_NoLabel), null = use Prefab
            public readonly string Label;         // label under the number (null = numbers only)
            public readonly int LabelPct;
            public readonly Color Color;          // hit/text colour
            public KindInfo(string prefab, string noLabel, string label, int pct, Color color)
            {
                // When no label-less variant is given, PrefabNoLabel falls back to the labelled
                // prefab.
                Prefab = prefab; PrefabNoLabel = noLabel ?? prefab; Label = label; LabelPct = pct; Color = color;
            }
        }

        /// <summary>
        /// Indexed by (int)Kind, so the order must match the Kind enum exactly.
        /// </summary>
        private static readonly KindInfo[] Infos = new KindInfo[]
        {
            new KindInfo(null, null, null, 0, Color.white),
            new KindInfo("CD_Crit", null, "CRIT!", 70, Amber),
            new KindInfo("CD_Poison", null, "POISON", 60, Green),
            new KindInfo("CD_Fire", null, "FIRE", 60, Red),
            new KindInfo("CD_Ice", null, "ICE", 60, Ice),
            new KindInfo("CD_Lightning", null, "LIGHTNING", 60, Gold),
            new KindInfo("CD_Blunt", "CD_Blunt_NoLabel", "BLUNT", 60, Titanium),
            new KindInfo("CD_Pierce", "CD_Pierce_NoLabel", "PIERCE", 60, Titanium),
            new KindInfo("CD_Slash", "CD_Slash_NoLabel", "SLASH", 60, Titanium),
            new KindInfo("CD_Dot", null, "DoT", 60, Grey),
            new KindInfo(null, null, null, 0, new Color(1f, 0.25f, 0.2f, 1f)), // player: numbers only, no bundle
            new KindInfo("CD_Spirit", null, "SPIRIT", 60, Soul)
        };

        private class Entry
        {
            public GameObject Go;
            public TMP_Text Text;
            public Vector3 World;
            public Vector2 Drift;     // screen px offset target at t=1 (right/left+up arc)
            public float Phase;       // animation phase for sin wobble
            public float Timer;
            public float Duration;
            public Kind Kind;
            public Color Color;
            public BundleInstance Inst;   // non-null when the bundle style backs this entry
            public bool Strong;           // scene strong-hit style
            public bool IsDot;            // lowered anchor (0.7 height / lift)
            public float DistScale = 1f;  // camera-distance size compensation (v0.1.26)
        }

        private readonly List<Entry> _active = new List<Entry>();
        private readonly Stack<Entry> _pool = new Stack<Entry>();
        private int _bundleCount;

        /// <summary>Entry point from the Harmony patch: builds and animates one floating number.
        /// flags use the real Hit.HitType enum values (passed as ints to avoid an assembly reference).</summary>
        public static void Show(Vector3 pos, string text, float value, int flags, int baseType, bool targetIsPlayer)
        {
            DamageText dt = DamageText.instance;
            // Without the DamageText instance or its text template, no number is shown.
            if (dt == null || dt.m_worldTextBase == null) return;
            if (_inst == null)
                _inst = dt.gameObject.AddComponent<CombatTextManager>(); // persists with DamageText instance
            _inst.Spawn(dt, pos, text, value, flags, baseType, targetIsPlayer);
        }

        private static Camera _cam;
        private static Camera Cam()
        {
            // The camera is looked up once per frame and shared by LateUpdate and every Anchor
            // call in that frame.
            if (_camFrame != Time.frameCount)
            {
                _cam = Utils.GetMainCamera();
                _camFrame = Time.frameCount;
            }
            return _cam;
        }

        private static bool IsStrong(int flags, float value, bool dotOrEnv, bool targetIsPlayer)
        {
            // Flags 1, 2 and 4 (crit) are always strong. They are checked before any value test
            // and never enter the window.
            if ((flags & (1 | 2 | 4)) != 0) return true;
            if (dotOrEnv || targetIsPlayer || value <= 0f) return false; // incoming never "strong"; drowning excluded
            // Needs at least 5 samples. Example: window mean 40 with StrongHitRatio 2 makes hits
            // of 80 or more strong.
            bool strong = _recent.Count >= 5 && value >= (_recentSum / _recent.Count) * Plugin.StrongHitRatio.Value;
            // Strong hits stay out of the window, so a burst of big hits doesn't raise the
            // baseline.
            if (!strong)
            {
                _recent.Enqueue(value);
                _recentSum += value;
                // The window is capped at 20 values, and _recentSum always equals the sum of the
                // queued values.
                if (_recent.Count > 20) _recentSum -= _recent.Dequeue();
            }
            return strong;
        }

        private static float _recentSum;

        // Shared anchor + size compensation (shared bundle + code style positioning layer).
        private static Vector3 Anchor(Vector3 pos, out float distScale, float heightMul)
        {
            Camera cam = Cam();
            // Without a camera, distance is taken as 10, which gives a scale of 1.
            float dist = cam != null ? Vector3.Distance(cam.transform.position, pos) : 10f;
            // Example: distance 12 or less gives 1; distance 24 gives 0.5; from about 26.7 onward
            // the scale stays at 0.45.
            distScale = Mathf.Clamp(12f / Mathf.Max(dist, 1f), 0.45f, 1f);
            // Random jitter of up to 0.3 units, so hits at the same point don't stack exactly on
            // top of each other.
            return pos + Vector3.up * (Plugin.HeightOffset.Value * heightMul)
                       + UnityEngine.Random.insideUnitSphere * 0.3f;
        }

        private static Kind PickKind(int flags, bool targetIsPlayer)
        {
            // With bit 256 (DoT), only element kinds are picked, else Dot, and crit, player and
            // physical bits are ignored. The first matching check wins.
            if ((flags & (1 << 8)) != 0)
            {
                // 256: only element kinds, or Dot, are picked here
                if ((flags & (1 << 23)) != 0) return Kind.Spirit;    // 8388608 Spirit
                if ((flags & (1 << 11)) != 0) return Kind.Poison;    // 2048 Poison
                if ((flags & (1 << 12)) != 0) return Kind.Fire;      // 4096 Fire
                if ((flags & (1 << 15)) != 0) return Kind.Frost;     // 32768 Frost
                return Kind.Dot;
            }
            // Priority outside DoT is crit, then player-targeted, then elements, then physical
            // types.
            if ((flags & (1 << 0 | 1 << 1 | 1 << 2)) != 0) return Kind.Crit; // 7 critical damage
            if (targetIsPlayer) return Kind.Player;                 // player's own damage taken
            if ((flags & (1 << 14)) != 0) return Kind.Lightning;    // 16384 Lightning
            if ((flags & (1 << 15)) != 0) return Kind.Frost;        // 32768 Frost
            if ((flags & (1 << 12)) != 0) return Kind.Fire;         // 4096 Fire
            if ((flags & (1 << 11)) != 0) return Kind.Poison;       // 2048 Poison
            if ((flags & (1 << 23)) != 0) return Kind.Spirit;       // 8388608 Spirit
            if ((flags & (1 << 17)) != 0) return Kind.Pierce;       // 131072 Pierce
            if ((flags & (1 << 18)) != 0) return Kind.Slash;        // 262144 Slash
            if ((flags & (1 << 16)) != 0) return Kind.Blunt;        // 65536 Blunt
            return Kind.Normal;
        }

        // Base colours per spec; engine base types tint normals in our own palette.
        private static Color ColorOf(Kind kind, int baseType)
        {
            if (kind != Kind.Normal) return Infos[(int)kind].Color;
            if (baseType == 1 || baseType == 3) return Grey;        // base types 1 and 3 use grey
            return Titanium;                                        // all other base types
        }

        /// <summary>v0.1.25 accent policy: never on ordinary damage; resisted/wet/blocked/parried/weak
        /// get one, as do element kinds with a physical component.</summary>
        private static bool RimFor(Kind kind, int flags, out Color rim)
        {
            rim = Color.white;
            // The first matching flag decides the colour: resisted beats wet, wet beats blocked,
            // and so on.
            if ((flags & (1 << 19)) != 0) { rim = Gold; return true; }                 // 524288 Resisted
            if ((flags & (1 << 20)) != 0) { rim = Ice; return true; }                  // 1048576 Wet
            if ((flags & (1 << 3)) != 0) { rim = Red; return true; }                   // 8 Blocked
            if ((flags & (1 << 4)) != 0) { rim = Green; return true; }                 // 16 Parried
            if ((flags & (1 << 5)) != 0) { rim = Soul; return true; }                  // 32 Weak (DamageModifier)
            if ((kind == Kind.Lightning || kind == Kind.Frost || kind == Kind.Fire
                 || kind == Kind.Poison || kind == Kind.Spirit) && (flags & (1 << 16 | 1 << 17 | 1 << 18)) != 0)
            { rim = Titanium; return true; }                                           // element + blunt/pierce/slash
            return false;
        }

        private static string BuildText(Kind kind, string number, bool label)
        {
            KindInfo info = Infos[(int)kind];
            if (!label || info.Label == null) return number;
            // Example: Crit with "123" gives "<size=70%>CRIT!</size>\n123". This needs richText
            // enabled on the text.
            return "<size=" + info.LabelPct + "%>" + info.Label + "</size>\n" + number;
        }

        private static float DurationFor(Kind k)
        {
            float d = Plugin.Duration.Value;
            // Example: with Duration 1.0, a crit lasts 1.4 s and an element or DoT kind lasts 1.1
            // s.
            if (k == Kind.Crit) return d * 1.4f;
            if (k == Kind.Poison || k == Kind.Fire || k == Kind.Frost || k == Kind.Dot || k == Kind.Spirit) return d * 1.1f;
            return d;
        }

        // ---------------------------------------------------------------- lifecycle

        private void Retire(int i)
        {
            Entry e = _active[i];
            _active.RemoveAt(i);
            // _bundleCount must drop here to stay in step with the increment in
            // TrySpawnBundleCore.
            if (e.Inst != null) { _bundleCount--; BundleStyle.Release(e.Inst); }
            else { e.Go.SetActive(false); _pool.Push(e); }
        }

        private bool EvictOldestBundle()
        {
            // _active is appended in spawn order, so the first bundle-backed entry is the oldest
            // one.
            for (int i = 0; i < _active.Count; i++)
                if (_active[i].Inst != null) { Retire(i); return true; }
            return false;
        }

        private void Spawn(DamageText dt, Vector3 pos, string text, float value, int flags, int baseType, bool targetIsPlayer)
        {
            // Entries are appended, so index 0 is always the oldest live entry.
            if (_active.Count >= 120) Retire(0); // hard cap: drop the oldest

            Kind kind = PickKind(flags, targetIsPlayer);
            bool dot = (flags & (1 << 8)) != 0;                            // lowered anchor
            // envDot also covers bit 512, while only bit 256 lowers the anchor.
            bool envDot = dot || (flags & (1 << 9)) != 0;                  // DoT/environmental (drowning...)
            bool strong = IsStrong(flags, value, envDot, targetIsPlayer);

            // v0.1.33: strong damage always claims the bundle (evicting the oldest if the cap is
            // reached); DoT kinds take the bundle only when the live bundle count has room.
            if ((strong || dot) && TrySpawnBundle(dt, kind, pos, text, flags, strong, dot))
                return;

            Entry e = null;
            try
            {
                e = _pool.Count > 0 ? _pool.Pop() : Create(dt);
                e.Go.SetActive(true);
                // Plain numbers drop the element kind unless player-targeted, strong or DoT.
                e.Kind = (kind == Kind.Player || strong || envDot) ? kind : Kind.Normal;
                e.Inst = null;
                e.Strong = strong;
                e.IsDot = dot;

                // Example: m_largeFontSize 20 with FontScale 1 gives 30. Strong non-crit gives
                // 43.5, bit-256 DoT gives 43.875, and bit-512-only gives 22.5.
                float size = dt.m_largeFontSize * 1.5f * Plugin.FontScale.Value;
                if (strong) size *= kind == Kind.Crit ? Plugin.SpecialScale.Value : 1.45f;
                else if (envDot) size *= dot ? 1.4625f : 0.75f;

                Color col = ColorOf(kind, baseType);
                e.World = Anchor(pos, out e.DistScale, dot ? 0.7f : 1f);
                e.Timer = 0f;
                // Plain numbers are short-lived. Example: Duration 1.2 gives 0.5 s.
                e.Duration = strong ? DurationFor(kind) : 0.5f * Plugin.Duration.Value / 1.2f;
                e.Phase = UnityEngine.Random.value * 6.28f;
                e.Drift = NewDrift(strong);

                e.Color = strong ? Vivid(col) : col;
                e.Text.text = strong ? BuildText(kind, text, Plugin.ShowLabel.Value) : text;
                e.Text.richText = true;
                e.Text.fontStyle = strong ? FontStyles.Bold | FontStyles.Italic : FontStyles.Bold;
                // Thin dark outline; strong numbers with an accent take the rim colour instead.
                Color32 outline = new Color32(20, 10, 10, 255);
                float outlineW = strong ? 0.42f : 0.34f;
                Color rim;
                if (strong && RimFor(kind, flags, out rim))
                {
                    outline = rim;
                    // With a rim colour, the outline is drawn thinner than the default strong
                    // outline of 0.42.
                    outlineW = 0.32f;
                }
                ApplyOutline(e.Text, outline, outlineW);
                e.Text.color = e.Color;
                e.Text.fontSize = size;
                _active.Add(e);
            }
            catch (Exception ex)
            {
                Guard.Error("Spawn", ex);
                // If Create threw, e is still null and there is nothing to recycle.
                if (e != null && e.Go != null) { e.Go.SetActive(false); _pool.Push(e); } // scrap the half-built entry
            }
        }

        // Per-text guards (graceful degradation): TMP may lack these for this font/shader — fall back for the session.
        private static bool _noOutline, _noDilate;
        private static void ApplyOutline(TMP_Text t, Color32 color, float width)
        {
            if (_noOutline) return;
            // The first failure turns outlines off for every later number this session.
            try { t.outlineWidth = width; t.outlineColor = color; }
            catch (Exception) { _noOutline = true; Plugin.Log.LogInfo("[Outline] not supported by this font; using bold numbers only"); }
        }

        private static void Thicken(TMP_Text t, float dilate)
        {
            if (_noDilate) return;
            try
            {
                Material m = t.fontMaterial; // per-instance copy
                // A missing _FaceDilate property also turns dilation off for the rest of the
                // session.
                if (m != null && m.HasProperty("_FaceDilate")) m.SetFloat("_FaceDilate", dilate);
                else { _noDilate = true; Plugin.Log.LogInfo("[Thicken] face dilate not available; using bold only"); }
            }
            catch (Exception) { _noDilate = true; Plugin.Log.LogInfo("[Thicken] face dilate not supported; using bold only"); }
        }

        private const float PlainAlpha = 1f;

        // Bundle-style spawn. Returns false to let the code style handle it (bundle missing, throttled,
        // or the instance is unusable mid-build — the instance is returned to the bundle pool).
        private bool TrySpawnBundle(DamageText dt, Kind kind, Vector3 pos, string text, int flags, bool strong, bool isDot)
        {
            BundleInstance used = null;
            // used is passed by ref so the catch can return an instance that was taken from the
            // pool before the throw.
            try { return TrySpawnBundleCore(dt, kind, pos, text, flags, strong, isDot, ref used); }
            catch (Exception ex)
            {
                Guard.Error("TrySpawnBundle", ex);
                if (used != null) BundleStyle.Release(used); // scrap the half-built bundle instance
                return false;
            }
        }

        private bool TrySpawnBundleCore(DamageText dt, Kind kind, Vector3 pos, string text, int flags, bool strong, bool isDot, ref BundleInstance used)
        {
            KindInfo info = Infos[(int)kind];
            // With labels off, kinds that have one use their label-less prefab.
            string prefab = Plugin.ShowLabel.Value ? info.Prefab : info.PrefabNoLabel;
            // Kinds with no prefab (Normal, Player) never use the bundle.
            if (prefab == null || !BundleStyle.Has(prefab)) return false;
            // At the cap, only strong hits may evict. EvictOldestBundle fails when no bundle entry
            // is live, for example when MaxBundleCount is 0.
            if (_bundleCount >= Plugin.MaxBundleCount.Value)
                if (!(strong && EvictOldestBundle())) return false; // strong damage claims a slot by eviction
            BundleInstance b = BundleStyle.Get(prefab, dt.transform);
            if (b == null) return false;
            used = b; // in-flight tracker: cleanup still returns it if the build below throws

            // Text stays null for bundle entries. LateUpdate takes the Inst branch and never
            // touches it.
            Entry e = new Entry { Kind = kind, Inst = b, Go = b.Go, Strong = strong, IsDot = isDot };
            e.World = Anchor(pos, out e.DistScale, isDot ? 0.7f : 1f);
            e.Duration = DurationFor(kind);
            e.Phase = UnityEngine.Random.value * 6.28f;
            e.Drift = NewDrift(strong);

            b.Number.text = text;
            if (b.Label != null)
            {
                bool showLabel = strong && Plugin.ShowLabel.Value && info.Label != null;
                b.Label.gameObject.SetActive(showLabel);
                if (showLabel) b.Label.text = info.Label;
            }
            Color rim;
            BundleStyle.ApplyAccent(b, RimFor(kind, flags, out rim), rim);

            // Bit 22 gives tier 3; otherwise bit 21 gives tier 2; otherwise 0.
            int tier = (flags & (1 << 22)) != 0 ? 3 : (flags & (1 << 21)) != 0 ? 2 : 0;
            // The count passed in is taken before this entry is added.
            BundleStyle.ApplyFx(b, _active.Count, tier);
            BundleStyle.ApplyOpacity(b);
            b.Go.SetActive(true);
            // A speed of 1/Duration stretches a 1-second clip over the entry's lifetime. Example:
            // Duration 1.4 gives a speed of about 0.71.
            if (b.Anim != null) { b.Anim.speed = 1f / e.Duration; b.Anim.Play(0, 0, 0f); }
            _bundleCount++;
            _active.Add(e);
            // Cleared so the caller's catch doesn't release an instance that _active now owns.
            used = null; // built OK — the entry owns it now
            return true;
        }

        private static Entry Create(DamageText dt)
        {
            GameObject go = UnityEngine.Object.Instantiate(dt.m_worldTextBase, dt.transform);
            go.SetActive(true);
            Entry e = new Entry { Go = go, Text = go.GetComponent<TMP_Text>() };
            // Applied once at creation. Pooled entries keep their dilation when reused.
            Thicken(e.Text, 0.3f); // mild face dilation for every number
            return e;
        }

        // Slightly saturated, full-brightness copy for the code-style strong numbers.
        private static Color Vivid(Color c)
        {
            Color.RGBToHSV(c, out float h, out float s, out float v);
            // Keeps the hue and forces full brightness. Example: saturation 0.5 becomes 0.7, and
            // 0.8 or more is capped at 1.
            return Color.HSVToRGB(h, Mathf.Min(1f, s * 1.3f + 0.05f), 1f);
        }

        private static Vector2 NewDrift(bool strong)
        {
            // v0.1.35: single-value random spread, both heights extended (random reach up to ~1.6x).
            float side = UnityEngine.Random.value < 0.5f ? -1f : 1f;
            float scatter = Plugin.ScatterWidth.Value;
            // With ScatterWidth 1, strong numbers reach 110 to 260 px sideways and plain numbers
            // reach 59 to 332 px.
            float x = side * (strong ? UnityEngine.Random.Range(110f, 260f) : UnityEngine.Random.Range(59f, 332f)) * scatter;
            float h = strong ? UnityEngine.Random.Range(50f, 80f) : UnityEngine.Random.Range(10f, 33f);
            return new Vector2(x, h);
        }

        /// <summary>Normalized fountain: rises to about 1 near u=0.45, then gravity overtakes and
        /// pulls it back below the start by u=1.</summary>
        private static float Fountain(float u)
        {
            // f(0.45) is about 0.998 and f(1) is -0.5, so the number ends half the drift height
            // below its start.
            return 4.44f * u - 4.94f * u * u;
        }

        /// <summary>Per-kind motion. offset = screen-px offset at t. Strong numbers use the fountain;
        /// kinds without a dedicated pattern use the normal drift arc.</summary>
        private static void Motion(Entry e, float t, out Vector2 offset, out float scale)
        {
            scale = 1f;
            if (e.Strong)
            {
                // Pops from 0.4 to 1.3 over the first 10% of life, then settles to 1 by 20%.
                scale = t < 0.1f ? Mathf.Lerp(0.4f, 1.3f, t / 0.1f) : Mathf.Lerp(1.3f, 1f, Mathf.Clamp01((t - 0.1f) / 0.1f));
                // The arc finishes at t = 0.55. After that u stays at 1, so the number holds its
                // end position while it fades.
                float u = Mathf.Clamp01(t / 0.55f);
                // x grows with u squared, so the sideways motion speeds up as the arc goes on.
                offset = new Vector2(e.Drift.x * u * u, e.Drift.y * Fountain(u) + 10f);
                return;
            }
            switch (e.Kind)
            {
                case Kind.Poison: // wavy float-up: sine sway
                    offset = new Vector2(Mathf.Sin(e.Phase + t * 9f) * 10f, 10.5f + 45f * t);
                    return;
                case Kind.Fire: // flicker: rapid shake, fast rise, slight swell
                    offset = new Vector2(Mathf.Sin(e.Phase + t * 40f) * 4f, 7f + 90f * t);
                    scale = 1f + Mathf.Sin(e.Phase + t * 30f) * 0.06f;
                    return;
                case Kind.Frost: // slow rise, "liquid spread" (size 1.25 -> 0.9), no drift
                    // Shrinks over the first third of life, then holds at 0.9.
                    scale = Mathf.Lerp(1.25f, 0.9f, Mathf.Clamp01(t * 3f));
                    offset = new Vector2(0f, 14f + 12f * t);
                    return;
                case Kind.Spirit: // wavy float-up (amplitude 7)
                    offset = new Vector2(Mathf.Sin(e.Phase + t * 5f) * 7f, 12f + 38f * t);
                    return;
                case Kind.Blunt: // pop+bounce scale; short horizontal shake then up
                    scale = t < 0.12f ? Mathf.Lerp(1.6f, 1f, t / 0.12f) : 1f;
                    // The shake amplitude decays to zero by t = 0.2.
                    offset = new Vector2(t < 0.2f ? Mathf.Sin(t * 120f) * 5f * (1f - t / 0.2f) : 0f, 20f + 25f * t);
                    return;
                case Kind.Pierce: // one-way horizontal dash then rise
                    // Starts 90 px on the side opposite the drift and reaches centre by t = 0.12.
                    offset = new Vector2(Mathf.Lerp(-90f * Mathf.Sign(e.Drift.x), 0f, Mathf.Clamp01(t / 0.12f)), 22f + 25f * t);
                    return;
                case Kind.Slash: // arc sweep (alternating side per entry via drift sign)
                {
                    // The sweep completes at t of about 0.45.
                    float theta = Mathf.Lerp(-1.1f, 1.1f, Mathf.Clamp01(t * 2.2f)) * Mathf.Sign(e.Drift.x);
                    offset = new Vector2(Mathf.Sin(theta) * 55f, Mathf.Cos(theta) * 25f + 20f + 20f * t);
                    return;
                }
                case Kind.Lightning: // snapped jitter (quantized to 14 steps), pop, rise
                    // Gives 14 discrete jitter positions over the whole lifetime.
                    float snap = Mathf.Floor(t * 14f);
                    offset = new Vector2(Mathf.Sin(e.Phase + snap * 2.3f) * 16f, 20f + 40f * t);
                    scale = t < 0.12f ? Mathf.Lerp(1.4f, 1f, t / 0.12f) : 1f;
                    return;
                case Kind.Dot: // slow continuous rise so DoT ticks stack
                    offset = new Vector2(0f, 10.5f + 40f * t);
                    return;
                default:
                    // Plain numbers spread the fountain over their whole life, with x moving
                    // linearly.
                    offset = new Vector2(e.Drift.x * t, e.Drift.y * Fountain(t) + 10f);
                    return;
            }
        }

        private void LateUpdate()
        {
            Camera cam = Cam();
            // Without a camera no timers advance, so every entry freezes until a camera exists.
            if (cam == null) return;
            float dt = Time.deltaTime;
            float lift = Plugin.ScreenLift.Value;
            float fs = Plugin.FontScale.Value;               // live-read: global size
            float bs = Plugin.BundleScale.Value;             // bundle node scale
            // Iterates in reverse because Retire removes at index i.
            for (int i = _active.Count - 1; i >= 0; i--)
            {
                Entry e = _active[i];
                e.Timer += dt;
                float t = e.Timer / e.Duration;
                if (t >= 1f) { Retire(i); continue; }

                Vector3 screen = Utils.WorldToScreenPointScaled(cam, e.World);
                // Bundle instances stay active while behind the camera, so their animator keeps
                // playing. Plain texts are simply hidden.
                if (screen.z < 0f)
                {
                    if (e.Inst != null) e.Go.transform.localScale = Vector3.zero; // behind the camera: park it
                    else e.Go.SetActive(false);
                    continue;
                }

                Vector2 dOffset;
                float scale;
                Motion(e, t, out dOffset, out scale);
                // The DoT lift uses the same 0.7 factor as its anchor height.
                e.Go.transform.position = screen + (Vector3)(dOffset + new Vector2(0f, lift * (e.IsDot ? 0.7f : 1f)));

                if (e.Inst != null)
                {
                    // v0.1.34: bundle numbers get their own readable size cap per kind.
                    float cap = e.Kind == Kind.Crit ? 1.05f : e.Kind == Kind.Frost ? 1.1f : e.Kind == Kind.Lightning ? 1.15f : 1.3f;
                    // Distance compensation and BundleScale apply only to bundle entries. Plain
                    // numbers use the motion scale alone.
                    e.Go.transform.localScale = Vector3.one * (Mathf.Min(scale, cap) * fs * bs * e.DistScale); // bundle's own animator drives the base
                    continue;
                }

                // Reactivates plain numbers that were hidden while behind the camera.
                e.Go.SetActive(true);
                e.Go.transform.localScale = Vector3.one * scale;
                Color c = e.Color;
                if (e.Strong)
                {
                    // At t = 0.5, alpha is about 0.98 here versus 0.94 for plain numbers, so
                    // strong numbers hold longer before fading.
                    c.a = 1f - Mathf.Pow(t, 6f);
                }
                else
                {
                    c.a = PlainAlpha * (1f - Mathf.Pow(t, 4f));
                }
                e.Text.color = c;
            }
        }
    }
}
