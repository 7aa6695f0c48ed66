/*
 * Checks numbers drawn in code style: the text, font style, size and colour that each kind of hit
 * gets, and how the strong rule uses the window of recent hits. It also covers lifetimes, motion
 * and fading under the engine loop, hiding behind the camera, the cap on live numbers and the
 * reuse of retired ones. Each test advances frames through Host.Frames and reads the TMP_Text of
 * the number that Host.Hit returns.
 */
using System.Linq;
using CaptainCombatDamage;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Hits through the game's patched method, drawn in code style and run by the engine loop.</summary>
public class CodeStyleTests
{
    /// <summary>
    /// Single-bit flags of the same kind as in the bundle tests, OR-ed together to give one hit
    /// several kinds.
    /// </summary>
    private const int Crit = 1 << 2, Resisted = 1 << 19, Dot = 1 << 8, Env = 1 << 9;
    private const int Poison = 1 << 11, Fire = 1 << 12, Lightning = 1 << 14, Frost = 1 << 15;
    private const int Blunt = 1 << 16, Pierce = 1 << 17, Slash = 1 << 18, Spirit = 1 << 23;

    [Fact]
    public void PlainHitArcsFadesRetiresAndIsReused()
    {
        using (Host host = new Host(bundles: false))
        {
            GameObject number = host.Hit(10);
            TMP_Text text = Host.Text(number);
            // A plain 10 is bold text of size 30, in the pale blue that physical-only hits also
            // get.
            Assert.Equal("10", text.text);
            Assert.Equal(FontStyles.Bold, text.fontStyle);
            Assert.Equal(30f, text.fontSize);
            Host.AssertColour(0.78f, 0.86f, 1f, text.color);

            host.Frames(1);
            Vector3 start = number.transform.position;
            float startAlpha = text.color.a;
            // Twelve frames on, the number has risen, drifted sideways and faded; 33 frames after
            // the hit it has retired.
            host.Frames(12);
            Assert.True(number.transform.position.y > start.y);
            Assert.NotEqual(start.x, number.transform.position.x);
            Assert.True(text.color.a < startAlpha);
            host.Frames(20);
            Assert.False(number.activeSelf);

            Plugin.FontScale.Value = 2f;
            // The retired object serves the next hit and takes the new FontScale: 30 × 2 = 60.
            // Type 3 gets the same grey as a DoT with only a physical bit.
            Assert.Same(number, host.Hit(10, type: 3));
            Assert.Equal(60f, text.fontSize);
            Host.AssertColour(0.50f, 0.51f, 0.55f, text.color);
        }
    }

    [Fact]
    public void CritIsLabelledVividAmberBoldItalicAndRimmed()
    {
        using (Host host = new Host(bundles: false))
        {
            // The Resisted bit changes nothing in the crit look: the label sits at 70% size on its
            // own line, and the size is 30 × SpecialScale 1.6 = 48.
            TMP_Text text = Host.Text(host.Hit(150, Crit | Resisted));
            Assert.Equal("<size=70%>CRIT!</size>\n150", text.text);
            Assert.Equal(FontStyles.Bold | FontStyles.Italic, text.fontStyle);
            Assert.Equal(30f * 1.6f, text.fontSize);
            Host.AssertColour(1f, 0.5f, 0f, text.color);
            Assert.Equal(new Color32(255, 232, 41, 255), text.outlineColor);

            Plugin.ShowLabel.Value = false;
            // Type 1 is no crit, so with ShowLabel off the text is the bare number and the outline
            // is the dark one.
            text = Host.Text(host.Hit(150, 1));
            Assert.Equal("150", text.text);
            Assert.Equal(new Color32(20, 10, 10, 255), text.outlineColor);
        }
    }

    [Fact]
    public void HitAtRatioTimesTheRecentMeanIsStrong()
    {
        using (Host host = new Host(bundles: false))
        {
            for (int i = 0; i < 20; i++) Assert.Equal(FontStyles.Bold, Host.Text(host.Hit(10)).fontStyle);
            // With the window's mean at 10, a hit of 20 reaches ratio 2 and is strong: 30 × 1.45 =
            // 43.5, smaller than a crit's 1.6.
            TMP_Text text = Host.Text(host.Hit(20));
            Assert.Equal(FontStyles.Bold | FontStyles.Italic, text.fontStyle);
            Assert.Equal(30f * 1.45f, text.fontSize, 0.001f);
        }
    }

    [Fact]
    public void FlagsPickTheKindInPriorityOrder()
    {
        using (Host host = new Host(bundles: false))
        {
            // DoT picks only elements, spirit first, else its own grey; player and physical bits don't count.
            Host.AssertColour(0.94f, 0.96f, 1f, Host.Text(host.Hit(10, Dot | Spirit | Poison, player: true)).color);
            // Among DoT elements, poison outranks fire and frost, fire outranks frost, and frost
            // outranks lightning.
            Host.AssertColour(0.35f, 0.90f, 0.20f, Host.Text(host.Hit(10, Dot | Poison | Fire | Frost)).color);
            Host.AssertColour(1f, 0.22f, 0.10f, Host.Text(host.Hit(10, Dot | Fire | Frost)).color);
            Host.AssertColour(0.29f, 0.63f, 0.96f, Host.Text(host.Hit(10, Dot | Frost | Lightning)).color);
            Host.AssertColour(0.50f, 0.51f, 0.55f, Host.Text(host.Hit(10, Dot | Pierce)).color);
            // Elsewhere crit, then the player, then elements, then physical types.
            Host.AssertColour(1f, 0.5f, 0f, Host.Text(host.Hit(10, Crit | Lightning, player: true)).color);
            // Outside DoT the element order runs the other way: lightning, frost, fire, poison,
            // spirit, then the physical types.
            Host.AssertColour(1f, 0.25f, 0.2f, Host.Text(host.Hit(10, Lightning | Fire, player: true)).color);
            Host.AssertColour(1f, 0.91f, 0.16f, Host.Text(host.Hit(10, Lightning | Frost | Fire | Poison | Spirit | Pierce)).color);
            Host.AssertColour(0.29f, 0.63f, 0.96f, Host.Text(host.Hit(10, Frost | Fire | Poison | Spirit | Pierce)).color);
            Host.AssertColour(1f, 0.22f, 0.10f, Host.Text(host.Hit(10, Fire | Poison | Spirit | Pierce)).color);
            Host.AssertColour(0.35f, 0.90f, 0.20f, Host.Text(host.Hit(10, Poison | Spirit | Pierce)).color);
            Host.AssertColour(0.94f, 0.96f, 1f, Host.Text(host.Hit(10, Spirit | Pierce | Slash | Blunt)).color);
            Host.AssertColour(0.78f, 0.86f, 1f, Host.Text(host.Hit(10, Pierce | Slash | Blunt)).color);
        }
    }

    [Fact]
    public void NumberBehindTheCameraHidesAndComesBack()
    {
        using (Host host = new Host(bundles: false))
        {
            GameObject number = host.Hit(10);
            // A camera at z = 20 puts the number behind it, at negative depth, which deactivates
            // the number until it is in front again.
            host.CameraObject.transform.position = new Vector3(0f, 0f, 20f);
            host.Frames(1);
            Assert.False(number.activeSelf);
            host.CameraObject.transform.position = Vector3.zero;
            host.Frames(1);
            Assert.True(number.activeSelf);
        }
    }

    [Fact]
    public void PastTheCapOf120TheOldestNumberIsRetired()
    {
        using (Host host = new Host(bundles: false))
        {
            // Player hits are never strong, so all 121 are plain numbers; the 121st finds 120
            // alive and takes over the oldest object, which now reads 121.
            GameObject oldest = host.Hit(1, player: true);
            for (int i = 2; i <= 120; i++) host.Hit(i, player: true);
            host.Hit(121, player: true);
            Assert.Equal(120, host.Live().Count);
            Assert.Equal("121", Host.Text(oldest).text);
            Assert.DoesNotContain(host.Live(), go => Host.Text(go).text == "1");
        }
    }

    [Fact]
    public void DotEnvironmentAndIncomingHitsAreNeverStrongByTheWindow()
    {
        using (Host host = new Host(bundles: false))
        {
            for (int i = 0; i < 20; i++) host.Hit(10);
            // Once the window's mean is 10, a 100 that is DoT, environmental or incoming keeps its
            // own size: DoT 30 × 1.4625 = 43.875, environment 30 × 0.75 = 22.5, incoming the base
            // 30.
            Assert.Equal(30f * 1.4625f, Host.Text(host.Hit(100, Dot)).fontSize, 0.001f);
            Assert.Equal(30f * 0.75f, Host.Text(host.Hit(100, Env)).fontSize, 0.001f);
            Assert.Equal(30f, Host.Text(host.Hit(100, player: true)).fontSize);
            // A strong hit stays out of the window, so the next one like it is strong too.
            Assert.Equal(FontStyles.Bold | FontStyles.Italic, Host.Text(host.Hit(20)).fontStyle);
            Assert.Equal(FontStyles.Bold | FontStyles.Italic, Host.Text(host.Hit(20)).fontStyle);
        }
    }

    [Fact]
    public void LifetimesFollowDurationAndKind()
    {
        using (Host host = new Host(bundles: false))
        {
            // At Duration 2.4 a plain number lives 0.5 × 2.4 / 1.2 = 1.0 s, which the checks at 54
            // and 66 frames bracket; the crit is still shown at 198 frames and gone by 210.
            Plugin.Duration.Value = 2.4f;
            GameObject plain = host.Hit(10), crit = host.Hit(10, Crit);
            host.Frames(54);
            Assert.True(plain.activeSelf);
            host.Frames(12);
            Assert.False(plain.activeSelf);
            host.Frames(132);
            Assert.True(crit.activeSelf);
            host.Frames(12);
            Assert.False(crit.activeSelf);
        }
    }

    [Fact]
    public void WithoutCameraNumbersHoldAndWithoutTemplateNoneShows()
    {
        using (Host host = new Host(bundles: false))
        {
            GameObject number = host.Hit(10);
            host.Frames(1);
            Vector3 held = number.transform.position;
            UnityEngine.Object.Destroy(host.CameraObject.GetComponent<Camera>());
            // With no camera the number neither moves nor retires: 61 frames in, well past the 33
            // that ended a plain number, it is still shown where it was.
            host.Frames(60);
            Assert.True(number.activeSelf);
            Assert.Equal(held.x, number.transform.position.x);

            host.Game.m_worldTextBase = null;
            // Without a template the hit makes no number and returns null, leaving only the held
            // number alive.
            Assert.Null(host.Hit(10));
            Assert.Single(host.Live());
        }
    }
}
