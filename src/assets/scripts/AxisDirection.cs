/// <summary>
/// Names six axis directions, numbered from zero in declaration order.
/// </summary>
public enum AxisDirection
{
  up = 0,
  down,
  forward,
  back,
  right,
  left,
}
