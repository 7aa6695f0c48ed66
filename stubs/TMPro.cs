// Stand-in for TextMeshPro's text component, which can't be had here: the members the plug-in and
// the host's part call. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public class TMP_Text : Graphic
    {
        /// <summary>The font's shared material, on the SDF text shader that carries _FaceDilate.</summary>
        private static readonly Material _fontDefault = new Material(new Shader("TextMeshPro/Distance Field", "_FaceDilate"));
        private Material _fontMaterial;

        public string text;
        public float fontSize = 36f;
        public bool richText = true;
        public FontStyles fontStyle;
        public float outlineWidth;
        public Color32 outlineColor;
        public Material fontSharedMaterial = _fontDefault;

        /// <summary>This text's own copy of the shared material, made on first use.</summary>
        public Material fontMaterial
        {
            get
            {
                if (_fontMaterial == null) _fontMaterial = new Material(fontSharedMaterial);
                return _fontMaterial;
            }
        }
    }
}
