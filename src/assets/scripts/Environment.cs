/*
 * Each frame, Update builds a target of sun colour, ambient light, fog and visibility from the
 * player's elevation and the time of day, then blends the current settings toward it and writes
 * them to RenderSettings and the Sun light. Init must run first: until it does, _current stays
 * null and Update does nothing. Preheat jumps straight to the target. Target also swaps the
 * looping soundscape whenever the player's strata changes. FoliageColor is a static bilinear blend
 * of the four corner colours, read through the same singleton.
 */
using UnityEngine;

// Light, fog and soundscape of the strata the player is in, the sun by the time of day,
// and the colour of the foliage by climate.
public class Environment : MonoBehaviour
{
  public static Environment Singleton;

  public Light Sun;

  public Color FoliageColdDry = new Color(0.55f, 0.60f, 0.45f);
  public Color FoliageColdWet = new Color(0.25f, 0.50f, 0.40f);
  public Color FoliageHotDry = new Color(0.75f, 0.65f, 0.30f);
  public Color FoliageHotWet = new Color(0.20f, 0.70f, 0.15f);

  public Color SunNight = new Color(0.05f, 0.07f, 0.15f);
  public Color SunNoon = new Color(1.0f, 0.96f, 0.88f);

  private EnviroSettings _current;
  private EnviroSettings _target;
  private Strata _strata;
  private AudioSource _soundscape;

  // temperature and moisture run 0..1.
  public static Color FoliageColor(float temperature, float moisture)
  {
    Environment e = Singleton;
    // Moisture blends dry to wet at each temperature end, then temperature blends cold to hot;
    // temperature 0.5 with moisture 0 gives the midpoint of FoliageColdDry and FoliageHotDry.
    Color cold = Color.Lerp(e.FoliageColdDry, e.FoliageColdWet, moisture);
    Color hot = Color.Lerp(e.FoliageHotDry, e.FoliageHotWet, moisture);
    return Color.Lerp(cold, hot, temperature);
  }

  public void Init()
  {
    Singleton = this;
    _soundscape = gameObject.AddComponent<AudioSource>();
    _soundscape.loop = true;
    _current = new EnviroSettings();
    _strata = null;
  }

  // Takes the target at once, without blending.
  public static void Preheat()
  {
    Singleton.Target();
    Singleton._current = Singleton._target;
    Singleton.Apply();
  }

  void Update()
  {
    if (_current == null)
      return;

    Target();
    // The current settings move toward the target by the frame's time, so changes fade in rather
    // than snap.
    _current = EnviroSettings.Lerp(_current, _target, Time.deltaTime);
    Apply();
  }

  private void Target()
  {
    int elevation = (int)Player.Singleton.Position().y;
    Strata strata = LibraryStrata.StrataFromElevation(elevation);

    // day is the fraction of the day from 0 to 1; the sine peaks at day 0.25, giving SunNoon, and
    // bottoms at 0.75, giving SunNight.
    float day = (World.Singleton.game_time % Project.SecondsPerDay) / Project.SecondsPerDay;
    float sun_height = Mathf.Sin(day * 2f * Mathf.PI);
    Color sun = Color.Lerp(SunNight, SunNoon, sun_height * 0.5f + 0.5f);

    bool underground = elevation < LibraryStrata.Singleton.SurfaceDepth;
    _target = new EnviroSettings(sun, strata.ambient_color, strata.fog_color, strata.visibility, underground);

    // Comparing against the last strata restarts the clip only on a change, and on the first
    // Target after Init, since Init clears _strata.
    if (strata != _strata)
    {
      _strata = strata;
      _soundscape.clip = LibrarySounds.Singleton.LookupSound(strata.soundscape);
      _soundscape.Play();
    }
  }

  private void Apply()
  {
    RenderSettings.ambientLight = _current.light_ambient;
    RenderSettings.fogColor = _current.fog_color;
    RenderSettings.fogEndDistance = _current.fog_distance;
    Sun.color = _current.light_color * _current.sun_strength;
  }
}
