using System;
using System.Collections.Generic;
using System.Linq;
using CaptainCombatDamage;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The host's part for one test: the game's scene with the plug-in loaded as the loader does.
/// The window that decides strong hits is static, as in the game, so every test's plain hits are
/// worth 10 and that window only ever holds 10s.
/// </summary>
internal sealed class Host : IDisposable
{
    public readonly GameObject CameraObject = new GameObject("Main Camera");
    public readonly DamageText Game;
    public readonly Plugin Plugin;
    private readonly GameObject _template = new GameObject("WorldText");

    /// <summary>Without bundles, MaxBundleCount 0 leaves every number to the code style.</summary>
    public Host(bool bundles = true)
    {
        // The loader starts the plug-in once a run; each test starts it afresh, so its patch is
        // taken off first.
        new Harmony(Plugin.Id).UnpatchAll(Plugin.Id);
        CameraObject.AddComponent<Camera>();
        _template.AddComponent<TMP_Text>();
        Game = new GameObject("DamageText").AddComponent<DamageText>();
        Game.m_worldTextBase = _template;
        Game.m_largeFontSize = 20f;
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        if (!bundles) Plugin.MaxBundleCount.Value = 0;
        EngineLoop.Frame(0f);
    }

    /// <summary>Has the game show one hit 10 units in front of the camera; returns the number it brought up, if any.</summary>
    public GameObject Hit(float damage, int flags = 0, int type = 0, bool player = false)
    {
        List<GameObject> before = Live();
        Game.ShowText((DamageText.TextType)type, new Vector3(0f, 0f, 10f), damage, (Hit.HitType)flags, player);
        return Live().Except(before).SingleOrDefault();
    }

    public static TMP_Text Text(GameObject number) { return number.GetComponent<TMP_Text>(); }
    public static TMP_Text Text(GameObject number, string node) { return number.transform.Find(node).GetComponent<TMP_Text>(); }
    public static bool Shown(GameObject number, string node) { return number.transform.Find(node).gameObject.activeSelf; }

    /// <summary>The active numbers under DamageText.</summary>
    public List<GameObject> Live()
    {
        List<GameObject> live = new List<GameObject>();
        for (int i = 0; i < Game.transform.childCount; i++)
            if (Game.transform.GetChild(i).gameObject.activeSelf) live.Add(Game.transform.GetChild(i).gameObject);
        return live;
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame(1f / 60f);
    }

    public static void AssertColour(float r, float g, float b, Color c)
    {
        Assert.Equal(r, c.r, 0.01f);
        Assert.Equal(g, c.g, 0.01f);
        Assert.Equal(b, c.b, 0.01f);
    }

    public void Dispose()
    {
        foreach (GameObject go in new[] { CameraObject, Game.gameObject, Plugin.gameObject, _template }) UnityEngine.Object.Destroy(go);
    }
}
