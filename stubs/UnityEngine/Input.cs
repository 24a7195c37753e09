// Stand-in for the Unity engine, which can't run here: input, time, the application and the camera. It
// is not Unity's code. Input.SetFrame is the stand-in's own call: the host sets each frame's input.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Space, LeftArrow, RightArrow, Return }

    public enum RuntimePlatform { LinuxPlayer, Android }

    public class Gyroscope
    {
        public bool enabled;
        public Vector3 rotationRateUnbiased;
    }

    public static class Input
    {
        static KeyCode _held;
        static bool _keyDown, _mouseDown, _mouseUp;

        public static Vector3 mousePosition { get; private set; }
        public static Gyroscope gyro { get; internal set; } = new Gyroscope();
        public static bool anyKeyDown => _keyDown || _mouseDown;

        // The key held in the coming frame (pressed: it went down in this frame) and the mouse.
        public static void SetFrame(KeyCode held, bool pressed, bool mouseDown, bool mouseUp, Vector3 mouse)
        {
            _held = held;
            _keyDown = pressed && held != KeyCode.None;
            _mouseDown = mouseDown;
            _mouseUp = mouseUp;
            mousePosition = mouse;
        }

        public static bool GetKey(KeyCode key) => key == _held;
        public static bool GetKeyDown(KeyCode key) => key == _held && _keyDown;
        public static bool GetMouseButtonDown(int button) => button == 0 && _mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && _mouseUp;
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;
        public static float time => PlayerLoop.time;
    }

    public static class Application
    {
        static string _path;

        // Desktop unless the host says Android.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        // A folder under the user's config folder, made if missing; a host or test may point it elsewhere.
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(_path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "snek")).FullName;
            set => _path = value;
        }
    }

    // A fixed vertical field of view over a fixed screen size.
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public int pixelWidth = 800, pixelHeight = 450;

        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault();

        float Tan => MathF.Tan(fieldOfView * MathF.PI / 360);
        float Aspect => (float)pixelWidth / pixelHeight;

        public Ray ScreenPointToRay(Vector3 p) => new Ray(transform.position, transform.rotation *
            new Vector3((2 * p.x / pixelWidth - 1) * Tan * Aspect, (2 * p.y / pixelHeight - 1) * Tan, 1));

        // z is the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            return new Vector3((l.x / l.z / (Tan * Aspect) + 1) * pixelWidth / 2, (l.y / l.z / Tan + 1) * pixelHeight / 2, l.z);
        }
    }
}
