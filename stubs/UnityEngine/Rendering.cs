// Stand-in for ParticleSystem (legacy members), Renderer, MeshRenderer and Gizmos: no drawing, state only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps the play state and a count of emitted particles; particles are not simulated.</summary>
    public sealed class ParticleSystem : Component
    {
        [field: SerializeField] public bool enableEmission { get; set; } = true;
        [field: SerializeField] public bool loop { get; set; } = true;
        [field: SerializeField] public float emissionRate { get; set; } = 10;
        [field: SerializeField] public float startDelay { get; set; }
        [field: SerializeField] public float duration { get; set; } = 5;
        [field: SerializeField] public float startLifetime { get; set; } = 5;
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }

        ParticleSystem[] Targets(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren) { foreach (var p in Targets(withChildren)) p.isPlaying = true; }
        public void Pause() { foreach (var p in Targets(true)) p.isPlaying = false; }
        public void Stop(bool withChildren) { foreach (var p in Targets(withChildren)) p.isPlaying = false; }
        public void Clear(bool withChildren) { foreach (var p in Targets(withChildren)) p.particleCount = 0; }
        public void Emit(int count) { if (count > 0) particleCount += count; }
    }

    public class Renderer : Component
    {
        [field: SerializeField] public string sortingLayerName { get; set; } = "Default";
        [field: SerializeField] public int sortingOrder { get; set; }
        /// <summary>Bounds around the object's origin (no mesh on the stand-in: set in the prefab).</summary>
        [field: SerializeField] public Bounds localBounds { get; set; }
        public Bounds bounds => new Bounds(transform.position + localBounds.center, localBounds.size);
    }

    public class MeshRenderer : Renderer { }

    /// <summary>DrawLine records each line in world space (through matrix) with the current color in lines.</summary>
    public static class Gizmos
    {
        public readonly record struct Line(Vector3 from, Vector3 to, Color color);
        public static readonly List<Line> lines = new List<Line>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) => lines.Add(new Line(matrix.MultiplyPoint3x4(from), matrix.MultiplyPoint3x4(to), color));
    }
}
