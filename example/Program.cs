using System;
using System.Globalization;
using System.IO;
using CaptainCombatDamage;
using TMPro;
using UnityEngine;

/// <summary>
/// Plays the host's part: builds the game's scene, loads the plug-in as the mod loader does, has the
/// game show each hit read (one a line: type x y z damage hitType player), then prints the live
/// numbers every tenth of a second until none is left.
/// </summary>
internal static class Program
{
    private const float FrameTime = 1f / 60f;
    private static int _frame;

    private static void Main(string[] args)
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        GameObject template = new GameObject("WorldText");
        template.AddComponent<TMP_Text>();
        DamageText game = new GameObject("DamageText").AddComponent<DamageText>();
        game.m_worldTextBase = template;
        game.m_largeFontSize = 20f;
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0) continue;
            Vector3 pos = new Vector3(Float(f[1]), Float(f[2]), Float(f[3]));
            DamageText.instance.ShowText((DamageText.TextType)int.Parse(f[0]), pos, Float(f[4]),
                (Hit.HitType)int.Parse(f[5]), f[6] == "1" || f[6] == "true");
            Frame();
        }
        while (Print(false)) Frame();
    }

    private static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    private static void Frame()
    {
        EngineLoop.Frame(FrameTime);
        if (++_frame % 6 == 0) Print(true);
    }

    /// <summary>Prints each live number when asked; true while any is left.</summary>
    private static bool Print(bool print)
    {
        Transform root = DamageText.instance.transform;
        bool any = false;
        for (int i = 0; i < root.childCount; i++)
        {
            GameObject go = root.GetChild(i).gameObject;
            if (!go.activeSelf) continue;
            any = true;
            if (!print) continue;
            TMP_Text text = go.GetComponent<TMP_Text>();
            string kind = text != null ? "code" : go.name;
            if (text == null) text = go.transform.Find("Number").GetComponent<TMP_Text>();
            Color c = text.color;
            Vector3 p = go.transform.position;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "t={0:0.00}s {1,-12} \"{2}\" colour ({3:0.00}, {4:0.00}, {5:0.00}) size {6:0.0} at ({7:0}, {8:0}) scale {9:0.00} alpha {10:0.00}{11}",
                _frame * FrameTime, kind, text.text.Replace("\n", "\\n"), c.r, c.g, c.b, text.fontSize, p.x, p.y,
                go.transform.localScale.x, c.a, go.transform.localScale.x == 0f ? " hidden" : ""));
        }
        return any;
    }
}
