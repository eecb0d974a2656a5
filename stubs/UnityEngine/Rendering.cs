// Stand-in for the Unity engine: the 3D side (materials, renderers, cameras, colliders, physics, animations). Nothing
// is drawn: a material keeps its colour, a renderer its material, a camera maps screen to world one to one, a raycast
// hits only the collider the host put under the pointer (Physics.Pointed), and an Animation keeps named states (speed,
// time, length) and the one that Play started, which it does not advance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material;
        public bool enabled = true;
    }

    public class Collider : Component { }
    public class MeshCollider : Collider { }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
        public float fieldOfView = 60f;

        /// <summary>The enabled camera tagged "MainCamera" (else the first enabled camera) in the scene.</summary>
        public static Camera main
        {
            get
            {
                var cameras = Engine.LiveObjects<Camera>(true).Where(c => c.enabled).ToList();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(position, Vector3.forward); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform { get; set; }
    }

    public static class Physics
    {
        /// <summary>The object under the pointer (the host sets it): a raycast hits it when it is shown and has a collider.</summary>
        public static Transform Pointed;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { transform = Pointed != null && Pointed.gameObject.activeInHierarchy && Pointed.GetComponents<Collider>().Length > 0 ? Pointed : null };
            return hitInfo.transform != null;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationState playing;

        public AnimationState this[string name]
        {
            get { if (!states.TryGetValue(name, out var s)) states[name] = s = new AnimationState { name = name }; return s; }
        }
        /// <summary>Plays the default clip: the first state that the code named.</summary>
        public bool Play() { playing = states.Values.FirstOrDefault(); return playing != null; }
        public bool Play(string animation) { playing = this[animation]; return true; }
        public bool IsPlaying(string name) { return playing != null && playing.name == name; }
        public IEnumerator GetEnumerator() { return states.Values.GetEnumerator(); }

        internal override Object CloneShallow()
        {
            var copy = (Animation)base.CloneShallow();
            copy.states = states.ToDictionary(p => p.Key, p => new AnimationState { name = p.Value.name, speed = p.Value.speed, time = p.Value.time, length = p.Value.length });
            copy.playing = null;
            return copy;
        }
    }

    public class AnimationState
    {
        public string name;
        public float speed = 1f, time, length = 1f;
    }

    public static class ColorUtility
    {
        /// <summary>"#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA".</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            var h = htmlString?.TrimStart('#') ?? "";
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            if (h.Length == 6) v = v << 8 | 0xFF;
            color = new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public partial struct Quaternion
    {
        public Quaternion(float x, float y, float z, float w)
        {
            euler = new Vector3(
                (float)Math.Asin(Mathf.Clamp(2 * (w * x - y * z), -1, 1)) * Mathf.Rad2Deg,
                Mathf.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y)) * Mathf.Rad2Deg,
                Mathf.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z)) * Mathf.Rad2Deg);
            euler = Euler(euler).euler;
        }
    }

    public partial class Transform
    {
        /// <summary>The obsolete two-argument form: the angle is in radians.</summary>
        public void RotateAround(Vector3 axis, float angle) { Rotate(axis, angle * Mathf.Rad2Deg); }
    }
}
