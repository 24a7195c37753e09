// The host's part, played by the example in place of the Unity player: builds what the Unity scene holds,
// with each field that the scripts read set as the inspector would, runs the frames through the engine
// stand-in, takes the player's input and shows the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    public readonly GameController Game;
    public readonly SnekController Snek;
    public readonly SoundController Sound;
    public readonly Camera Camera;
    // The on-screen buttons by the name a player presses them with.
    public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
    // What the scene wires to a button's press rather than its click: a hold.
    readonly Dictionary<string, Action> _onPress = new Dictionary<string, Action>();
    readonly Transform _canvas;
    readonly Dictionary<AudioSource, (string name, int played)> _sounds = new Dictionary<AudioSource, (string, int)>();

    public Scene(bool android = false)
    {
        PlayerLoop.Clear();
        Application.platform = android ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer;
        _canvas = new GameObject("Canvas").transform;

        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        Camera = camera.AddComponent<Camera>();

        // The snek comes before the game object, so its Update runs first: the key that leaves the
        // title screen does not also fire.
        GameObject snek = Box("Snek", new Vector3(0, 2, 0), Vector3.one);
        snek.AddComponent<Rigidbody>().isKinematic = true;
        Snek = snek.AddComponent<SnekController>();
        camera.AddComponent<CameraController>().Snek = Snek;
        Snek.SnekMaterial = new Material("Snek");
        Snek.Cobalt = new Material("Cobalt");
        Snek.Body = Child("Body", snek);
        for (int i = 1; i <= 3; i++)
            Child("Segment" + i, Snek.Body).AddComponent<Renderer>().material = Snek.SnekMaterial;
        Snek.Head = Child("Head", snek);
        Snek.Head.AddComponent<Renderer>().material = Snek.SnekMaterial;
        Snek.Target = Child("Target", snek, new Vector3(8, 6, 0));
        Snek.TargetLine = Line("TargetLine", snek);
        Snek.LeftBand = Line("LeftBand", snek);
        Snek.RightBand = Line("RightBand", snek);
        GameObject sling = new GameObject("Sling");
        sling.AddComponent<SlingController>();
        Snek.LeftPole = Child("LeftPole", sling, new Vector3(-0.5f, 2, 0));
        Snek.RightPole = Child("RightPole", sling, new Vector3(0.5f, 2, 0));
        Snek.CobaltParticles = new GameObject("CobaltParticles");
        Snek.CobaltParticles.AddComponent<ParticleSystem>();
        Snek.CobaltParticles.AddComponent<CobaltParticleController>().Snek = snek;
        // A launch reaches about 28 units a second; a drone's push passes the horizontal cap, and
        // fireworks on a bounce can pass 60 in height.
        Snek.MaxHorizontalSpeed = 50;
        Snek.MaxVerticalSpeed = 40;
        Snek.MaxVerticalDropSpeed = 40;
        Snek.ExplosionPrefab = Explosion("Explosion");
        Snek.ExplosionRockPrefab = Explosion("RockExplosion");
        Snek.RotateUpButton = UiButton("up", "UpButton");
        Snek.RotateRightButton = UiButton("right", "RightButton");
        Snek.FireButton = UiButton("fire", "FireButton");

        GameObject game = new GameObject("Game");
        Game = game.AddComponent<GameController>();
        Sound = game.AddComponent<SoundController>();
        Snek.Game = Game;
        Sound.Game = Game;
        Game.Snek = Snek;
        Game.Sound = Sound;
        Game.MyCamera = camera;
        foreach (FieldInfo f in typeof(SoundController).GetFields().Where(f => f.FieldType == typeof(AudioSource)))
        {
            AudioSource source = game.AddComponent<AudioSource>();
            f.SetValue(Sound, source);
            _sounds[source] = (f.Name, 0);
        }
        // Only the record shows at first; the game shows the others when it needs them.
        foreach (FieldInfo f in typeof(GameController).GetFields().Where(f => f.FieldType == typeof(Text)))
        {
            GameObject text = Ui(f.Name, f.Name == nameof(GameController.HiScoreText));
            f.SetValue(Game, text.AddComponent<Text>());
        }
        Game.SnekIcon = Ui("TitleIcon", true);
        Game.TapToContinueImage = Ui("TapToContinue", false);
        Game.ResultsBlock = Ui("Results", false);
        Game.ResultsTitle = Ui("ResultsTitle", false);
        Game.UpButton = Snek.RotateUpButton.gameObject;
        Game.RightButton = Snek.RotateRightButton.gameObject;
        Game.FireButton = Snek.FireButton.gameObject;
        Game.ResetButton = UiButton("reset", "ResetButton");
        Game.SoundToggleButton = UiButton("sound", "SoundToggle", true);
        Game.MusicToggleButton = UiButton("music", "MusicToggle", true);
        Game.SoundEnabledImage = new Sprite("sound on");
        Game.SoundDisabledImage = new Sprite("sound off");
        Game.MusicEnabledImage = new Sprite("music on");
        Game.MusicDisabledImage = new Sprite("music off");
        Buttons["sound"].onClick.AddListener(Game.ToggleSound);
        Buttons["music"].onClick.AddListener(Game.ToggleMusic);
        Buttons["reset"].onClick.AddListener(Game.ResetPressed);
        _onPress["up"] = Snek.RotateUpPressed;
        _onPress["right"] = Snek.RotateDownPressed;

        // The starting ground runs under the sling up to x = 15, where the first land piece begins.
        Box("StartingGround", new Vector3(-12.5f, -3, 0), new Vector3(55, 6, 10));
        Game.StartingObjects = new List<GameObject> { Child("Sign", sling, new Vector3(10, 1, 3)), Child("Sign2", sling, new Vector3(40, 1, 3)) };
        Game.StartingMountain = new GameObject("StartingMountain");
        Game.StartingMountain.transform.position = new Vector3(150, -50, 100);
        Game.LandPrefab = Prefab(Box("Land", Vector3.zero, new Vector3(30, 6, 10)));
        // The rails hold the snek by code; a glacier is scenery that the snek drops through on leaving them.
        Game.GlacierPrefab = Prefab(new GameObject("Glacier"));
        Game.MountainPrefab = Prefab(new GameObject("Mountain"));
        Game.TntPrefab = Prefab(Box("TNT", Vector3.zero, Vector3.one, "Fireworks"));
        Game.RockPrefab = Prefab(Box("Rock", Vector3.zero, Vector3.one, "Rock"));
        Game.MissilePrefab = Prefab(Box("Drone", Vector3.zero, Vector3.one, "Drone"));
        Game.MissilePrefab.AddComponent<Rigidbody>().useGravity = false;
        Game.MissilePrefab.AddComponent<DroneController>();
        Game.HornetPrefab = Prefab(Box("Hornet", Vector3.zero, Vector3.one, "Hornet"));
        Game.HornetPrefab.GetComponent<BoxCollider>().isTrigger = true;
        Game.HornetPrefab.AddComponent<Rigidbody>().useGravity = false;
        Game.HornetPrefab.AddComponent<HornetController>();
        Game.HiScorePrefab = Prefab(new GameObject("HiScoreMarker"));
    }

    static GameObject Prefab(GameObject g) => PlayerLoop.AsPrefab(g);

    static GameObject Box(string name, Vector3 at, Vector3 size, string tag = "Untagged")
    {
        GameObject g = new GameObject(name) { tag = tag };
        g.transform.position = at;
        g.AddComponent<BoxCollider>().size = size;
        return g;
    }

    static GameObject Child(string name, GameObject parent, Vector3? at = null)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent.transform);
        g.transform.position = at ?? parent.transform.position;
        return g;
    }

    static GameObject Line(string name, GameObject parent)
    {
        GameObject g = Child(name, parent);
        g.AddComponent<LineRenderer>();
        return g;
    }

    static GameObject Explosion(string name)
    {
        GameObject g = Prefab(new GameObject(name));
        g.AddComponent<ParticleSystem>();
        g.AddComponent<ExplosionController>();
        return g;
    }

    GameObject Ui(string name, bool shown)
    {
        GameObject g = Child(name, _canvas.gameObject);
        g.SetActive(shown);
        g.AddComponent<Image>();
        return g;
    }

    Button UiButton(string key, string name, bool shown = false) => Buttons[key] = Ui(name, shown).AddComponent<Button>();

    public void Frame(KeyCode key = KeyCode.None, bool pressed = false, bool mouseDown = false, bool mouseUp = false, Vector3 mouse = default)
    {
        Input.SetFrame(key, pressed, mouseDown, mouseUp, mouse);
        PlayerLoop.RunFrame();
    }

    public void Wait(int frames) => Hold(KeyCode.None, frames);

    // The key goes down in the first frame and is held to the last.
    public void Hold(KeyCode key, int frames)
    {
        for (int i = 0; i < frames; i++)
            Frame(key, i == 0);
    }

    public void Click(float x, float y)
    {
        Frame(mouseDown: true, mouse: new Vector3(x, y, 0));
        Frame(mouseUp: true, mouse: new Vector3(x, y, 0));
    }

    // Pressed at the screen's corner in the first frame, held, and released after the last, when a
    // button that still shows takes the click.
    public void Press(string button, int frames = 1)
    {
        Button b = Buttons[button];
        if (b.gameObject.activeInHierarchy && _onPress.TryGetValue(button, out Action press))
            press();
        Frame(mouseDown: true);
        Wait(frames - 1);
        if (b.gameObject.activeInHierarchy)
            b.onClick.Invoke();
        Frame(mouseUp: true);
    }

    public string Screen()
    {
        var s = new StringBuilder();
        s.AppendLine($"snek: {Snek.State} at {Snek.transform.position}, skin {Snek.Head.GetComponent<Renderer>().material.name}");
        var shown = new List<string>();
        foreach (Transform t in _canvas)
            if (t.gameObject.activeInHierarchy)
                shown.Add(t.GetComponent<Text>() is Text text ? $"{t.gameObject.name} \"{text.text}\""
                    : t.gameObject.name + (t.GetComponent<Image>().sprite is Sprite sprite ? $" ({sprite.name})" : ""));
        s.AppendLine("shows: " + string.Join(", ", shown));
        var started = new List<string>();
        foreach (var (source, (name, played)) in _sounds.ToList())
        {
            if (source.timesPlayed > played)
                started.Add(name);
            _sounds[source] = (name, source.timesPlayed);
        }
        s.AppendLine("sounds: " + string.Join(", ", started));
        var seen = new List<string>();
        foreach (string tag in new[] { "Drone", "Hornet", "Rock", "Fireworks" })
            foreach (GameObject g in GameObject.FindGameObjectsWithTag(tag))
            {
                Vector3 p = Camera.WorldToScreenPoint(g.transform.position);
                if (p.z > 0 && p.x >= 0 && p.x <= Camera.pixelWidth && p.y >= 0 && p.y <= Camera.pixelHeight)
                    seen.Add($"{tag} at {p.x:F0} {p.y:F0}");
            }
        s.AppendLine("in view: " + string.Join(", ", seen));
        return s.ToString();
    }
}
