/*
 * Checks the environment: foliage colours across the climate range, and how the strata at the
 * player's height sets the ambient light, fog and soundscape.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Environment: foliage colours by climate, and light, fog and soundscape of the player's strata.
public class EnvironmentTests
{
  /// <summary>
  /// Sums the absolute red, green and blue differences and ignores alpha, so black against white is
  /// 3.
  /// </summary>
  static float Distance(Color a, Color b) => Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b);

  [Fact]
  public void FoliageColorDiffersBetweenTheCornersOfItsRange()
  {
    using Game game = new Game();
    Object.FindObjectOfType<Environment>().Init();
    // All four corner colours of the 0 to 1 range must differ pairwise by more than 0.05.
    Color[] corners =
    {
      Environment.FoliageColor(0, 0), Environment.FoliageColor(0, 1), Environment.FoliageColor(1, 0), Environment.FoliageColor(1, 1),
    };
    for (int i = 0; i < corners.Length; i++)
      for (int j = i + 1; j < corners.Length; j++)
        Assert.True(Distance(corners[i], corners[j]) > 0.05f, i + " and " + j);
  }

  [Fact]
  public void TheStrataAroundThePlayerSetsLightFogAndSoundscape()
  {
    using Game game = new Game();
    // One frame is enough for the surface strata's ambient light, fog colour and fog distance to
    // be applied exactly.
    game.Frames(1);
    Strata surface = LibraryStrata.StrataFromElevation((int)Player.Singleton.Position().y);
    Assert.Equal(Strata.GeoLogic.Surface, surface.geo);
    Assert.Equal(surface.ambient_color, RenderSettings.ambientLight);
    Assert.Equal(surface.fog_color, RenderSettings.fogColor);
    Assert.Equal(surface.visibility, RenderSettings.fogEndDistance);

    // Finds the first Anastomotic strata in the library and spawns the player halfway between its
    // base and top.
    Strata deep = Enumerable.Range(0, LibraryStrata.LibrarySize()).Select(LibraryStrata.Lookup)
      .First(s => s.geo == Strata.GeoLogic.Anastomotic);
    // Clears the output so the check below sees only what the next frame printed.
    game.Printed();
    Player.Singleton.Spawn(new Vector3(80f, (deep.elevation_base + deep.elevation_top) / 2, 80f));
    Player.Singleton.Flying = true;
    game.Frames(1);
    // The soundscape switches within one frame, but the light eases in. It starts more than 0.1
    // away, gets closer after 20 frames, and is within 0.05 after 220.
    Assert.Contains("audio: " + deep.soundscape, game.Printed());
    float start = Distance(RenderSettings.ambientLight, deep.ambient_color);
    Assert.True(start > 0.1f);
    game.Frames(20);
    float later = Distance(RenderSettings.ambientLight, deep.ambient_color);
    game.Frames(200);
    float last = Distance(RenderSettings.ambientLight, deep.ambient_color);
    Assert.True(later < start && last < later && last < 0.05f, start + " " + later + " " + last);
    Assert.True(Distance(RenderSettings.fogColor, deep.fog_color) < 0.05f);
  }
}
