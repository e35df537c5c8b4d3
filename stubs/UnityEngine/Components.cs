// Stand-in for the Unity engine: animation, particles, rendering and sound. They keep what is set on
// them and do nothing more.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationState
    {
        public string name;
        public float time;
    }

    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> m_States = new List<AnimationState>();
        public string m_Playing = null;
        public string m_Queued = null;

        AnimationState State(string name)
        {
            AnimationState state = m_States.Find(s => s.name == name);
            if (state == null)
                m_States.Add(state = new AnimationState { name = name });
            return state;
        }

        public void Play(string name) { State(name).time = 0; m_Playing = name; m_Queued = null; }
        public void PlayQueued(string name) { State(name); m_Queued = name; }
        public void Stop() { m_Playing = null; m_Queued = null; }
        public void Sample() { }
        public IEnumerator GetEnumerator() { return m_States.GetEnumerator(); }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = false;
        public void Simulate(float time) { }
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1);
        public Texture mainTexture = null;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
    }

    public class TrailRenderer : Renderer
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1.0f;
        public void PlayOneShot(AudioClip clip) { }
    }
}
