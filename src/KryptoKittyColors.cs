/*
 * Serialized lists that map names to colors and textures and back. Each lookup scans its list in
 * order and returns the first match; with no match it falls back to white, the empty string or
 * KittyDefaultTexture.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class KryptoKittyColors : MonoBehaviour
{
    [System.Serializable]
    public partial class KittyColorInformation
    {
        public string Name;
        public Color Color;

        /// <summary>
        /// New entries start opaque white instead of the all-zero default Color.
        /// </summary>
        public KittyColorInformation()
        {
            Color = new Color(1f, 1f, 1f, 1f);
        }
    }

    [System.Serializable]
    public class KittyTextureInformation
    {
        public string Name;
        public Texture Texture;
    }

    public Texture KittyDefaultTexture;

    public List<KittyColorInformation> KittyColors;
    public List<KittyTextureInformation> KittyTextures;

    public Color GetColorFromName(string colorName)
    {
        foreach (KittyColorInformation kCol in KittyColors)
        {
            if (kCol.Name == colorName)
            {
                return kCol.Color;
            }
        }

        return Color.white;
    }

    public string GetNameFromColor(Color col)
    {
        foreach (KittyColorInformation kCol in KittyColors)
        {
            // Compares with Color's == operator, so when two entries share a color the earlier
            // name wins.
            if (kCol.Color == col)
            {
                return kCol.Name;
            }
        }

        return string.Empty;
    }

    public Texture GetTextureFromName(string textureName)
    {
        foreach (KittyTextureInformation kCol in KittyTextures)
        {
            if (kCol.Name == textureName)
            {
                return kCol.Texture;
            }
        }

        return KittyDefaultTexture;
    }

    public string GetNameFromTexture(Texture tex)
    {
        foreach (KittyTextureInformation kCol in KittyTextures)
        {
            // Textures match by object identity, so only the exact texture instance listed here is
            // found.
            if (kCol.Texture == tex)
            {
                return kCol.Name;
            }
        }

        return string.Empty;
    }
}
