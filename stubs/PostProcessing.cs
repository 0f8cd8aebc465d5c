// Stand-in for Unity's post-processing stack (UnityEngine.Rendering.PostProcessing). Nothing is drawn:
// profiles and volumes keep their settings, and a layer finds a setting in the active global volumes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum Tonemapper { None, ACES }
    public enum AmbientOcclusionMode { ScalableAmbientObscurance }
    public enum AmbientOcclusionQuality { Low, Medium }

    public class ParameterOverride<T> { public T value; }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public ParameterOverride<bool> enabled = new();
        // Override states only steer the renderer's blending.
        public void SetAllOverridesTo(bool state, bool excludeEnabled = true) { }
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public ParameterOverride<Tonemapper> tonemapper = new();
        public ParameterOverride<float> postExposure = new(), contrast = new(), saturation = new(), temperature = new();
    }

    public sealed class Bloom : PostProcessEffectSettings
    {
        public ParameterOverride<float> intensity = new(), threshold = new(), softKnee = new();
    }

    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public ParameterOverride<AmbientOcclusionMode> mode = new();
        public ParameterOverride<float> intensity = new(), radius = new();
        public ParameterOverride<AmbientOcclusionQuality> quality = new();
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        internal readonly List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings, new()
        {
            var added = CreateInstance<T>();
            settings.Add(added);
            return added;
        }
    }

    public sealed class PostProcessResources : ScriptableObject { }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float priority;
        public PostProcessProfile sharedProfile;
    }

    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality { Low, Medium, High }
        public Quality quality;
    }

    /// <summary>
    /// Unity's layer blends every volume that reaches it by weight and priority, and its
    /// GetSettings returns that blended result; this stub returns the setting object of the single
    /// top-priority global volume, unblended, and ignores local volumes and the trigger.
    /// </summary>
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, SubpixelMorphologicalAntialiasing }
        public Antialiasing antialiasingMode;
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public int volumeLayer;
        public Transform volumeTrigger;
        PostProcessResources resources;

        public void Init(PostProcessResources resources) => this.resources = resources;
        // Settings are looked up when asked for, so there is nothing to refresh.
        public void OnGlobalVolumesDirty() { }
        public void OnVolumeSettingsChanged() { }

        // The setting of type T from the highest-priority active global volume on the layer's mask.
        public T GetSettings<T>() where T : PostProcessEffectSettings =>
            live.OfType<PostProcessVolume>()
                .Where(v => v.isGlobal && v.enabled && v.gameObject.activeInHierarchy && (volumeLayer & 1 << v.gameObject.layer) != 0 && v.sharedProfile)
                .OrderByDescending(v => v.priority).SelectMany(v => v.sharedProfile.settings).OfType<T>().FirstOrDefault();
    }
}
