/*
 * Builds the stage's textures and materials at runtime. Normal maps are baked from height
 * functions, colour textures from paint functions, and painted images are read from the plugin
 * folder. CreateMaterials turns a palette into one material per index, choosing shader, textures
 * and parameters by index, and swaps in canopy or mountain shaders from a lazily opened asset
 * bundle for some ranges. WindMaterial builds a soft round sprite material for updrafts. Every
 * texture and material created is appended to the caller's owned list, including materials that
 * are later replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;

namespace WetlandRooftops
{
    static class StageArt
    {
        /// <summary>
        /// Opened on the first ArtShader call and reused afterwards; Unity's null check also
        /// reopens it if the bundle object has been destroyed.
        /// </summary>
        static AssetBundle artBundle;

        /// <summary>
        /// Loads a shader by asset path, opening the bundle file on first use. It throws rather
        /// than returning null when the bundle cannot be opened, the shader is absent, or the
        /// shader is not supported on the current GPU, so callers get either a usable shader or an
        /// exception.
        /// </summary>
        internal static Shader ArtShader(string path)
        {
            if (!artBundle) artBundle = AssetBundle.LoadFromFile(Path.Combine(Plugin.Folder, "wetlandrooftops.art"));
            if (!artBundle) throw new Exception("Wetland Rooftops art bundle missing or invalid");
            var shader = artBundle.LoadAsset<Shader>(path);
            if (!shader || !shader.isSupported) throw new Exception("Wetland Rooftops shader unsupported: " + path);
            return shader;
        }
        /// <summary>
        /// Bakes a tangent-space normal map from a height function over u and v in 0..1. Each texel
        /// takes central differences one texel apart, scales them by strength and normalises (-dx,
        /// -dy, 1). X is packed into alpha, y into green and z into blue, with red fixed at 1, so a
        /// flat height gives (1, .5, 1, .5). Edge texels sample just outside 0..1, so the map tiles
        /// cleanly only if the height repeats with period 1.
        /// </summary>
        static Texture2D Relief(string name, int size, Func<float, float, float> height, float strength, List<UnityEngine.Object> owned)
        {
            // The final true makes the texture linear, so the packed normal values are stored
            // without sRGB conversion.
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, true, true);
            tex.name = name;
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            var pixels = new Color[size * size];
            float step = 1f / size;
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    float nx = (float)x / size;
                    float ny = (float)y / size;
                    // Example at size 512 and strength 2.8: a height difference of .01 between the
                    // two samples gives dx = .028, which tilts the normal only slightly.
                    float dx = (height(nx + step, ny) - height(nx - step, ny)) * strength;
                    float dy = (height(nx, ny + step) - height(nx, ny - step)) * strength;
                    var n = new Vector3(-dx, -dy, 1f).normalized;
                    pixels[y * size + x] = new Color(1f, n.y * 0.5f + 0.5f, n.z * 0.5f + 0.5f, n.x * 0.5f + 0.5f);
                }
            }
            tex.SetPixels(pixels);
            // Builds mipmaps and then drops the CPU copy, so these pixels cannot be read back
            // afterwards.
            tex.Apply(true, true);
            owned.Add(tex);
            return tex;
        }
        /// <summary>
        /// Fills an sRGB colour texture with no alpha by calling paint with u and v in 0..1 for
        /// each texel. Rows are stored bottom-up, in the order SetPixels expects.
        /// </summary>
        static Texture2D Surface(string name, int size, Func<float, float, Color> paint, List<UnityEngine.Object> owned)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGB24, true);
            tex.name = name;
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[y * size + x] = paint((float)x / size, (float)y / size);
            tex.SetPixels(pixels);
            tex.Apply(true, true);
            owned.Add(tex);
            return tex;
        }
        /// <summary>
        /// Reads an image from the plugin folder into a repeating, mipmapped texture. LoadImage
        /// resizes the 2x2 placeholder to the image's own size, and a missing file throws from
        /// File.ReadAllBytes.
        /// </summary>
        static Texture2D LoadPainted(string file, List<UnityEngine.Object> owned)
        {
            var tex = new Texture2D(2, 2, TextureFormat.RGB24, true);
            tex.name = "Wetland painted material | " + file;
            tex.LoadImage(File.ReadAllBytes(Path.Combine(Plugin.Folder, file)));
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            owned.Add(tex);
            return tex;
        }

        /// <summary>
        /// Creates all shared textures first, then one material per palette index. For each index
        /// the steps run in a fixed order: base shader and defaults, per-index looks, a wear pass
        /// for most indices, then replacement by a canopy or mountain material for some ranges.
        /// Later steps overwrite values set earlier, so the last assignment for an index is the one
        /// that counts. Index branches at or above palette.Length never run, and an empty palette
        /// still builds and records every texture.
        /// </summary>
        internal static Material[] CreateMaterials(Swatch[] palette, List<UnityEngine.Object> owned)
        {
            var standard = Assets.Load<Shader>("RoR2/Base/Shaders/HGStandard.shader");
            // Loaded the same way as LoadPainted, but under its own name.
            var paintedWood = new Texture2D(2, 2, TextureFormat.RGB24, true);
            paintedWood.name = "Wetland timber | original painted grain";
            paintedWood.LoadImage(File.ReadAllBytes(Path.Combine(Plugin.Folder, "timber-clean-hd.png")));
            paintedWood.wrapMode = TextureWrapMode.Repeat;
            paintedWood.filterMode = FilterMode.Trilinear;
            paintedWood.anisoLevel = 8;
            owned.Add(paintedWood);
            var paintedRoof = LoadPainted("roof-clean-hd.png", owned);
            // The value ranges from .66 to about 1.06. Example: broad .5 and small .5 give a
            // SmoothStep of about .417, so v is about .847 and the colour is about (.79, .85,
            // .73).
            var canopyLayers = Surface("Canopy | layered leaf values", 128, (x, y) =>
            {
                float broad = Mathf.PerlinNoise(x * 5f, y * 5f);
                float small = Mathf.PerlinNoise(x * 24f, y * 15f);
                float v = 0.66f + broad * .24f + Mathf.SmoothStep(.3f, .75f, small) * .16f;
                return new Color(v * .93f, v, v * .86f);
            }, owned);
            var canvas = Surface("Faded woven canvas", 512, (x, y) =>
            {
                // Brightness stays within about .815 to .965, with a fine sine checker laid over
                // the Perlin variation.
                float weave = 0.84f + .1f * Mathf.PerlinNoise(x * 10f, y * 10f) + .025f * Mathf.Sin(x * 72f) * Mathf.Sin(y * 72f);
                return new Color(weave, weave * .98f, weave * .93f);
            }, owned);
            var paintedBark = LoadPainted("bark-clean-hd.png", owned);
            // Kept as RGBA so the painted alpha reaches the canopy material's _Cutoff, and clamped
            // so the cluster image does not repeat at its borders.
            var paintedClusters = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            paintedClusters.name = "Wetland canopy | painted bough";
            paintedClusters.LoadImage(File.ReadAllBytes(Path.Combine(Plugin.Folder, "canopy-cluster-hd.png")));
            paintedClusters.wrapMode = TextureWrapMode.Clamp;
            paintedClusters.filterMode = FilterMode.Trilinear;
            paintedClusters.anisoLevel = 8;
            owned.Add(paintedClusters);

            // The height repeats 13 times across u, with wavy offsets along v, giving parallel
            // grain lines.
            var cutGrain = Relief("Authored cut timber | fine relief", 512, (u, v) =>
            {
                float grain = u * Mathf.PI * 2f * 13f + Mathf.Sin(v * Mathf.PI * 2f) * .7f + Mathf.Sin(v * Mathf.PI * 6f) * .16f;
                return Mathf.Sin(grain) * .55f + Mathf.Sin(grain * 3f) * .16f + Mathf.Cos(u * Mathf.PI * 2f * 31f + Mathf.Sin(v * Mathf.PI * 4f)) * .12f;
            }, 2.8f, owned);
            // Raising the absolute sine to the .45 power broadens the crests and leaves sharp
            // narrow dips, making seven fissures across u.
            var barkRelief = Relief("Authored bark | longitudinal fissures", 512, (u, v) =>
            {
                float waver = Mathf.Sin(v * 4 * Mathf.PI) * .35f + Mathf.Sin(v * 10 * Mathf.PI) * .13f;
                return Mathf.Pow(Mathf.Abs(Mathf.Sin(u * Mathf.PI * 2f * 7f + waver)), .45f) + .2f * Mathf.Sin(u * Mathf.PI * 2f * 19f + v * Mathf.PI * 2f);
            }, 5f, owned);
            var shingleRelief = Relief("Authored shingle | split reed relief", 256, (u, v) =>
            {
                return Mathf.Sin(u * Mathf.PI * 2f * 11f + Mathf.Sin(v * Mathf.PI * 2f)) * .5f
                    + Mathf.Sin(v * Mathf.PI * 2f * 5f) * .15f;
            }, 1.8f, owned);
            var wovenReed = Surface("Woven wetland reed panels", 256, (u, v) =>
            {
                float weave = .88f + .09f * Mathf.Sin(u * Mathf.PI * 2f * 24) + .035f * Mathf.Sin(v * Mathf.PI * 2f * 19);
                return new Color(weave, weave * .94f, weave * .77f);
            }, owned);
            // The Perlin offsets of 43 and 17 sample a different part of the noise field.
            // Brightness stays between .69 and about .915.
            var moonroot = Surface("Moonroot | quiet cut slate", 512, (u, v) =>
            {
                float broad = Mathf.PerlinNoise(u * 5 + 43, v * 5 + 17);
                float pores = Mathf.PerlinNoise(u * 79, v * 79);
                float value = .69f + broad * .19f + pores * .035f;
                return new Color(value * .96f, value, value * .97f);
            }, owned);
            var moonrootPores = Relief("Moonroot | restrained slate pores", 256, (u, v) => Mathf.PerlinNoise(u * 23, v * 23) * .4f + Mathf.PerlinNoise(u * 7, v * 7) * .3f, .65f, owned);
            var petrichorWood = Surface("Petrichor | pale island wood", 256, (u, v) =>
            {
                float grain = .72f + Mathf.PerlinNoise(u * 18, v * 4) * .14f + .025f * Mathf.Sin(u * 170 + Mathf.Sin(v * 12));
                return new Color(grain * .9f, grain, grain * .95f);
            }, owned);
            // Created linear like the Relief maps, so its values are stored without sRGB
            // conversion.
            var paintedSap = new Texture2D(2, 2, TextureFormat.RGBA32, true, true);
            paintedSap.name = "Heartwood | original cellular fissure field";
            paintedSap.LoadImage(File.ReadAllBytes(Path.Combine(Plugin.Folder, "heartwood-fissures.png")));
            paintedSap.wrapMode = TextureWrapMode.Repeat;
            paintedSap.filterMode = FilterMode.Trilinear;
            paintedSap.anisoLevel = 8;
            owned.Add(paintedSap);
            var petrichorCrystal = Surface("Petrichor | translucent mineral inclusions", 256, (u, v) =>
            {
                float mineral = Mathf.PerlinNoise(u * 8, v * 3);
                // Raising the absolute sine to the 14th power leaves only thin bright bands near
                // each crest, and these add at most .08 to the shine.
                float vein = Mathf.Pow(Mathf.Abs(Mathf.Sin(v * 56f + Mathf.Sin(u * 12) * .7f)), 14f);
                float shine = .64f + mineral * .28f + vein * .08f;
                return new Color(shine * .78f, shine, shine * .94f);
            }, owned);

            var mats = new Material[palette.Length];
            for (int i = 0; i < mats.Length; i++)
            {
                var swatch = palette[i];
                // Indices 11, 59, 20 and 21 use the game's HGStandard shader. All other indices
                // load WetlandSurface through ArtShader on every iteration, although the bundle is
                // opened only once.
                var shader = i is 11 or 59 or 20 or 21 ? standard : ArtShader("Assets/WetlandSurface.shader");
                var mat = new Material(shader);
                mat.name = "Wetland Rooftops | surface " + i;
                // Indices 0–7 and 13, 16, 17 and 18 are brightened by 1.45, and the rest keep the
                // swatch colour. Example: swatch (.4, .3, .2) at index 6 becomes (.58, .435, .29).
                mat.SetColor("_Color", new Color(swatch.r, swatch.g, swatch.b) * (i > 7 && i != 13 && i != 16 && i != 17 && i != 18 ? 1f : 1.45f));
                mat.SetFloat("_RampInfo", 1f);
                mat.SetFloat("_NormalStrength", 0f);
                mat.SetFloat("_SpecularStrength", .04f);
                mat.SetFloat("_SpecularExponent", 8f);
                mat.SetFloat("_Smoothness", .05f);
                // These defaults apply to every index, and the blocks below override only what
                // differs.
                mat.SetTexture("_MainTex", Texture2D.whiteTexture);

                // Wood indices 0–3. Index 3 is a dark green-tinted variant, and indices 1 and 2
                // are shaded by .89 and 1.08.
                if (i <= 3)
                {
                    mat.SetTexture("_MainTex", paintedWood);
                    mat.mainTextureScale = new Vector2(.18f, .23f);
                    mat.SetColor("_Color", i == 3 ? new Color(.36f, .42f, .36f)
                        : new Color(1.03f, .95f, .8f) * (i == 1 ? .89f : i == 2 ? 1.08f : 1f));
                    mat.SetTexture("_NormalTex", cutGrain);
                    mat.SetFloat("_NormalStrength", .8f);
                    mat.SetFloat("_Smoothness", i == 3 ? .18f : .34f);
                    mat.SetFloat("_SpecularStrength", .22f);
                    mat.SetFloat("_SpecularExponent", 12f);
                    mat.SetFloat("_ForceSpecOn", 1f);
                    mat.EnableKeyword("FORCE_SPEC");
                }
                // Shingle roofs share one green-grey tint. Index 5 is lifted by 1.12 and index 17
                // darkened to .9.
                if (i == 4 || i == 5 || i == 16 || i == 17)
                {
                    mat.SetTexture("_MainTex", paintedRoof);
                    mat.mainTextureScale = new Vector2(.3f, .3f);
                    mat.SetColor("_Color", i == 5 ? new Color(.64f, .82f, .74f) * 1.12f
                        : new Color(.64f, .82f, .74f) * (i == 17 ? .9f : 1f));
                    mat.SetTexture("_NormalTex", shingleRelief);
                    mat.SetFloat("_NormalStrength", .75f);
                    mat.SetFloat("_Smoothness", .28f);
                    mat.SetFloat("_SpecularStrength", .24f);
                }
                if (i == 6 || i == 18)
                {
                    mat.SetTexture("_MainTex", canvas);
                    mat.mainTextureScale = Vector2.one * 0.45f;
                }
                if (i is 8 or 9 or 14)
                {
                    mat.SetTexture("_MainTex", canopyLayers);
                    mat.mainTextureScale = Vector2.one * 1.3f;
                }
                if (i == 10)
                {
                    mat.SetTexture("_MainTex", paintedBark);
                    mat.SetColor("_Color", new Color(.67f, .75f, .6f));
                    mat.mainTextureScale = new Vector2(.14f, .12f);
                    mat.SetTexture("_NormalTex", barkRelief);
                    mat.SetFloat("_NormalStrength", 1f);
                    mat.SetFloat("_Smoothness", .1f);
                    mat.SetFloat("_SpecularStrength", .12f);
                }
                // An orange emissive surface on HGStandard, which takes emission through _EmColor,
                // _EmPower and _EmTex. It also skips the wear pass.
                if (i == 11)
                {
                    mat.SetColor("_Color", new Color(.33f, .16f, .045f));
                    mat.EnableKeyword("EMISSION");
                    mat.SetColor("_EmColor", new Color(1f, .48f, .12f));
                    mat.SetFloat("_EmPower", 2.5f);
                    mat.SetTexture("_EmTex", Texture2D.whiteTexture);
                }
                // A green emissive surface on HGStandard. Unlike 11, it still goes through the
                // wear pass below.
                if (i == 59)
                {
                    mat.SetColor("_Color", new Color(.045f, .24f, .08f));
                    mat.EnableKeyword("EMISSION");
                    mat.SetColor("_EmColor", new Color(.12f, 1f, .3f));
                    mat.SetFloat("_EmPower", 2.3f);
                    mat.SetTexture("_EmTex", Texture2D.whiteTexture);
                }
                if (i is 7 or 12 or 15 or 23)
                {
                    mat.SetFloat("_Smoothness", i is 15 or 23 ? .76f : .42f);
                    mat.SetFloat("_SpecularStrength", .4f);
                    mat.SetFloat("_SpecularExponent", 18f);
                    mat.SetFloat("_ForceSpecOn", 1f);
                    mat.EnableKeyword("FORCE_SPEC");
                }
                // This is the only index that moves _RampInfo from its default of 1.
                if (i == 22) { mat.SetTexture("_MainTex", canopyLayers); mat.SetFloat("_RampInfo", 4f); }
                if (i == 24)
                {
                    mat.SetTexture("_MainTex", wovenReed);
                    mat.mainTextureScale = new Vector2(.5f, .5f);
                    mat.SetTexture("_NormalTex", shingleRelief);
                    mat.SetFloat("_NormalStrength", .35f);
                }

                // Indices 11, 20 and 21 skip the wear pass, and every other index has its
                // _NormalStrength and _Wetness set again here. Example for index 10:
                // _NormalStrength goes from 1 in its own block to .28 here, then to .1 in the
                // grass branch below.
                bool skipsWear = i is 11 or 20 or 21;
                if (!skipsWear)
                {
                    mat.SetFloat("_NormalStrength", i <= 3 ? .14f : i == 24 ? .1f : i == 10 ? .28f : .2f);
                    mat.SetFloat("_Wetness", i <= 3 ? .23f : i == 10 ? .06f : .12f);
                    if (i is 7 or 12) { mat.SetFloat("_Metallic", .55f); mat.SetFloat("_Smoothness", .33f); }
                    if (i == 23) { mat.SetFloat("_Wetness", .35f); mat.SetFloat("_Smoothness", .72f); }
                    // Wood 0–2 take a greyer base colour here but keep their .89 and 1.08 shades.
                    // Index 3 keeps its green tint.
                    if (i <= 2)
                    {
                        mat.SetColor("_Color", new Color(.58f, .56f, .47f) * (i == 1 ? .89f : i == 2 ? 1.08f : 1f));
                    }
                    if (i == 10) // grass floor: moss + vertical bark triplanar grain
                    {
                        mat.SetColor("_Color", new Color(.44f, .49f, .43f));
                        mat.SetFloat("_MossStrength", .72f);
                        mat.SetFloat("_BarkTriplanar", 1); mat.SetFloat("_NormalStrength", .1f);
                    }
                    if (i == 45) // oak trunk: triplanar grain + cellular cambium sap
                    {
                        mat.SetTexture("_MainTex", paintedBark);
                        mat.SetColor("_Color", new Color(.4f, .46f, .39f));
                        mat.mainTextureScale = new Vector2(.14f, .12f);
                        mat.SetTexture("_NormalTex", barkRelief);
                        mat.SetFloat("_NormalStrength", .1f);
                        mat.SetFloat("_MossStrength", .67f);
                        mat.SetFloat("_BarkTriplanar", 1);
                        mat.SetTexture("_SapTex", paintedSap); mat.SetFloat("_SapVeins", 1.65f);
                        mat.SetFloat("_Smoothness", .2f);
                    }
                    // Both indices share the mineral texture and the _Crystal flag, and the two
                    // branches below then set their separate colours and emission.
                    if (i is 46 or 47) // stalactites and glowballs: crystalline facets
                    {
                        mat.SetTexture("_MainTex", petrichorCrystal); mat.mainTextureScale = new Vector2(.6f, .28f);
                        mat.SetFloat("_Crystal", 1f);
                    }
                    if (i == 46)
                    {
                        mat.SetColor("_Color", new Color(.17f, .36f, .34f)); mat.SetFloat("_Metallic", .32f);
                        mat.SetFloat("_Smoothness", .64f); mat.SetColor("_EmissionColor", new Color(.015f, .1f, .08f));
                        mat.SetFloat("_EmissionStrength", .35f);
                    }
                    if (i == 47)
                    {
                        mat.SetColor("_EmissionColor", new Color(.05f, .7f, .43f));
                        mat.SetFloat("_EmissionStrength", 1.6f); mat.SetFloat("_Smoothness", .7f);
                    }
                    if (i == 56)
                    {
                        mat.SetColor("_Color", new Color(.025f, .13f, .1f));
                        mat.SetColor("_EmissionColor", new Color(.045f, .72f, .43f));
                        mat.SetFloat("_EmissionStrength", 1.45f); mat.SetFloat("_Smoothness", .35f);
                    }
                    // Index 57 pairs the slate texture with the pore relief, and index 58 pairs
                    // painted wood with the cut grain. Both get triplanar bark, sap veins and
                    // light moss.
                    if (i is 57 or 58)
                    {
                        mat.SetTexture("_MainTex", i == 57 ? moonroot : paintedWood);
                        mat.SetTexture("_NormalTex", i == 57 ? moonrootPores : cutGrain);
                        mat.SetFloat("_NormalStrength", .12f); mat.SetFloat("_BarkTriplanar", 1);
                        mat.SetTexture("_SapTex", paintedSap);
                        mat.SetFloat("_SapVeins", i == 57 ? .72f : 1.1f); mat.SetFloat("_MossStrength", .28f);
                        mat.SetFloat("_Smoothness", .24f);
                    }
                    if (i is >= 28 and <= 31) // bivalve spirals: cellular turbinate slate
                    {
                        mat.SetTexture("_MainTex", moonroot); mat.mainTextureScale = Vector2.one * .24f;
                        mat.SetTexture("_NormalTex", moonrootPores); mat.SetFloat("_NormalStrength", .16f);
                        mat.SetFloat("_Smoothness", .25f); mat.SetFloat("_Wetness", .3f);
                    }
                    if (i == 32)
                    {
                        mat.SetColor("_Color", new Color(.04f, .22f, .16f));
                        mat.SetColor("_EmissionColor", new Color(.08f, .82f, .54f));
                        mat.SetFloat("_EmissionStrength", 2.7f);
                    }
                    if (i == 34) { mat.SetTexture("_MainTex", canvas); mat.mainTextureScale = Vector2.one * .45f; mat.SetFloat("_Smoothness", .05f); }
                    if (i == 35) { mat.SetFloat("_Metallic", .65f); mat.SetFloat("_Smoothness", .33f); }
                    // In the pattern, and binds tighter than or, so this covers indices 0–5, 28–31
                    // and 24. Wood 0–3 gets an age of .8 and the others .55.
                    if (i <= 5 || i is >= 28 and <= 31 or 24) mat.SetFloat("_Age", i <= 3 ? .8f : .55f);
                    if (i == 36) { mat.SetTexture("_MainTex", moonroot); mat.mainTextureScale = Vector2.one * .24f; mat.SetFloat("_MossStrength", .8f); mat.SetFloat("_Smoothness", .18f); }
                    if (i is 37 or 38 or 40) { mat.SetTexture("_MainTex", canopyLayers); mat.mainTextureScale = Vector2.one * .35f; mat.SetFloat("_Smoothness", .35f); }
                    if (i == 39) { mat.SetColor("_EmissionColor", new Color(.045f, .46f, .28f)); mat.SetFloat("_EmissionStrength", .65f); mat.SetFloat("_Smoothness", .35f); }
                    if (i == 42) { mat.SetTexture("_MainTex", petrichorWood); mat.SetFloat("_BarkTriplanar", 1); mat.SetFloat("_MossStrength", .45f); mat.SetFloat("_Smoothness", .15f); }
                    if (i is 41 or 43) { mat.SetTexture("_MainTex", canvas); mat.mainTextureScale = new Vector2(1.5f, 2f); mat.SetFloat("_Smoothness", .08f); }
                }
                // For these canopy indices, the surface material built above is still added to
                // owned. It is then replaced by a WetlandCanopy material that carries only the
                // swatch colour, the cluster texture and the canopy settings. Render queue 2450 is
                // Unity's AlphaTest queue.
                if (i is 20 or 21 || i >= 48 && i <= 52) // living canopy
                {
                    owned.Add(mat);
                    mat = new Material(ArtShader("Assets/WetlandCanopy.shader"));
                    mat.name = "Living canopy | wrapped light and wind " + i;
                    mat.SetTexture("_MainTex", paintedClusters);
                    mat.SetColor("_Color", new Color(swatch.r, swatch.g, swatch.b));
                    mat.SetFloat("_Cutoff", .38f); mat.SetFloat("_Wind", .26f); mat.renderQueue = 2450;
                }
                // Mountain indices 53–55 are replaced in the same way. _Layer runs 0, 1, 2 and the
                // name suffix runs 1, 2, 3, so index 54 gives ridge 2 on layer 1.
                if (i is >= 53 and <= 55) // mountains
                {
                    owned.Add(mat);
                    mat = new Material(ArtShader("Assets/WetlandMountains.shader"));
                    mat.name = "Petrichor | morning ridge " + (i - 52);
                    mat.SetColor("_Color", new Color(.25f, .35f, .29f));
                    mat.SetFloat("_Layer", i - 53);
                }
                // Each index stores and records its final material here. Any replaced material was
                // recorded before the swap.
                mats[i] = mat;
                owned.Add(mat);
            }
            return mats;
        }

        /// <summary>
        /// Builds a 32x32 white sprite whose alpha fades radially, then wraps it in a tinted,
        /// alpha-blended HGCloudRemap material. Both the texture and the material go into owned.
        /// </summary>
        internal static Material WindMaterial(List<UnityEngine.Object> owned)
        {
            var source = new Texture2D(32, 32, TextureFormat.RGBA32, true);
            source.name = "Soft updraft wisp";
            source.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // A centre at 15.5 keeps the falloff symmetric across the 32 texels. Alpha is
                    // (1 - r²)³ clamped at 0: about .99 at the four centre pixels, about .42 at r
                    // = .5, and 0 at the edge midpoints and corners.
                    float dx = (x - 15.5f) / 15.5f;
                    float dy = (y - 15.5f) / 15.5f;
                    float alpha = Mathf.Pow(Mathf.Clamp01(1f - dx * dx - dy * dy), 3f);
                    source.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            // Mipmaps are built before the CPU copy is released, just as in the generated textures
            // above.
            source.Apply(true, true);
            owned.Add(source);
            var material = new Material(Assets.Load<Shader>("RoR2/Base/Shaders/HGCloudRemap.shader"));
            material.name = "Wetland updraft | soft moving air";
            material.SetTexture("_MainTex", source);
            // Read as Unity BlendMode values, 5 and 10 are SrcAlpha and OneMinusSrcAlpha, which is
            // ordinary alpha blending.
            material.SetFloat("_SrcBlend", 5); material.SetFloat("_DstBlend", 10);
            material.SetColor("_TintColor", new Color(.62f, .86f, .71f, .35f));
            // Remap and cloud sampling are switched off as both property floats and keywords,
            // leaving only the sprite's alpha and the tint colour.
            material.SetFloat("_DisableRemapOn", 1); material.EnableKeyword("DISABLEREMAP");
            material.SetFloat("_CloudsOn", 0); material.DisableKeyword("USE_CLOUDS");
            material.SetFloat("_AlphaBoost", 1);
            material.SetFloat("_VertexColorOn", 1);
            material.EnableKeyword("VERTEXCOLOR");
            // Queue 3000 is Unity's Transparent queue, which draws after opaque and alpha-tested
            // geometry such as the canopy at 2450.
            material.renderQueue = 3000;
            owned.Add(material);
            return material;
        }

    }
}
