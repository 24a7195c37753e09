/*
 * Drives the player body of a slingshot game through the SnekState values: aiming turns a target
 * around the body, Fire launches it, and each physics step caps speeds, tracks the bounce apex and
 * sends the body to the rails above height 60. A long stall on the ground ends the run. Collisions
 * with tagged objects change velocity and raise the counters that KillSnek shows on the
 * GameController's results panel. After that, any key calls ResetSnek to return to aiming. Start
 * must run first because it caches the Rigidbody and the start position that the physics and reset
 * code use.
 */
using Assets.scripts;
using UnityEngine;
using UnityEngine.UI;

public enum SnekState
{
    active,
    /// <summary>
    /// Shares the value of active, so falling and active are the same state and any check against
    /// active also matches falling.
    /// </summary>
    falling = active,
    dead,
    inactive,
    aiming,
    rails,
    leavingRails
}

public class SnekController : MonoBehaviour
{
    public GameController Game;
    public SnekState State;
    public GameObject Target;
    public GameObject TargetLine;
    public GameObject LeftBand;
    public GameObject RightBand;
    public GameObject Body;
    public GameObject Head;
    public Button RotateUpButton;
    public Button RotateRightButton;
    public Button FireButton;
    public GameObject LeftPole;
    public GameObject RightPole;
    public GameObject CobaltParticles;
    public Material Cobalt;
    public Material SnekMaterial;
    public float MaxHorizontalSpeed;
    public float MaxVerticalDropSpeed;
    public float MaxVerticalSpeed;
    public GameObject ExplosionPrefab;
    public GameObject ExplosionRockPrefab;

    Vector3 _initPos;
    Rigidbody _rigidbody;
    // Velocity of the last calculation. Used for keeping momentum after some collisions.
    Vector3 _lastVelocity;
    /// <summary>
    /// Highest y reached since the last collision; OnCollisionEnter turns it into the bounce speed
    /// and then sets it back to 0.
    /// </summary>
    float _lastBounceApex;
    /// <summary>
    /// Seconds the body may stay slower than 0.2 along x before it can die; it is refilled to 1
    /// whenever the body moves faster.
    /// </summary>
    float _deathTimer = 1f;
    /// <summary>
    /// Time spent on the current rails run; it raises the rails speed and is cleared when a
    /// firework ends the run.
    /// </summary>
    float _railsTimer = 0;

    /// <summary>
    /// The x position is truncated to int before the integer division by 4, so x = 10.7 gives 10 /
    /// 4 = 2.
    /// </summary>
    public int SnekDistance => (int)transform.position.x / 4;

    /// <summary>
    /// The offset y is truncated before the integer division by 3, so y = 10 gives 9.25, then 9,
    /// then 3.
    /// </summary>
    public int SnekHeight => (int)(transform.position.y - 0.75f) / 3;
    /// <summary>
    /// Amount of bits of rock smashed.
    /// </summary>
    public int RocksSmashed = 0;
    /// <summary>
    /// Amount of killer bees hit
    /// </summary>
    public int BeesHit = 0;
    /// <summary>
    /// Max height achieved
    /// </summary>
    public int MaxHeight = 0;
    /// <summary>
    /// Amount of times the rails were reached.
    /// </summary>
    public int HeavenCount = 0;
    /// <summary>
    /// Amount of Drones, hot n ready.
    /// </summary>
    public int DronesClicked = 0;
    /// <summary>
    /// Amount of explosions triggered by firworks or drone.
    /// </summary>
    public int ExplosivesHit = 0;
    /// <summary>
    /// The amount of times SNEK jumped
    /// </summary>
    public int TimesJumped = 0;
    /// <summary>
    /// The amount of cobalt sonic booms
    /// </summary>
    public int SonicBooms = 0;
    // While above zero, snek cannot die.
    float _startCounter = 1.5f;

    private void Start()
    {
        // Fire and the aiming and active handling in Update ignore the body until ResetSnek sets
        // aiming.
        State = SnekState.inactive;
        // ResetSnek puts the body back at this stored position.
        _initPos = transform.position;
        _rigidbody = GetComponent<Rigidbody>();
        FireButton.onClick.AddListener(Fire);
        _rigidbody.maxDepenetrationVelocity = 0;
    }

    private void CobaltEffect()
    {
        SonicBooms++;
        ChangeMaterial(Cobalt);
    }

    public void ChangeMaterial(Material mat)
    {
        foreach (Transform child in Body.transform)
        {
            child.gameObject.GetComponent<Renderer>().material = mat;
        }
        Head.GetComponent<Renderer>().material = mat;
    }

    private void FixedUpdate()
    {
        if (State != SnekState.rails && State != SnekState.leavingRails)
        {
            // Stored before any clamp so collisions can restore the horizontal speed the body had
            // in the step before impact.
            _lastVelocity = _rigidbody.velocity;
            // Update last bounce apex point.
            if (transform.position.y > _lastBounceApex)
            {
                // MaxHeight only changes while the body is rising, counted in SnekHeight units of
                // 3 world units.
                if (SnekHeight > MaxHeight)
                {
                    MaxHeight = SnekHeight;
                }
                _lastBounceApex = transform.position.y;
            }
            else if (transform.position.y > 60)
            {
                // Reached only on a step where the body is above 60 but no longer climbing past
                // its apex, so it enters the rails at the top of the climb.
                HeavenCount++;
                MoveToRails();
            }

            // Cap fall speed so you dont get off-screen
            if (_rigidbody.velocity.y < -MaxVerticalDropSpeed)
            {
                _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, -MaxVerticalDropSpeed, _rigidbody.velocity.z);
            }
            if (_rigidbody.velocity.y > MaxVerticalSpeed)
            {
                _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, MaxVerticalSpeed, _rigidbody.velocity.z);
            }
            // Above height 2, a body slower than 3 along x gets a push of 1 along x every physics
            // step.
            if (transform.position.y > 2)
                if (_rigidbody.velocity.x < 3)
                {
                    _rigidbody.AddForce(new Vector3(1, 0, 0));
                }
            // Over the cap, the x speed is clamped and z is zeroed. The particles, the cobalt
            // material and the SonicBooms count fire on every step that starts above the cap, not
            // once per boom.
            if (_rigidbody.velocity.x > MaxHorizontalSpeed)
            {
                _rigidbody.velocity = new Vector3(MaxHorizontalSpeed, _rigidbody.velocity.y, 0);
                CobaltParticles.GetComponent<ParticleSystem>().Emit(50);
                CobaltEffect();
            }
            if (_rigidbody.velocity.x < 0.2)
            {
                // Time.deltaTime is the fixed step here. The timer drains in any state, but death
                // also needs the active state, the start grace period spent, the body below y 1
                // and the timer under 0. That means about one second stalled on the ground.
                _deathTimer -= Time.deltaTime;
                // Die if too slow for too long
                if (State == SnekState.active
                    && _startCounter <= 0)
                    if (transform.position.y < 1 && _deathTimer < 0)
                    {
                        KillSnek();
                    }
            }
            else
            {
                _deathTimer = 1f;
            }
            // Pins the body to the z = 0 plane outside the rails, where z steering is allowed.
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);
        }
        else if (State == SnekState.leavingRails)
        {
            // Gravity returns as soon as the run ends, and the apex keeps rising until the first
            // step that is not higher.
            _rigidbody.useGravity = true;
            if (transform.position.y > _lastBounceApex)
            {
                _lastBounceApex = transform.position.y;
            }
            else
            {
                // The body is dropped to 50 with its vertical speed cleared. Setting the
                // apex to 60 keeps it at or above that value, so the same fall does not count as a
                // new rails entry.
                transform.position = new Vector3(transform.position.x, 50, transform.position.z);
                _lastBounceApex = 60;
                _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, 0, _rigidbody.velocity.z);
                State = SnekState.active;
            }

        }
        else
        {
            // Gravity is off and vertical speed is held at 0, while the x speed grows as 10 plus
            // half the seconds spent, so 12 after 4 seconds. The spin is forced to a fixed rate.
            _railsTimer += Time.deltaTime;
            _rigidbody.useGravity = false;
            _rigidbody.velocity = new Vector3(10 + (_railsTimer * 0.5f), 0, _rigidbody.velocity.z);
            _rigidbody.angularVelocity = Vector3.back * 20;
        }
    }

    /// <summary>
    /// Shows the results panel filled from the counters and submits the score. It then freezes the
    /// body as kinematic at y 0.8 on the z = 0 plane and swaps the music for the finish sound.
    /// </summary>
    public void KillSnek()
    {
        State = SnekState.dead;
        Game.BeesHitText.gameObject.SetActive(true);
        Game.DronesClickedText.gameObject.SetActive(true);
        Game.ExplosivesHitText.gameObject.SetActive(true);
        Game.HeavenCountText.gameObject.SetActive(true);
        Game.MaxHeightText.gameObject.SetActive(true);
        Game.RocksSmashedText.gameObject.SetActive(true);
        Game.TimesJumpedText.gameObject.SetActive(true);
        Game.TapToContinueImage.SetActive(true);
        Game.FinalScoreText.gameObject.SetActive(true);
        Game.SonicBoomText.gameObject.SetActive(true);
        Game.ResultsTitle.SetActive(true);
        Game.ResultsBlock.SetActive(true);
        Game.ResultsBlock.transform.SetAsFirstSibling();

        Game.BeesHitText.text = $"Wasp Stings: {BeesHit}";
        Game.DronesClickedText.text = $"Drones Dropped: {DronesClicked}";
        Game.ExplosivesHitText.text = $"Explosives Hit: {ExplosivesHit}";
        Game.HeavenCountText.text = $"Glacier Visits: {HeavenCount}";
        Game.MaxHeightText.text = $"Peak Height: {MaxHeight}m";
        Game.RocksSmashedText.text = $"Rocks Smashed: {RocksSmashed}";
        Game.TimesJumpedText.text = $"Times Jumped: {TimesJumped}";
        Game.FinalScoreText.text = $"Final Distance: {SnekDistance}m";
        Game.SonicBoomText.text = $"Sonic Booms: {SonicBooms}";
        Game.ElevationText.gameObject.SetActive(false);

        Game.SubmitScore();
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.angularVelocity = Vector3.zero;
        _rigidbody.isKinematic = true;
        transform.position = new Vector3(transform.position.x, 0.8f, 0);
        // A pitch under 0.9 means the lowered pitch is still on, so it is flipped back before the
        // music stops.
        if (Game.Sound.BGM.pitch < 0.9)
        {
            Game.Sound.FlipPitch();
        }
        Game.Sound.PlaySound(Sounds.snekTada);
        Game.Sound.StopSound(Sounds.bgm);
    }

    /// <summary>
    /// Switches to the rails state, turns on the gyro that Update reads for z steering, flips the
    /// music pitch and places the body at height 50.75.
    /// </summary>
    private void MoveToRails()
    {
        State = SnekState.rails;
        Input.gyro.enabled = true;
        Game.Sound.FlipPitch();
        transform.position = new Vector3(transform.position.x, 50.75f, 0);
        Game.InitializeRails();
    }

    private void Update()
    {
        
        // Releasing the mouse or touch clears the flags set by RotateUpPressed and
        // RotateDownPressed, so a held button keeps turning the target every frame until release.
        if (Input.GetMouseButtonUp(0))
        {
            _downPressed = false;
            _upPressed = false;
        }

        // The bands are drawn only while the body is left of the right pole, and each end point is
        // the pole's offset from the body.
        if (transform.position.x < RightPole.transform.position.x)
        {
            RightBand.SetActive(true);
            LeftBand.SetActive(true);
            RightBand.GetComponent<LineRenderer>()
                .SetPosition(1, RightPole.transform.position - transform.position);
            LeftBand.GetComponent<LineRenderer>()
                .SetPosition(1, LeftPole.transform.position - transform.position);
        }
        else
        {
            RightBand.SetActive(false);
            LeftBand.SetActive(false);
        }
        // The target turns 0.5 degrees per frame, so aim speed follows the frame rate.
        if (State == SnekState.aiming)
        {
            Target.SetActive(true);
            if (Input.GetKey(KeyCode.LeftArrow) || _upPressed)
            {
                RotateUp();
            }

            if (Input.GetKey(KeyCode.RightArrow) || _downPressed)
            {
                RotateRight();
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Fire();
            }
            
        }

        else if (State == SnekState.active)
        {
            Target.SetActive(false);
            // Counts down the grace period that blocks death in FixedUpdate; it runs only while
            // active and is refilled while dead.
            _startCounter -= Time.deltaTime;
            
            
            if (transform.position.y > 1)
            {
                // Adds 5 of backward spin every frame while airborne.
                _rigidbody.angularVelocity += Vector3.back * 5;
            }
        }

        if (State == SnekState.dead)
        {
            
            _startCounter = 1.5f;
            // Any key or mouse press starts a new aiming round through ResetSnek.
            if (Input.anyKeyDown)
            {
                ResetSnek();
            }
        }

        if (State == SnekState.rails)
        {
            // The gyro's rotation rate about x, negated, steers along z, and rates within 0.2
            // either way are ignored.
            float pitch = -Input.gyro.rotationRateUnbiased.x;
            int speed = 10;
            // Speed doubles when the body tilts one way while its z speed is not yet moving that
            // way past 0.2. For example, pitch 0.5 with z speed 0 gives speed 20 and a force of 20
            // × 0.5 × 5 = 50 along z.
            if (((pitch > 0.2) && _rigidbody.velocity.z < 0.2) || ((pitch < -0.2) && _rigidbody.velocity.z > -0.2))
            {
                speed *= 2;            
            }
            if (pitch > 0.2 || pitch < -0.2)
            {
                _rigidbody.AddForce(Vector3.forward * speed * pitch * 5);
            }
            // Arrow keys push with speed 10, or 20 when opposing the current z motion. The speed
            // variable is shared, so a gyro doubling plus a key doubling gives 40.
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                if (_rigidbody.velocity.z < 0)
                {
                    speed *= 2;
                }
                _rigidbody.AddForce(Vector3.forward * speed);
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                if (_rigidbody.velocity.z > 0)
                {
                    speed *= 2;
                }
                _rigidbody.AddForce(Vector3.back * speed);
            }
            // Keeps the rails lane between z = -2 and z = 2.
            if (transform.position.z > 2)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, 2);
            }
            if (transform.position.z < -2)
            {
                transform.position = new Vector3(transform. position.x, transform.position.y, -2);
            }
        }

    }

    /// <summary>
    /// Hides the results, zeroes all eight counters and restores the normal material. It has the
    /// GameController mark the high score and restart, then returns the body to its start in the
    /// aiming state.
    /// </summary>
    public void ResetSnek()
    {
        Game.BeesHitText.gameObject.SetActive(false);
        Game.DronesClickedText.gameObject.SetActive(false);
        Game.ExplosivesHitText.gameObject.SetActive(false);
        Game.HeavenCountText.gameObject.SetActive(false);
        Game.MaxHeightText.gameObject.SetActive(false);
        Game.RocksSmashedText.gameObject.SetActive(false);
        Game.TimesJumpedText.gameObject.SetActive(false);
        Game.FinalScoreText.gameObject.SetActive(false);
        Game.SonicBoomText.gameObject.SetActive(false);
        Game.ResultsTitle.SetActive(false);
        Game.ResultsBlock.SetActive(false);

        RocksSmashed = 0;
        DronesClicked = 0;
        HeavenCount = 0;
        ExplosivesHit = 0;
        BeesHit = 0;
        MaxHeight = 0;
        TimesJumped = 0;
        SonicBooms = 0;
        ChangeMaterial(SnekMaterial);
        Game.TapToContinueImage.SetActive(false);
        Game.DropHiScoreMarker();
        Game.Restart();
        transform.position = _initPos;
        transform.rotation = new Quaternion();
        // After a death the body is still kinematic here; Fire turns physics back on.
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.angularVelocity = Vector3.zero;
        State = SnekState.aiming;
        TargetLine.SetActive(true);
    }

    /// <summary>
    /// Runs after Update's aiming rotation, so the aim line ends at the target's position for this
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        if (State == SnekState.aiming)
        {
            TargetLine.SetActive(true);
            Target.SetActive(true);
            TargetLine.GetComponent<LineRenderer>()
                .SetPosition(1, Target.transform.position - transform.position);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Hornet")
        {
            BeesHit++;
            // Disabling the hornet's collider stops the same hornet from counting again; the hit
            // halves the x and y speed.
            other.gameObject.GetComponent<Collider>().enabled = false;
            _rigidbody.velocity = new Vector3(_rigidbody.velocity.x * 0.5f, _rigidbody.velocity.y * 0.5f,
                _rigidbody.velocity.z);
            Game.Sound.PlaySound(Sounds.bee);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Any collision after a climb above 1 causes a bounce. The x speed comes from the step
        // before impact, z is cleared, and y becomes 0.4 times the apex capped at 110. An apex of
        // 50 gives 20 upward, and the cap allows at most 44.
        if (_lastBounceApex > 1 && State != SnekState.rails)
        {
            if (_lastBounceApex > 110)
            {
                _lastBounceApex = 110;
            }
            _rigidbody.velocity = Vector3.right * _lastVelocity.x;
            _rigidbody.velocity += Vector3.up * _lastBounceApex * 0.4f;
            Game.Sound.PlaySound(Sounds.groundHit);
        }

        // The tag effects below add to the bounce velocity set above, because the bounce runs
        // first.
        if (collision.gameObject.tag == "Fireworks")
        {
            ExplosivesHit++;
            Instantiate(ExplosionPrefab, collision.transform.position,
                new Quaternion(-90, 0, 0, 90));
            Game.DestroyInstance(collision.gameObject);
            // Restores the pre-impact x speed, then adds 30 up and 10 forward.
            _rigidbody.velocity = new Vector3(_lastVelocity.x, _rigidbody.velocity.y, _rigidbody.velocity.z);
            _rigidbody.velocity += Vector3.up * 30;
            _rigidbody.velocity += Vector3.right * 10;
            Game.Sound.PlaySound(Sounds.fireworks);
            Game.Sound.PlaySound(Sounds.explosion);
            // A firework on the rails ends the run. The state moves to leavingRails so FixedUpdate
            // brings the body down, the pitch is flipped back and the gyro is turned off.
            if (State == SnekState.rails)
            {
                _railsTimer = 0;
                State = SnekState.leavingRails;
                _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, _rigidbody.velocity.y, 0);
                Game.Sound.FlipPitch();
                Game.EndRailsGui();
                Input.gyro.enabled = false;
            }
        }

        else if (collision.gameObject.tag == "Drone")
        {
            ExplosivesHit++;
            Instantiate(ExplosionPrefab, collision.transform.position,
                new Quaternion(-90, 0, 0, 90));
            Game.DestroyInstance(collision.gameObject);
            // Drones add mostly forward speed, 10 up and 30 along x, on top of the current
            // velocity.
            _rigidbody.velocity += Vector3.up * 10;
            _rigidbody.velocity += Vector3.right * 30;
            Game.Sound.PlaySound(Sounds.drone);
            Game.Sound.PlaySound(Sounds.explosion);
        }

        else if (collision.gameObject.tag == "Rock")
        {
            // Rocks only break above 40 along x before impact, and the body keeps 90 percent of
            // that speed, so 50 becomes 45. Slower hits only play the rock sound, and only while
            // alive and below y 1.
            if (_lastVelocity.x > 40)
            {
                RocksSmashed++;
                Instantiate(ExplosionRockPrefab, collision.transform.position,
                    new Quaternion(-90, 0, 0, 90));
                Game.DestroyInstance(collision.gameObject);
                _rigidbody.velocity = new Vector3(_lastVelocity.x * 0.9f, _rigidbody.velocity.y, _rigidbody.velocity.z);
                Game.Sound.PlaySound(Sounds.rockSmash);
            }
            else if (State != SnekState.dead)
            if (transform.position.y < 1)
            {
                Game.Sound.PlaySound(Sounds.rock);
            }
        }
        // Every collision resets the apex, so the next bounce height comes only from the climb
        // after this contact.
        _lastBounceApex = 0;
    }

    /// <summary>
    /// Set by RotateUpPressed and RotateDownPressed and cleared on mouse release in Update.
    /// </summary>
    bool _upPressed = false;
    bool _downPressed = false;

    public void RotateUpPressed()
    {
        _upPressed = true;
    }

    public void RotateDownPressed()
    {
        _downPressed = true;
    }

    /// <summary>
    /// The target stops turning this way once it is within 3 units of the body along x.
    /// </summary>
    void RotateUp()
    {
        if (Target.transform.position.x > transform.position.x + 3)
        {
            Target.transform.RotateAround(transform.position, transform.forward, 0.5f);
        }
    }

    /// <summary>
    /// Turns the target the other way, only while it is above y 0.
    /// </summary>
    void RotateRight()
    {
        if (Target.transform.position.y > 0)
        {
            Target.transform.RotateAround(transform.position, transform.forward, -0.5f);
        }
    }

    void Fire()
    {
        if (State == SnekState.aiming)
        {
            _rigidbody.isKinematic = false;
            _rigidbody.useGravity = true;
            // The force is 1400 along the unit vector to the target, so launch strength does not
            // depend on the target's distance; spin comes from Game.Rnd.
            _rigidbody.AddForce(Vector3.Normalize(Target.transform.position - transform.position) * 1400);
            _rigidbody.AddTorque(new Vector3((float)Game.Rnd.NextDouble() * 360, (float)Game.Rnd.NextDouble() * 360, (float)Game.Rnd.NextDouble() * -360));
            TargetLine.SetActive(false);
            State = SnekState.active;
            Game.Sound.PlaySound(Sounds.rubberBand);
            Game.Sound.PlaySound(Sounds.bgm);
        }
    }

    /// <summary>
    /// Works only below y 0.9 while moving forward faster than 0.2; each jump adds 300 upward force
    /// and counts toward TimesJumped.
    /// </summary>
    public void Jump()
    {
        if (transform.position.y < 0.9)
            if (_rigidbody.velocity.x > 0.2) {
                TimesJumped++;
                _rigidbody.AddForce(Vector3.up * 300);
            }
    }

}
