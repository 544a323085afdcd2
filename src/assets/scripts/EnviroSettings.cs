/*
 * Holds one set of lighting, fog, wind and reverb values and blends between two sets. The default
 * constructor gives white lights and fog with zero strengths. The second constructor picks the
 * strength values from an underground flag, and Lerp mixes every numeric and colour field by
 * delta.
 */
using UnityEngine;

class EnviroSettings
{
  public EnviroSettings()
  {
    // sky_strength is not set here and keeps its default of 0.
    fog_color = Color.white;
    light_color = Color.white;
    light_ambient = Color.white;
    fog_distance = 1.0f;
    reverb_strength = 0f;
    wind_strength = 0f;
    sun_strength = 0f;
    underground = false;
  }
  
  public EnviroSettings(Color sun, Color ambient, Color fog, float distance, bool is_underground)
  {
    // Above ground, sun, wind and sky run at 1 and reverb at -10000. Underground they drop to 0
    // and reverb rises to 1000.
    sun_strength = is_underground ? 0f : 1f;
    wind_strength = is_underground ? 0f : 1f;
    sky_strength = is_underground ? 0f : 1f;
    reverb_strength = is_underground ? 1000f : -10_000f;
    light_color = sun;
    light_ambient = ambient;
    fog_color = fog;
    fog_distance = distance;
    underground = is_underground;
  }
  
  public Color light_color { get; internal set; }
  public Color light_ambient { get; internal set; }
  public Color fog_color { get; internal set; }
  public float fog_distance { get; internal set; }
  public float wind_strength { get; internal set; }
  public float sun_strength { get; internal set; }
  public bool underground { get; internal set; }
  public float sky_strength { get; internal set; }
  public float reverb_strength { get; internal set; }
  
  
  
  /// <summary>
  /// Mathf.Lerp and Color.Lerp clamp delta to 0..1. For example, reverb from -10000 to 1000 at
  /// delta 0.5 gives -4500.
  /// </summary>
  public static EnviroSettings Lerp(EnviroSettings start, EnviroSettings end, float delta)
  {
    EnviroSettings r = new EnviroSettings();
    r.light_color = Color.Lerp(start.light_color, end.light_color, delta);
    r.light_ambient = Color.Lerp(start.light_ambient, end.light_ambient, delta);
    r.fog_color = Color.Lerp(start.fog_color, end.fog_color, delta);
    r.fog_distance = Mathf.Lerp(start.fog_distance, end.fog_distance, delta);
    r.wind_strength = Mathf.Lerp(start.wind_strength, end.wind_strength, delta);
    r.sun_strength = Mathf.Lerp(start.sun_strength, end.sun_strength, delta);
    r.sky_strength = Mathf.Lerp(start.sky_strength, end.sky_strength, delta);
    r.reverb_strength = Mathf.Lerp(start.reverb_strength, end.reverb_strength, delta);
    // A flag can't be blended, so the result reports the end's underground value at every delta,
    // including 0.
    r.underground = end.underground;
    return r;
  }
}
