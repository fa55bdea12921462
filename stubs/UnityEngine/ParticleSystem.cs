// Stands in for Unity's UnityEngine.ParticleSystem (with the module structs the scripts use) and ParticleSystemRenderer:
// plain; particles are kept as data (Emit adds, SetParticles/GetParticles copy), nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        internal readonly List<Particle> m_Particles = new List<Particle>();
        internal float m_Duration = 5f;
        internal MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        internal bool m_Loop = true;
        internal bool m_EmissionEnabled = true;
        internal MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        internal int m_MaxParticles = 1000;

        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isStopped => !isPlaying && !isPaused;
        public bool isEmitting => isPlaying && m_EmissionEnabled;
        public bool IsAlive() => isPlaying || m_Particles.Count > 0;
        public bool IsAlive(bool withChildren) => IsAlive();
        public int particleCount => m_Particles.Count;
        public float time { get; set; }

        internal Vector3 m_ShapeScale = Vector3.one;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; isPaused = false; }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { isPaused = true; isPlaying = false; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            isPlaying = false;
            isPaused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_Particles.Clear();
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) => m_Particles.Clear();
        /// <summary>
        /// Only advances time: no particle is born, moved or aged, whereas Unity runs the
        /// simulation for t seconds.
        /// </summary>
        public void Simulate(float t) { time += t; }
        public void Simulate(float t, bool withChildren, bool restart = true, bool fixedTimeStep = true) { time = restart ? t : time + t; }

        /// <summary>
        /// Particles added here never age or die. Only Clear, Stop with StopEmittingAndClear or
        /// SetParticles remove them, whereas Unity drops each particle at the end of its lifetime.
        /// </summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
                m_Particles.Add(new Particle { position = transform.position, remainingLifetime = m_StartLifetime.constant, startLifetime = m_StartLifetime.constant, startColor = Color.white, startSize = 1f });
        }
        /// <summary>
        /// Every field is copied whether it was set or not, so an unset position is zero and an
        /// unset lifetime or size is 0. Unity falls back to the shape and the main module for
        /// fields left unset.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
            {
                var p = new Particle
                {
                    position = emitParams.position,
                    velocity = emitParams.velocity,
                    startColor = emitParams.startColor,
                    startSize = emitParams.startSize,
                    startLifetime = emitParams.startLifetime,
                    remainingLifetime = emitParams.startLifetime,
                    rotation = emitParams.rotation,
                    rotation3D = emitParams.rotation3D,
                };
                m_Particles.Add(p);
            }
        }

        public int GetParticles(Particle[] particles) => GetParticles(particles, particles.Length);
        public int GetParticles(Particle[] particles, int size) => GetParticles(particles, size, 0);
        public int GetParticles(Particle[] particles, int size, int offset)
        {
            int n = Math.Min(Math.Min(size, particles.Length), m_Particles.Count - offset);
            for (int i = 0; i < n; i++) particles[i] = m_Particles[offset + i];
            return Math.Max(0, n);
        }
        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);
        public void SetParticles(Particle[] particles, int size) => SetParticles(particles, size, 0);
        /// <summary>
        /// offset here skips that many source elements, and the system's list is always rebuilt. In
        /// Unity, offset is where in the system's list the particles are written.
        /// </summary>
        public void SetParticles(Particle[] particles, int size, int offset)
        {
            m_Particles.Clear();
            for (int i = offset; i < Math.Min(size, particles.Length); i++) m_Particles.Add(particles[i]);
        }

        public partial struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public float angularVelocity { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public uint randomSeed { get; set; }
            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
            public float GetCurrentSize(ParticleSystem system) => startSize;
        }

        public partial struct EmitParams
        {
            bool m_PositionSet;
            Vector3 m_Position;
            public Vector3 position { get => m_Position; set { m_Position = value; m_PositionSet = true; } }
            public bool applyShapeToPosition { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public uint randomSeed { get; set; }
            public void ResetPosition() => m_PositionSet = false;
        }

        public partial struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public int maxParticles { get => m_System.m_MaxParticles; set => m_System.m_MaxParticles = value; }
            /// <summary>
            /// These five properties live in the module copy, not the system. Each read of main
            /// makes a new MainModule, so values set here are lost, while Unity writes them to the
            /// system.
            /// </summary>
            public MinMaxGradient startColor { get; set; }
            public MinMaxCurve startSize { get; set; }
            public MinMaxCurve startSpeed { get; set; }
            public float simulationSpeed { get; set; }
            public bool playOnAwake { get; set; }
        }

        public partial struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }
            public Vector3 scale { get => m_System.m_ShapeScale; set => m_System.m_ShapeScale = value; }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }
            public float rateOverTimeMultiplier { get => m_System.m_RateOverTime.constant; set => m_System.m_RateOverTime = new MinMaxCurve(value); }
        }

        public partial struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set { constantMin = value; constantMax = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            /// <summary>The value at a normalized time: the constant, or for two constants the max (the lerp's default of 1).</summary>
            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor) => Mathf.Lerp(constantMin, constantMax, lerpFactor);
        }

        public partial struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public partial class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }

}
