// Stand-in for the game, which can't be had here: the damage-text object and the types the
// plug-in reads, as it uses them. The host's part builds the scene around them.
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class DamageText : MonoBehaviour
{
    /// <summary>The base text type; its values travel as ints, so none is named here.</summary>
    public enum TextType
    {
    }

    public static DamageText instance;

    public GameObject m_worldTextBase;
    public float m_largeFontSize = 20f;

    private void Awake() { instance = this; }

    /// <summary>Shows one hit's number: the game's own plain copy of the text template.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)] // kept whole, so a patch on it always runs
    public void ShowText(TextType type, Vector3 pos, float dmg, Hit.HitType hitType, bool player)
    {
        GameObject go = Instantiate(m_worldTextBase, transform);
        go.GetComponent<TMP_Text>().text = dmg.ToString("0");
    }
}

public class Hit
{
    /// <summary>The hit's flags; they travel as ints, so none is named here.</summary>
    [Flags]
    public enum HitType
    {
    }
}

public static class Utils
{
    public static Camera GetMainCamera() { return Camera.main; }

    /// <summary>The screen point at the game's UI scale, which is 1 here.</summary>
    public static Vector3 WorldToScreenPointScaled(Camera camera, Vector3 world) { return camera.WorldToScreenPoint(world); }
}
