// Stand-in for the Universal Render Pipeline's volumes, post-processing overrides and camera
// data: plain objects that keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>A value of an override, and whether it overrides.</summary>
    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;

        public VolumeParameter(T value) => this.value = value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public sealed class ClampedFloatParameter : VolumeParameter<float> { public ClampedFloatParameter(float v) : base(v) { } }
    public sealed class FloatParameter : VolumeParameter<float> { public FloatParameter(float v) : base(v) { } }
    public sealed class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color v) : base(v) { } }

    /// <summary>One post-processing effect's settings.</summary>
    public abstract class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    /// <summary>A set of effect settings.</summary>
    public sealed class VolumeProfile : ScriptableObject
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var c = new T();
            components.Add(c);
            return c;
        }
    }

    /// <summary>Where a profile applies.</summary>
    public class Volume : Behaviour
    {
        public bool isGlobal = true;
        public float priority;
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f);
        public ColorParameter color = new ColorParameter(Color.black);
    }

    public sealed class FilmGrain : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f);
        public ColorParameter colorFilter = new ColorParameter(Color.white);
    }

    /// <summary>The pipeline's settings on a camera.</summary>
    public class UniversalAdditionalCameraData : Component
    {
        public bool renderPostProcessing;
    }
}
