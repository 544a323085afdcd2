/*
 * A first-person player controller for Unity. Once Init has run (Update and FixedUpdate do nothing
 * before it), FixedUpdate turns look and move input into a camera direction and rigidbody forces,
 * and OnCollisionStay marks the player grounded from contact normals. Update then uses that shared
 * state to play footstep and landing sounds, track falls, toggle look inversion and the
 * flashlight, jump, and drive block building through BuildProbe. FixedUpdate clears the grounded
 * flag 0.1 s after the last floor contact, and it computes the footstep volume that Update reads.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(AudioSource))]
public class Player : MonoBehaviour
{
    /// <summary>
    /// Assigned only by Init, and only while still null, so the first instance to initialise keeps
    /// it.
    /// </summary>
    public static Player Singleton;

    private AudioSource my_audio;
    private Rigidbody my_rigidbody;
    private BoxCollider my_collider;

    public AudioClip sfx_landing;
    public Light Flashlight;

    private Vector3 character_velocity;
    private Vector3 character_reset_position;

    private Vector2 view_angle;

    private Vector3 position_last_update;

    private float fall_distance;
    private float fall_time;
    private float last_grounded_time;

    /// <summary>
    /// Slot 0 always holds block id 0, and DoBuilding refuses to build while slot 0 is selected;
    /// the other slots are library ids flagged for inventory.
    /// </summary>
    private ushort[] inventory;
    private int inventory_selected;

    /// <summary>
    /// Written in FixedUpdate from the current speed and read in Update when a footstep fires.
    /// </summary>
    private float footfall_volume;
    private float footstep_distance;

    /// <summary>
    /// Set by OnCollisionStay on floor contact, and cleared by FixedUpdate once 0.1 s pass without
    /// one.
    /// </summary>
    private bool is_grounded;
    private bool is_supported;
    /// <summary>
    /// Set when a floor contact follows an airborne period, and consumed by the next Update to play
    /// the landing sound.
    /// </summary>
    private bool just_landed;

    private bool invert_look;
    private bool flashlight_on;
    private bool init_done;

    /* Settings */
    public float FlySpeed = 0.15f;
    public float EyeHeight = 1.65f;
    public float FootstepDistance = 1.0f;
    public float MovementSpeed = 1.0f;
    public float AirControl = 1.0f;
    public float JumpPower = 25.0f;
    public float SprintFactor = 1.5f;
    public float BuildReach = 6.0f;

    public bool Flying { get; set; }

    public Vector3 character_head_position { get; internal set; }
    public Vector3 character_heading { get; internal set; }
    public Vector3Int character_coord { get; internal set; }

    public float character_speed { get; internal set; }

    public string character_state { get; internal set; }
    public string character_facing { get; internal set; }

    private BlockType _block_standing_on;

    private List<Collider> m_collisions = new List<Collider>();

    /// <summary>
    /// Public Methods
    /// </summary>

    public Vector3 Position()
    {
        return transform.position;
    }

    public Vector2 ViewAngle()
    {
        return view_angle;
    }

    public void ViewAngleSet(Vector2 new_view_angle)
    {
        view_angle = new_view_angle;
    }

    /// <summary>
    /// Make all the footstep noises.
    /// </summary>
    public void Footfall(float volume)
    {
        // Airborne footsteps are dropped, but Update has already reset footstep_distance, so the
        // step is lost rather than deferred.
        if (!is_grounded)
        {
            return;
        }

        // The pitch set here persists on the AudioSource, which is why the flashlight click resets
        // it to 1.0 before playing.
        my_audio.pitch = 0.6f + (Rando.Sample() * 0.9f);

        // Silent when the block underneath has not been looked up yet or has no step clip; the
        // volume is scaled to 15%.
        if (_block_standing_on != null && _block_standing_on.sound_step != null)
        {
            my_audio.PlayOneShot(_block_standing_on.sound_step, volume * 0.15f);
        }
    }

    /// <summary>
    /// Init
    /// </summary>
    public void Init()
    {
        Console.Message($"Initializing player...");

        if (Singleton == null)
        {
            Singleton = this;
        }

        List<Vector2> viable_spawns = new List<Vector2>();

        my_collider = GetComponent<BoxCollider>();
        my_audio = GetComponent<AudioSource>();
        my_rigidbody = GetComponent<Rigidbody>();

        // Respawn returns here unless Spawn later replaces it.
        character_reset_position = transform.position;
        character_head_position = transform.position + new Vector3(0, EyeHeight, 0);

        // Starts the 0.1 s grounded timeout and the fall_time clock from the moment of
        // initialisation.
        last_grounded_time = Time.time;

        Flying = false;
        is_grounded = false;

        List<ushort> l_inv = new List<ushort>();

        // Id 0 in slot 0 acts as an empty hand, since Build requires inventory_selected > 0.
        l_inv.Add(0);

        for (int i = 0; i < LibraryBlocks.LibrarySize(); i++)
        {
            BlockType bt = LibraryBlocks.Lookup(i);

            if (bt.inventory)
            {
                l_inv.Add((ushort)i);
            }
        }

        inventory = l_inv.ToArray();
        inventory_selected = 0;

        init_done = true;
    }


    /// <summary>
    /// DoBuilding
    /// </summary>
    private void DoBuilding()
    {
        // Place / Remove Block

        float scrollwheel = Input.GetAxis("Mouse ScrollWheel");

        // Rounds away from zero, so any non-zero scroll moves at least one slot, e.g. 0.1 gives 1,
        // -0.1 gives -1 and 2.3 gives 3.
        int selector = (int)(scrollwheel > 0 ? Mathf.Ceil(scrollwheel) : Mathf.Floor(scrollwheel));

        if (selector != 0)
        {
            inventory_selected += selector;
            // C# % keeps the dividend's sign, so the next line wraps negatives; with 5 slots, 0 -
            // 1 gives -1 % 5 = -1, then +5 = 4, the last slot.
            inventory_selected %= inventory.Length;
            if (inventory_selected < 0) { inventory_selected += inventory.Length; }

            BuildProbe.Singleton.SetBlock(inventory[inventory_selected]);
        }

        // Building needs a valid probe target and a non-empty slot; digging only needs a valid
        // target.
        if (BuildProbe.Singleton.valid && Input.GetButtonDown("Interact") && inventory_selected > 0)
        {
            BuildProbe.Singleton.Build();
        }

        if (BuildProbe.Singleton.valid && Input.GetButtonDown("Dig"))
        {
            BuildProbe.Singleton.Dig();
        }

        // Picks the inventory slot matching the block under the cursor. If the probe is invalid or
        // no slot matches, slot 0 is chosen.
        if (Input.GetButtonDown("Select"))
        {
            if (BuildProbe.Singleton.valid)
            {
                inventory_selected = 0;

                for (int i = 0; i < inventory.Length; i++)
                {
                    if (inventory[i] == BuildProbe.Singleton.id_cursor)
                    {
                        inventory_selected = i;
                        break;
                    }
                }
            }
            else
            {
                inventory_selected = 0;
            }

            BuildProbe.Singleton.SetBlock(inventory[inventory_selected]);
        }
    }

    /// <summary>
    /// Main update.
    /// (Ticks less frequently than FixedUpdate.)
    /// </summary>
    private void Update()
    {

        if (!init_done)
        {
            return;
        }

        // Accumulates distance moved since the previous Update. position_last_update is only
        // refreshed further down, after the fall check has also used it.
        footstep_distance += (position_last_update - transform.position).magnitude;

        if (footstep_distance > FootstepDistance)
        {
            // Keeps the remainder, so at most one footstep fires per frame; e.g. FootstepDistance
            // 1.0 and 1.3 accumulated leaves 0.3.
            footstep_distance %= FootstepDistance;
            Footfall(footfall_volume);
        }

        if (just_landed)
        {
            just_landed = false;
            // InverseLerp clamps to 0..1: falls of 0.2 s or less are silent, 2 s or more are full
            // volume, and 1.1 s gives 0.5.
            float volume = Mathf.InverseLerp(0.2f, 2.0f, fall_time);
            my_audio.PlayOneShot(sfx_landing, volume);
        }

        // Track fall distance
        if (transform.position.y <= position_last_update.y && !is_grounded)
        {
            // Adds the drop made this frame while airborne; rising or being grounded resets the
            // total below.
            fall_distance += position_last_update.y - transform.position.y;
        }
        else
        {
            fall_distance = 0;
        }

        // General buttons

        if (Input.GetKeyDown(KeyCode.I))
        {
            invert_look = !invert_look;
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            flashlight_on = !flashlight_on;

            // The clip is loaded through Resources on every press.
            AudioClip sfx_click = Resources.Load<AudioClip>("sounds/ui_click");
            my_audio.pitch = 1.0f;
            my_audio.PlayOneShot(sfx_click, 1.0f);
        }

        if (Input.GetButtonDown("Jump") && !Flying && is_grounded)
        {
            // A single force push on the press frame, applied only when walking and grounded.
            my_rigidbody.AddForce(new Vector3(0f, JumpPower, 0f));
        }

        // Must run after the footstep and fall calculations above, which compare against the
        // previous frame's position.
        position_last_update = transform.position;
        // Aims the light at a point 5 units ahead of the eye along the camera's forward. The eye
        // position comes from the last FixedUpdate.
        Flashlight.transform.LookAt(character_head_position + (Camera.main.transform.forward * 5f));

        if (flashlight_on)
        {
            // The light is switched off by turning it black, not by disabling it.
            Flashlight.color = Color.white;
        }
        else
        {
            Flashlight.color = Color.black;
        }

        DoBuilding();
    }

    /// <summary>
    /// FixedUpdate
    /// </summary>
    private void FixedUpdate()
    {

        // Mouse Y is added negated unless invert_look is set; the LookY axis is never inverted.
        float look_dir = invert_look ? 1 : -1;

        if (!init_done)
        {
            return;
        }

        // View vector

        if (Hud.Singleton.mouse_grab && !Console.Visible())
        {
            // Look input is read only while the HUD holds the mouse and the console is hidden.
            // Pitch is then clamped to ±85 degrees.
            view_angle.y += Input.GetAxis("LookY") + (Input.GetAxis("Mouse Y") * look_dir);
            view_angle.x += Input.GetAxis("LookX") + Input.GetAxis("Mouse X");
            view_angle.y = Mathf.Clamp(view_angle.y, -85f, 85f);
        }

        Vector2 flatv2 = Vector2Extensions.FromAngle(view_angle.x);
        // Pitch is offset by 90 degrees before conversion. Its x scales the horizontal heading and
        // its y becomes the vertical part of view_vec.
        Vector2 pitch = Vector2Extensions.FromAngle(view_angle.y + 90f);

        Vector3 flatv3 = new Vector3(flatv2.x, 0.0f, flatv2.y);
        Vector3 view_vec = new Vector3(flatv2.x * pitch.x, pitch.y, flatv2.y * pitch.x);

        Vector2 move_vec = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));

        // Movement
        Vector3 character_move_vec = Vector3.zero;

        // Flying turns off gravity and the collider, so OnCollisionStay stops firing and the
        // player moves along the full view direction.
        if (Flying)
        {
            fall_time = 0;
            // Keeping last_grounded_time current holds fall_time near zero for the whole flight.
            last_grounded_time = Time.time;
            is_grounded = false;

            my_rigidbody.useGravity = false;
            my_collider.enabled = false;

            // Forward is view vector when flying
            character_move_vec += view_vec * move_vec.y;
            character_move_vec += Camera.main.transform.right * move_vec.x;
        }
        else
        {
            my_rigidbody.useGravity = true;
            my_collider.enabled = true;

            // Forward is projected view vector when walking
            character_move_vec += flatv3 * move_vec.y;
            character_move_vec += flatv3.TurnedRightY() * move_vec.x;

            // Clamp velocity
            Vector3 my_velocity = my_rigidbody.velocity;
            Vector2 flat_velocity = new Vector2(my_velocity.x, my_velocity.z);

            float flat_magnitude = flat_velocity.magnitude;

            // Caps horizontal speed while keeping vertical speed; e.g. MovementSpeed 1 and
            // velocity (3, -2, 4) has flat magnitude 5, which becomes (0.6, -2, 0.8).
            if (flat_magnitude > MovementSpeed)
            {
                flat_velocity = flat_velocity.normalized * (MovementSpeed);
                my_rigidbody.velocity = new Vector3(flat_velocity.x, my_velocity.y, flat_velocity.y);
            }
        }

        // Normalize movement
        character_speed = character_move_vec.magnitude;

        // Diagonal input such as (1, 1) has magnitude 1.414 and is normalised to 1, so diagonal
        // movement is not faster.
        if (character_speed > 1.0f)
        {
            character_move_vec.Normalize();
            character_speed = 1.0f;
        }

        // The multipliers below stack: flying and running with SprintFactor 1.5 gives 1 × 1.5 × 2
        // = 3, while airborne walking uses AirControl instead of sprint.
        bool running = Input.GetButton("Run");

        // Add sprint factor
        if (running)
        {
            if (is_grounded || Flying)
            {
                character_speed *= SprintFactor;
            }
        }

        // Add flying
        if (Flying)
        {
            character_speed *= 2.0f;
        }

        // Impose aircontrol if airborne
        if (!Flying && !is_grounded)
        {
            character_speed *= AirControl;
        }

        // Footsteps are silent at speed 0.5 or below and full volume at 1 or above.
        footfall_volume = Mathf.InverseLerp(0.5f, 1f, Mathf.Abs(character_speed));

        if (is_grounded || Flying)
        {
            // Cuts horizontal velocity to a quarter each fixed step on the ground or in flight,
            // and vertical velocity too when flying, acting as friction before the new force.
            Vector3 v = my_rigidbody.velocity;

            v.x *= 0.25f;
            v.z *= 0.25f;

            if (Flying)
            {
                v.y *= 0.25f;
            }

            my_rigidbody.velocity = v;
        }

        // The final force is direction × speed × MovementSpeed, with the direction already unit
        // length whenever it had been longer than 1.
        my_rigidbody.AddForce(character_move_vec * character_speed * MovementSpeed);

        character_velocity = my_rigidbody.velocity;

        character_head_position = transform.position + new Vector3(0f, EyeHeight, 0f);
        Camera.main.transform.position = character_head_position;
        Camera.main.transform.forward = view_vec;

        // Compass facing from the flat heading with a 0.5 threshold: x is tested before z,
        // positive x is East, positive z is North, and anything else is South.
        if (flatv3.x >= 0.50f) { character_facing = "East"; }
        else if (flatv3.x <= -0.50f) { character_facing = "West"; }
        else if (flatv3.z >= 0.50f) { character_facing = "North"; }
        else { character_facing = "South"; }

        // The first matching branch wins, so Flying overrides Falling, and Falling overrides the
        // speed-based states.
        if (Flying)
        {
            character_state = "Flying";
        }
        else if (!is_supported && character_velocity.y < -0.1f)
        {
            character_state = "Falling";
        }
        else if (character_speed == 0f)
        {
            character_state = "Standing";
        }
        else if (running)
        {
            character_state = "Running";
        }
        else
        {
            character_state = "Walking";
        }

        // Seconds since the last floor contact; the next landing sound uses it.
        fall_time = Time.time - last_grounded_time;
        is_supported = false;

        // OnCollisionStay only ever sets the grounded flag, so it expires here 0.1 s after contact
        // stops.
        if ((Time.time - last_grounded_time) > 0.1f)
        {
            is_grounded = false;
        }

        // Run things run when player moves across block boundaries

        Vector3Int new_pos = new Vector3Int((int)transform.position.x, (int)transform.position.y, (int)transform.position.z);

        // The cast truncates toward zero. The block below is looked up only when this cell
        // changes.
        if (new_pos != character_coord)
        {
            character_coord = new_pos;

            // Looks up the block one cell below the player's cell and caches its type for
            // Footfall.
            ushort new_block = World.Singleton.GetBlock(character_coord.x, character_coord.y - 1, character_coord.z).id;
            _block_standing_on = LibraryBlocks.Lookup(new_block);
        }
    }

    /// <summary>
    /// Unity calls this on each physics step for every collider still in contact.
    /// </summary>
    private void OnCollisionStay(Collision collision)
    {
        ContactPoint[] points = collision.contacts;

        bool floor = false;
        bool wall = false;

        for (int i = 0; i < points.Length; i++)
        {
            // A normal with y above 0.33 counts as floor; only an exactly horizontal normal counts
            // as wall, and other slopes set neither.
            if (points[i].normal.y > 0.33f)
            {
                floor = true;
            }
            else if (points[i].normal.y == 0)
            {
                wall = true;
            }
        }

        if (floor)
        {
            // Only the airborne-to-grounded transition triggers the landing sound. Resetting step
            // distance stops a footstep from firing on the same touchdown.
            if (!is_grounded)
            {
                just_landed = true;
                footstep_distance = 0;
            }

            is_grounded = true;
            last_grounded_time = Time.time;
        }
        else if (wall)
        {
            // Touching a wall with no floor contact zeroes horizontal velocity and keeps vertical
            // velocity.
            my_rigidbody.velocity = new Vector3(0f, my_rigidbody.velocity.y, 0f);
        }
    }

    /// <summary>
    /// Spawn
    /// Called by a spawn trigger, or the post engine initialized state.
    /// </summary>
    public void Spawn(Vector3 position)
    {
        // Also becomes the Respawn target. Grounded state and the fall clock restart as in Init.
        this.transform.position = position;
        this.character_reset_position = position;
        character_head_position = transform.position + new Vector3(0, EyeHeight, 0);
        // Setting the coordinate here means FixedUpdate's cell-change test does not fire for the
        // spawn cell itself.
        character_coord = new Vector3Int((int)transform.position.x, (int)transform.position.y, (int)transform.position.z);
        last_grounded_time = Time.time;
        Flying = false;
        is_grounded = false;
    }

    /// <summary>
    /// Respawn
    /// </summary>
    public void Respawn()
    {
        // Returns to the last Spawn position, or to the Init position if Spawn was never called.
        Spawn(character_reset_position);
    }
}
