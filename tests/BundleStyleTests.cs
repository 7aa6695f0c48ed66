/*
 * Checks what a bundle number looks like and how it behaves: which prefab is picked by name, what
 * its Number and Label read, which effect nodes show under the settings and the live count, the
 * rim colour and group opacity, the cap on bundle numbers, and scaling. Each test builds a fresh
 * Host, sets Plugin's static settings, sends hits through Host.Hit with the flag bits below, and
 * inspects the GameObject it returns.
 */
using System.Linq;
using CaptainCombatDamage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Strong and DoT hits through the game's patched method, drawn from the embedded bundle's prefabs.</summary>
public class BundleStyleTests
{
    /// <summary>
    /// Single bits that the tests pass as the hit's type, cast to Hit.HitType where the game's
    /// method is called directly; OR them together to give one hit several kinds.
    /// </summary>
    private const int Crit = 1 << 2, Blocked = 1 << 3, Dot = 1 << 8, Poison = 1 << 11, Blunt = 1 << 16, Pierce = 1 << 17;
    private const int Wet = 1 << 20, Tier2 = 1 << 21, Tier3 = 1 << 22;

    [Fact]
    public void CritComesUpAsAnimatedBundlePrefabAndIsPooled()
    {
        using (Host host = new Host())
        {
            GameObject number = host.Hit(150, Crit);
            Assert.Equal("CD_Crit", number.name);
            Assert.Equal("150", Host.Text(number, "Number").text);
            Assert.True(Host.Shown(number, "Label"));
            Assert.Equal("CRIT!", Host.Text(number, "Label").text);
            // With the default Duration of 1.2 the expected speed is 1 / 1.68 ≈ 0.595.
            Assert.Equal(1f / (1.2f * 1.4f), number.GetComponent<Animator>().speed, 0.001f);

            // After 110 frames the crit has retired by being deactivated rather than destroyed, so
            // the next crit gets the same object back.
            host.Frames(110);
            Assert.False(number.activeSelf);
            Assert.Same(number, host.Hit(150, Crit));

            // A DamageText that comes up while the old one lingers takes the pooled number over.
            host.Frames(110);
            DamageText other = new GameObject("DamageText").AddComponent<DamageText>();
            other.m_worldTextBase = host.Game.m_worldTextBase;
            other.ShowText(0, new Vector3(0f, 0f, 10f), 150, (Hit.HitType)Crit, false);
            // The pooled number is now the new DamageText's first child.
            Assert.Same(number.transform, other.transform.GetChild(0));
            UnityEngine.Object.Destroy(other.gameObject);
        }
    }

    [Fact]
    public void LabelShowsOnStrongHitsAndShowLabelOffTakesTheLabelLessVariant()
    {
        using (Host host = new Host())
        {
            // Twenty hits of 10 give the window a mean of 10, so 20 is exactly StrongHitRatio 2 ×
            // 10 and counts as strong.
            for (int i = 0; i < 20; i++) host.Hit(10);
            GameObject blunt = host.Hit(20, Blunt);
            Assert.Equal("CD_Blunt", blunt.name);
            Assert.Equal("BLUNT", Host.Text(blunt, "Label").text);
            // A DoT hit of 10 isn't strong, so its label stays hidden.
            Assert.False(Host.Shown(host.Hit(10, Dot | Poison), "Label"));

            Plugin.ShowLabel.Value = false;
            blunt = host.Hit(20, Blunt);
            Assert.Equal("CD_Blunt_NoLabel", blunt.name);
            Assert.False(Host.Shown(blunt, "Label"));
            // There is no label-less crit prefab in play: the hit stays CD_Crit and only its Label
            // node is hidden.
            GameObject crit = host.Hit(20, Crit);
            Assert.Equal("CD_Crit", crit.name);
            Assert.False(Host.Shown(crit, "Label"));
        }
    }

    private static bool[] Fx(GameObject number)
    {
        return new[] { "Fx", "Fx/Low", "Fx/Medium", "Fx/High", "Fx/Tier2", "Fx/Tier3" }.Select(n => Host.Shown(number, n)).ToArray();
    }

    [Fact]
    public void FxFollowTheSettingsTierBitsAndLiveCount()
    {
        using (Host host = new Host())
        {
            // At High the root and all three levels show; Tier2 and Tier3 show only when the hit
            // carries those bits.
            Assert.Equal(new[] { true, true, true, true, false, false }, Fx(host.Hit(10, Crit)));
            Assert.Equal(new[] { true, true, true, true, true, false }, Fx(host.Hit(10, Crit | Tier2)));
            Assert.Equal(new[] { true, true, true, true, true, true }, Fx(host.Hit(10, Crit | Tier3)));
            Plugin.FxLevelSetting.Value = FxLevel.Medium;
            // Medium hides only the High node; Low also hides Medium and both tier nodes.
            Assert.Equal(new[] { true, true, true, false, true, true }, Fx(host.Hit(10, Crit | Tier3)));
            Plugin.FxLevelSetting.Value = FxLevel.Low;
            Assert.Equal(new[] { true, true, false, false, false, false }, Fx(host.Hit(10, Crit | Tier3)));
            Plugin.FxEnabled.Value = false;
            Assert.Equal(new bool[6], Fx(host.Hit(10, Crit | Tier3)));

            // Above 40 live numbers Low is forced; above 80 there are no effects.
            Plugin.FxEnabled.Value = true;
            Plugin.FxLevelSetting.Value = FxLevel.High;
            while (host.Live().Count < 41) host.Hit(10, player: true);
            Assert.Equal(new[] { true, true, false, false, false, false }, Fx(host.Hit(10, Crit | Tier3)));
            while (host.Live().Count < 81) host.Hit(10, player: true);
            Assert.Equal(new bool[6], Fx(host.Hit(10, Crit | Tier3)));
        }
    }

    [Fact]
    public void AccentTakesTheRimColourAndEffectOpacityTheGroups()
    {
        using (Host host = new Host())
        {
            Plugin.EffectOpacity.Value = 0.5f;
            // With Wet and Blocked the crit shows its Accent node, and the rim takes the blue that
            // a frost number gets in code style.
            GameObject number = host.Hit(10, Crit | Wet | Blocked);
            Assert.True(Host.Shown(number, "Accent"));
            Host.AssertColour(0.29f, 0.63f, 0.96f, number.transform.Find("Accent/Rim").GetComponent<Graphic>().color);
            // All four groups take EffectOpacity and stop blocking raycasts.
            foreach (string node in new[] { "Backdrop", "Fx", "Accent", "Icon" })
            {
                CanvasGroup group = number.transform.Find(node).GetComponent<CanvasGroup>();
                Assert.Equal(0.5f, group.alpha);
                Assert.False(group.blocksRaycasts);
            }

            Assert.False(Host.Shown(host.Hit(10, Crit), "Accent"));
            // An element with a physical part gets a titanium rim.
            number = host.Hit(10, Dot | Poison | Pierce);
            Host.AssertColour(0.78f, 0.86f, 1f, number.transform.Find("Accent/Rim").GetComponent<Graphic>().color);
        }
    }

    [Fact]
    public void AtMaxBundleCountOnlyStrongHitsEvictTheOldest()
    {
        using (Host host = new Host())
        {
            Plugin.MaxBundleCount.Value = 2;
            GameObject first = host.Hit(10, Dot | Poison), second = host.Hit(10, Dot | Poison);
            // The third DoT hit finds the cap full yet still comes up with text. Since second
            // stays active after the crit below, this non-strong hit evicted nothing.
            Assert.NotNull(Host.Text(host.Hit(10, Dot | Poison)));

            Assert.Equal("CD_Crit", host.Hit(10, Crit).name);
            Assert.False(first.activeSelf);
            Assert.True(second.activeSelf);
        }
    }

    [Fact]
    public void BundleNumberScalesWithBundleScaleAndParksBehindTheCamera()
    {
        using (Host host = new Host())
        {
            Plugin.BundleScale.Value = 2f;
            GameObject number = host.Hit(10, Dot | Poison);
            host.Frames(1);
            Assert.Equal(2f, number.transform.localScale.x, 0.001f);

            host.CameraObject.transform.position = new Vector3(0f, 0f, 20f);
            host.Frames(1);
            // Unlike a code-style number, which is deactivated behind the camera, a bundle number
            // stays active and is shrunk to scale 0.
            Assert.True(number.activeSelf);
            Assert.Equal(0f, number.transform.localScale.x);
        }
    }
}
