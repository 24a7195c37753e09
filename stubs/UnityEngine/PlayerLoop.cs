// Stand-in for the Unity engine, which can't run here: the player loop. It is not Unity's code. RunFrame,
// Clear and AsPrefab are the stand-in's own calls, made by the host that plays the Unity player's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        internal static float time;

        // Empties the scene, for a host that builds a new one.
        public static void Clear()
        {
            objects.Clear();
            destroyed.Clear();
            started.Clear();
            Physics.touching.Clear();
            Input.gyro = new Gyroscope();
            time = 0;
        }

        // A prefab is a template: it leaves the scene, so the loop and physics do not run it.
        public static GameObject AsPrefab(GameObject g)
        {
            objects.Remove(g);
            return g;
        }

        // One frame at the fixed 0.02 s: Start for each new behaviour, FixedUpdate, the physics step,
        // Update, LateUpdate, then the objects destroyed in the frame leave the scene.
        public static void RunFrame()
        {
            List<MonoBehaviour> live = objects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in live.Where(started.Add))
                Send(b, "Start");
            live.ForEach(b => Send(b, "FixedUpdate"));
            Physics.Step(Time.deltaTime);
            live.ForEach(b => Send(b, "Update"));
            live.ForEach(b => Send(b, "LateUpdate"));
            objects.RemoveAll(destroyed.Contains);
            destroyed.Clear();
            time += Time.deltaTime;
        }

        // Unity calls its messages by name, private or not, on enabled behaviours of active objects.
        internal static void Send(Component c, string message, object arg = null)
        {
            if (c is not MonoBehaviour b || !b.enabled || !b.gameObject.activeInHierarchy)
                return;
            MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                m?.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
