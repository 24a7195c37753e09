// Stand-in for the Unity engine, which can't run here: materials, sprites, renderers, particles, sound and
// the UI. Nothing is drawn or heard; each keeps what the game sets so the host can show it. It is not
// Unity's code.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] _points = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => _points[index] = position;
        public Vector3 GetPosition(int index) => _points[index];
    }

    // Each particle dies a fixed lifetime after it is emitted.
    public class ParticleSystem : Component
    {
        public float lifetime = 1;
        float[] _births = new float[0];

        public int particleCount => _births.Count(t => Time.time - t < lifetime);

        public void Emit(int count) => _births = _births.Where(t => Time.time - t < lifetime).Concat(Enumerable.Repeat(Time.time, count)).ToArray();
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        public bool isPlaying { get; private set; }
        // The stand-in's own count of Play calls, so the host can show the sounds started.
        public int timesPlayed { get; private set; }

        public void Play()
        {
            isPlaying = true;
            timesPlayed++;
        }

        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            Action _calls;

            public void AddListener(Action call) => _calls += call;
            public void Invoke() => _calls?.Invoke();
        }
    }
}
