/*
 * Runs the endless course around the Snek. Each frame it reads the Snek's state to show or hide
 * buttons and distance texts, and it spawns land with random hazards ahead of the camera,
 * mountains ahead of the Snek, and glaciers while on rails. Objects left far behind are destroyed.
 * Spawned objects are tracked in two lists, and each spawner remembers its last position so the
 * next piece lands a fixed step further on. Settings and scores are saved to a binary file, and a
 * nested binder limits which types that file may rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.Runtime.Serialization;
using Assets.scripts;
using UnityEngine.UI;

public class GameController : MonoBehaviour {

    public GameObject MyCamera;
    public System.Random Rnd;
    public GameObject LandPrefab, GlacierPrefab, MountainPrefab, TntPrefab, MissilePrefab, RockPrefab, HiScorePrefab, SnekIcon, HornetPrefab;
	/// <summary>
	/// Hazards picked at random for each land segment; TNT is listed twice, so it is chosen two
	/// times in five.
	/// </summary>
	List<GameObject> _itemPrefabs = new List<GameObject>();
	/// <summary>
	/// Land, its items, glaciers and glacier TNT; these are destroyed once more than 80 units
	/// behind the Snek, or on Restart.
	/// </summary>
	List<GameObject> _instances = new List<GameObject>();
    /// <summary>
    /// Background mountains, destroyed once more than 350 units behind the Snek.
    /// </summary>
    List<GameObject> _bgInstances = new List<GameObject>();
	/// <summary>
	/// Newest land and mountain positions; the next of each is placed 30 and 310 units further
	/// along x.
	/// </summary>
	Vector3 _lastLandSpawnPos, _lastMountainSpawnPos;
    public List<GameObject> StartingObjects;
    public GameObject StartingMountain;
    public Text DistanceText, MobileDistanceText, ElevationText;
    public SnekController Snek;
    public SnekData Data;
    public GameObject TapToContinueImage;
    public SoundController Sound;
    /// <summary>
    /// Set by InitializeRails before SpawnGlacier steps on from it.
    /// </summary>
    Vector3 LastGlacierSpawnPos;
    public Sprite SoundEnabledImage, SoundDisabledImage, MusicEnabledImage, MusicDisabledImage;
    public Button SoundToggleButton, MusicToggleButton, ResetButton;
    public GameObject ResultsBlock, ResultsTitle;
    public Text RocksSmashedText, BeesHitText, MaxHeightText, HeavenCountText, DronesClickedText, ExplosivesHitText, HiScoreText, TimesJumpedText, FinalScoreText, SonicBoomText, MobileHiScoreText;
    public GameObject UpButton, RightButton, FireButton;

	// Use this for initialization
	void Start () {

        _lastLandSpawnPos = Vector3.zero;
		_lastMountainSpawnPos = Vector3.zero;
		Rnd = new System.Random();
		_itemPrefabs.Add(TntPrefab);
		_itemPrefabs.Add(TntPrefab);
		_itemPrefabs.Add(MissilePrefab);
		_itemPrefabs.Add(HornetPrefab);
		_itemPrefabs.Add(RockPrefab);

        // Must run before the UI setup below, because that setup reads Data.
        LoadData();

        HiScoreText.text = "Record:" + Data.GetHighScore() + "m";

        InitializeScoreObjs();

        RefreshHighScore();

        Sound.PlaySound(Sounds.title, false);

        if (Data.SoundEnabled)
        {
            SoundToggleButton.GetComponent<Image>().sprite = SoundEnabledImage;
        }
        else
        {
            SoundToggleButton.GetComponent<Image>().sprite = SoundDisabledImage;
        }

        if (Data.MusicEnabled)
        {
            MusicToggleButton.GetComponent<Image>().sprite = MusicEnabledImage;
        }
        else
        {
            MusicToggleButton.GetComponent<Image>().sprite = MusicDisabledImage;
        }

    }
	
	// Update is called once per frame
	void Update () {

        // reset button
        if(Snek.State == SnekState.falling || Snek.State == SnekState.leavingRails || Snek.State == SnekState.rails)
        {
            // Reset is offered only while falling or on or leaving rails; ResetPressed then kills
            // the Snek.
            ResetButton.gameObject.SetActive(true);
        }
        else
        {
            ResetButton.gameObject.SetActive(false);
        }

        // jump trigger
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
        {

            // Space or a click jumps only while falling; the same click is also tested against
            // drones below.
            if (Snek.State == SnekState.falling)
            {
                Snek.Jump();
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            CheckClickOnDrone();
        }

        // close title screen
        if (Snek.State == SnekState.inactive)
        {
            SnekIcon.SetActive(true);

            // Any key, including a click, leaves the title screen and switches the Snek to aiming.
            if (Input.anyKeyDown)
            {
                CloseTitleScreen();
            }
        }

        if(Snek.State == SnekState.aiming)
        {
            EnableControls();
        }
        else
        {
            DisableControls();
        }

        // game gui stuff
        if (Snek.State == SnekState.aiming || Snek.State == SnekState.inactive)
        {
            DistanceText.gameObject.SetActive(false);
        }
        else
        {
            // Distance shows only once the Snek is past x 0. On Android during rails, the else
            // branch hides it and updates the mobile text instead.
            if ((Snek.State == SnekState.falling || Snek.State == SnekState.dead || (Snek.State == SnekState.rails && Application.platform != RuntimePlatform.Android) || Snek.State == SnekState.leavingRails) && Snek.transform.position.x > 0f)
            {
                DistanceText.gameObject.SetActive(true);
                DistanceText.text = Snek.SnekDistance + "m";

                // Elevation appears only above y 9 and never on or leaving rails.
                if(Snek.transform.position.y > 9 && Snek.State != SnekState.rails && Snek.State != SnekState.leavingRails)
                {
                    ElevationText.gameObject.SetActive(true);
                    ElevationText.text = Snek.SnekHeight + "m";
                }
                else
                {
                    ElevationText.gameObject.SetActive(false);
                }
            }
            else
            {
                if(Snek.State == SnekState.rails && Application.platform == RuntimePlatform.Android)
                {
                    DistanceText.gameObject.SetActive(false);
                    MobileDistanceText.text = Snek.SnekDistance + "m";
                }
            }
        }

        // starting sign gone
        if (Snek.transform.position.x > 50f)
        {
            // Start props hide once the Snek is 50 units in, and the start mountain hides at 280;
            // Restart shows both again.
            foreach (GameObject g in StartingObjects)
            {
                g.SetActive(false);
            }
        }

        if (Snek.transform.position.x > 280)
        {
            StartingMountain.SetActive(false);
        }

        CleanupOldItems();

        // spawn more land
        if (MyCamera.transform.position.x > _lastLandSpawnPos.x)
        {
            // Land follows the camera, which sits 6 units ahead of the Snek off the rails. One
            // segment is added per frame while the camera is past the last one.
            SpawnLand();
        }

        // spawn more mountain
        if (Snek.transform.position.x > _lastMountainSpawnPos.x)
        {
            // Each new mountain sits 310 units past the last, at y -50 and z 100. After Start or
            // Restart the first is at x 310.
            GameObject go = Instantiate(MountainPrefab, new Vector3(_lastMountainSpawnPos.x + 310, -50f, 100f), new Quaternion());
            _lastMountainSpawnPos = go.transform.position;
            _bgInstances.Add(go);
        }

        // spawn more glacier
        if(Snek.State == SnekState.rails)
        {
            if (Snek.transform.position.x > LastGlacierSpawnPos.x - 100)
            {
                // Keeps glaciers at least 100 units ahead of the Snek while on rails.
                SpawnGlacier();
            }
        }

	}

    /// <summary>
    /// Puts the first glacier 2 units behind the Snek at height 50, then four more 30 apart. From x
    /// 200 that gives glaciers at 198, 228, 258, 288 and 318, or 118 units of track ahead. On
    /// Android the mobile texts replace the normal ones until EndRailsGui swaps them back.
    /// </summary>
    public void InitializeRails()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            HiScoreText.gameObject.SetActive(false);
            DistanceText.gameObject.SetActive(false);
            MobileHiScoreText.gameObject.SetActive(true);
            MobileDistanceText.gameObject.SetActive(true);
        }

        GameObject go = Instantiate(GlacierPrefab, new Vector3(Snek.transform.position.x - 2, 50, 0), new Quaternion());
        _instances.Add(go);
        LastGlacierSpawnPos = go.transform.position;

        for(int i = 0; i < 4; i++)
        {
            SpawnGlacier();
        }

        Sound.PlaySound(Sounds.wahoo, false);
    }

    public void EndRailsGui()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            HiScoreText.gameObject.SetActive(true);
            DistanceText.gameObject.SetActive(true);
            MobileHiScoreText.gameObject.SetActive(false);
            MobileDistanceText.gameObject.SetActive(false);
        }
    }

	void CleanupOldItems(){

        // if going on rails, the glaciers need to go with you.
        if(Snek.State == SnekState.leavingRails)
        {
            return;
        }

		// Victims are gathered first because removing from a List while foreach walks it throws.
		List<GameObject> tokill = new List<GameObject>();
		foreach(GameObject g in _instances){
			// Only objects behind the Snek by more than 80 count; anything ahead is kept.
			if(Snek.transform.position.x - g.transform.position.x > 80){
				tokill.Add(g);
			}
		}
		foreach(GameObject g in tokill){
			_instances.Remove(g);
			Destroy(g.gameObject);
		}

		List<GameObject> bgsToKill = new List<GameObject>();
		foreach(GameObject g in _bgInstances){
			if(Snek.transform.position.x - g.transform.position.x > 350){
				bgsToKill.Add(g);
			}
		}
		foreach(GameObject g in bgsToKill){
			_bgInstances.Remove(g);
			Destroy(g.gameObject);
		}


	}

	void CloseTitleScreen(){

        Sound.StopSound(Sounds.title);

        Snek.State = SnekState.aiming;
        
		SnekIcon.SetActive(false);
	    
	}

    void CheckClickOnDrone()
    {
        RaycastHit hit;
        // Only the first collider under the click counts. A drone that already has gravity on is
        // ignored, so each drone scores once.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out hit)) {
            if (hit.transform.gameObject.tag == "Drone" && !hit.transform.gameObject.GetComponent<Rigidbody>().useGravity)
            {
                Snek.DronesClicked++;
                // With gravity on, DroneController stops forcing the drone's velocity to 10 units
                // right.
                hit.transform.gameObject.GetComponent<Rigidbody>().useGravity = true;
                hit.transform.gameObject.GetComponent<Rigidbody>().AddForce(Vector3.down * 500);
            }
        }
    }

    /// <summary>
    /// Muting sound also turns music off through ToggleMusic, which saves as well. Turning sound
    /// back on leaves music off.
    /// </summary>
    public void ToggleSound()
    {
        Data.SoundEnabled = !Data.SoundEnabled;

        if (Data.SoundEnabled)
        {
            SoundToggleButton.GetComponent<Image>().sprite = SoundEnabledImage;
        }
        else
        {
            SoundToggleButton.GetComponent<Image>().sprite = SoundDisabledImage;

            if (Data.MusicEnabled)
            {
                ToggleMusic();
            }
        }

        SaveData();

    }

    public void ToggleMusic()
    {
        Data.MusicEnabled = !Data.MusicEnabled;

        if (Data.MusicEnabled)
        {
            MusicToggleButton.GetComponent<Image>().sprite = MusicEnabledImage;
        }
        else
        {
            MusicToggleButton.GetComponent<Image>().sprite = MusicDisabledImage;
        }

        //sound controls bgm for smoothness
        if(Data.MusicEnabled && Data.SoundEnabled)
        {
            // Music restarts only in these states. FlipPitch is called when pitch is above 0.9 on
            // rails, or below 0.9 elsewhere.
            if (Snek.State == SnekState.falling || Snek.State == SnekState.rails || Snek.State == SnekState.leavingRails)
            {
                Sound.PlaySound(Sounds.bgm, false);

                if(Snek.State == SnekState.rails) // in sky
                {
                    if(Sound.BGM.pitch > 0.9f)
                    {
                        Sound.FlipPitch();
                    }
                }
                else // on ground
                {
                    if (Sound.BGM.pitch < 0.9f)
                    {
                        Sound.FlipPitch();
                    }
                }
            }
        }
        else if (!Data.MusicEnabled || !Data.SoundEnabled)
        {
            Sound.StopSound(Sounds.bgm);
        }

        SaveData();

    }

    /// <summary>
    /// Each land segment goes 30 units past the last at y -3, so from zero the first is at x 30.
    /// Rnd.Next(8) &gt; 0 holds for 1 to 7, so seven times in eight one item is dropped 0 to 29
    /// units into the segment.
    /// </summary>
    void SpawnLand(){

        GameObject go = Instantiate(LandPrefab, new Vector3(_lastLandSpawnPos.x + 30, -3, 0), new Quaternion());
		_lastLandSpawnPos = go.transform.position;
		_instances.Add(go);

		// adds random stuff

		if(Rnd.Next(8) > 0){

			GameObject g = _itemPrefabs[Rnd.Next(_itemPrefabs.Count)];
            Vector3 position = new Vector3(go.transform.position.x + Rnd.Next(30), 1, 0);
            Quaternion rotation = new Quaternion();
            

			// Missiles float at y 2 to 6 and hornets at 3 to 7. Rocks get a fixed rotation and sit
			// at y 0 or -0.5. TNT keeps y 1.
			if(g == MissilePrefab){
				position = new Vector3(position.x, Rnd.Next(5) + 2, position.z);
			}

            if(g == RockPrefab)
            {
                rotation = new Quaternion(-90f, 0, 0, 90);
                position = new Vector3(position.x, -Rnd.Next(2) * .5f, position.z);
            }

            if (g == HornetPrefab)
            {
                position = new Vector3(position.x, Rnd.Next(5) + 3, position.z);
            }

            GameObject newItem = Instantiate(g, position, rotation);

			_instances.Add(newItem);


		}


	}

    void SpawnGlacier()
    {

        // Each glacier goes 30 units past the last at height 50. Its TNT sits 5 units in, at one
        // of six depths from z 1 down to -1.5 in steps of 0.5.
        GameObject go = Instantiate(GlacierPrefab, new Vector3(LastGlacierSpawnPos.x + 30, 50, 0), new Quaternion());
        LastGlacierSpawnPos = go.transform.position;
        _instances.Add(go);

        // adds Tnt 
        GameObject obj = Instantiate(TntPrefab, new Vector3(LastGlacierSpawnPos.x + 5, 50.75f, 1 - Rnd.Next(6) * .5f), new Quaternion());
        _instances.Add(obj);
    }

	/// <summary>
	/// Zeroing the spawn positions makes land and mountains regrow from the origin as at Start.
	/// Hi-score markers are in neither list, so they stay.
	/// </summary>
	public void Restart(){

		_lastLandSpawnPos = Vector3.zero;
		_lastMountainSpawnPos = Vector3.zero;

		List<GameObject> toKill = new List<GameObject>();
		foreach(GameObject g in _instances){
			toKill.Add(g);
		}
		foreach(GameObject g in toKill){
			_instances.Remove(g);
			Destroy(g.gameObject);
		}

		List<GameObject> bgToKill = new List<GameObject>();
		foreach(GameObject g in _bgInstances){
			bgToKill.Add(g);
		}
		foreach(GameObject g in bgToKill){
			_bgInstances.Remove(g);
			Destroy(g.gameObject);
		}

		foreach(GameObject obj in StartingObjects){
			obj.SetActive(true);
		}

		StartingMountain.SetActive(true);


	}
    
    public void DisableControls()
    {
        FireButton.SetActive(false);
        RightButton.SetActive(false);
        UpButton.SetActive(false);
    }

    public void EnableControls()
    {
        FireButton.SetActive(true);
        RightButton.SetActive(true);
        UpButton.SetActive(true);
    }

    /// <summary>
    /// Removing the object from the list before destroying it keeps the cleanup passes from meeting
    /// a destroyed object.
    /// </summary>
    public void DestroyInstance(GameObject obj)
    {
        _instances.Remove(obj);
        Destroy(obj);
    }

    /// <summary>
    /// Puts a marker for each stored score at four times its value on x; a score of 25 stands at x
    /// 100.
    /// </summary>
    void InitializeScoreObjs()
    {
        foreach (int x in Data.HiScores)
        {
            Instantiate(HiScorePrefab, new Vector3(x * 4, 0, 0), new Quaternion());
        }
    }

    void RefreshHighScore()
    {
        HiScoreText.text = "Record: " + Data.GetHighScore() + "m";
        MobileHiScoreText.text = HiScoreText.text;
    }

    /// <summary>
    /// The distance is appended only when it beats Data.GetHighScore(); both record texts then
    /// refresh and the data is saved.
    /// </summary>
    public void SubmitScore()
    {
        if(Snek.SnekDistance > Data.GetHighScore())
        {
            Data.HiScores.Add(Snek.SnekDistance);
        }

        RefreshHighScore();

        SaveData();
    }

    public void DropHiScoreMarker()
    {
        Instantiate(HiScorePrefab, new Vector3(Snek.transform.position.x, 0, 0), new Quaternion());
    }

    /// <summary>
    /// Overwrites data.bin under the persistent data path with the whole Data object on each call.
    /// </summary>
    public void SaveData()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/data.bin");
        bf.Serialize(file, Data);
        file.Close();
    }

    /// <summary>
    /// A missing file, read error, failed cast or type refused by SaveDataBinder all leave a fresh
    /// SnekData instead of throwing.
    /// </summary>
    public void LoadData()
    {
        try
        {
            if (File.Exists(Application.persistentDataPath + "/data.bin"))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SaveDataBinder();
                using (FileStream file = File.Open(Application.persistentDataPath + "/data.bin", FileMode.Open))
                {
                    Data = (SnekData)bf.Deserialize(file);
                }
            }
            else
            {
                Data = new SnekData();
            }
        }
        catch
        {
            Data = new SnekData();
        }
    }

    public void ResetPressed()
    {
        Snek.KillSnek();
    }

    // only lets the save file rebuild the game's own data and plain value types
    sealed class SaveDataBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves the stored type name and throws SerializationException for unknown or refused
        /// types; LoadData catches it and starts from defaults.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Unexpected type in save data: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Arrays are judged by element type, and generics pass only as List&lt;&gt; with allowed
        /// arguments, so List&lt;int[]&gt; passes and Dictionary&lt;string,int&gt; fails. Other
        /// types must be primitive, enum, string, decimal, DateTime or from SnekData's assembly.
        /// </summary>
        static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() != typeof(List<>))
                {
                    return false;
                }
                return type.GetGenericArguments().All(IsAllowed);
            }

            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type.Assembly == typeof(SnekData).Assembly;
        }
    }

}
