/// <summary>
/// Lists seven terrain kinds; the trailing Count member equals seven.
/// </summary>
public enum Geography
{
  Field = 0,
  Mountain,
  Mesa,
  Ravine,
  Hills,
  Spikes,
  Crater,
  Count,
}
