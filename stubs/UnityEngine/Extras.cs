// Stand-in for the Unity engine: attributes, the NavMeshAgent, and URP post-processing volumes. They keep values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity attributes, a navigation agent that only records its destination, and post-processing
    /// volume types that hold whatever values are set on them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    /// <summary>
    /// The Header, Tooltip and Range constructors keep nothing here. In Unity, these attributes
    /// expose their header text, tooltip text, or min and max.
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string h) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string t) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string n) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
}

namespace UnityEngine.AI
{
    /// <summary>No baked mesh to plan on: the path is a straight line to the destination.</summary>
    public class NavMeshAgent : Behaviour
    {
        Vector3 dest;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public Vector3 nextPosition { get; set; }
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public Vector3 steeringTarget => dest;
        public bool SetDestination(Vector3 d) { if (!isOnNavMesh) return false; dest = d; return true; }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;
        public VolumeParameter(T v = default) { value = v; }
        public void Override(T v) { value = v; overrideState = true; }
    }
    public class ClampedFloatParameter : VolumeParameter<float> { public ClampedFloatParameter(float v = 0f) : base(v) { } }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float v = 0f) : base(v) { } }
    public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color v) : base(v) { } }
    public class Vector4Parameter : VolumeParameter<Vector4> { public Vector4Parameter(Vector4 v) : base(v) { } }

    public class VolumeComponent : ScriptableObject { public bool active = true; }

    public class VolumeProfile : ScriptableObject
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T c) where T : VolumeComponent { c = components.OfType<T>().FirstOrDefault(); return c != null; }
        /// <summary>
        /// The overrides argument is ignored, and a second component of the same type is simply
        /// appended. Unity instead sets every parameter's override flag to that argument and throws
        /// when the profile already has that type.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent { var c = CreateInstance<T>(); components.Add(c); return c; }
    }

    public class Volume : Behaviour
    {
        public bool isGlobal = true;
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum FilmGrainLookup { Thin1, Thin2, Medium1, Medium2, Medium3, Medium4, Medium5, Medium6, Large01, Large02, Custom }
    public class FilmGrainLookupParameter : VolumeParameter<FilmGrainLookup> { public FilmGrainLookupParameter(FilmGrainLookup v) : base(v) { } }

    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter();
        public ClampedFloatParameter contrast = new ClampedFloatParameter(), saturation = new ClampedFloatParameter(), hueShift = new ClampedFloatParameter();
        public ColorParameter colorFilter = new ColorParameter(Color.white);
    }
    public class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(Color.black);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(), smoothness = new ClampedFloatParameter(0.2f);
    }
    public class FilmGrain : VolumeComponent
    {
        public FilmGrainLookupParameter type = new FilmGrainLookupParameter(FilmGrainLookup.Thin1);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(), response = new ClampedFloatParameter(0.8f);
    }
    public class ChromaticAberration : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(); }
    public class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter lift = new Vector4Parameter(new Vector4(1, 1, 1, 0)), gamma = new Vector4Parameter(new Vector4(1, 1, 1, 0)), gain = new Vector4Parameter(new Vector4(1, 1, 1, 0));
    }
}
