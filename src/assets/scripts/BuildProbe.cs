using UnityEngine;

// The cursor of the building: the first block that is not empty in front of the camera,
// within the player's reach. Builds in the empty cell before it, and digs it.
public class BuildProbe : MonoBehaviour
{
  public static BuildProbe Singleton;

  // Length of a step along the view.
  public float StepLength = 0.05f;

  public bool valid { get; private set; }
  public ushort id_cursor { get; private set; }

  private Vector3Int _cursor;
  private Vector3Int _place;
  private ushort _id_build;
  private AudioSource _audio;

  void Awake()
  {
    Singleton = this;
    _audio = GetComponent<AudioSource>();
  }

  void Update()
  {
    valid = false;
    if (Player.Singleton == null)
      return;

    Transform eye = Camera.main.transform;
    Vector3Int last = Vector3Int.FloorToInt(eye.position);
    for (float d = 0f; d <= Player.Singleton.BuildReach; d += StepLength)
    {
      Vector3Int cell = Vector3Int.FloorToInt(eye.position + eye.forward * d);
      ushort id = World.Singleton.GetBlock(cell.x, cell.y, cell.z).id;
      if (id != 0)
      {
        valid = true;
        id_cursor = id;
        _cursor = cell;
        _place = last;
        return;
      }
      last = cell;
    }
  }

  // The block that Build() puts.
  public void SetBlock(ushort id)
  {
    _id_build = id;
  }

  public void Build()
  {
    World.Singleton.SetBlock(_place, _id_build);
    Play(LibraryBlocks.Lookup(_id_build).sound_place);
  }

  public void Dig()
  {
    BlockType type = LibraryBlocks.Lookup(id_cursor);
    World.Singleton.SetBlock(_cursor, 0);
    Play(type.sound_break);
    valid = false;
  }

  private void Play(AudioClip clip)
  {
    if (clip != null)
      _audio.PlayOneShot(clip);
  }
}
