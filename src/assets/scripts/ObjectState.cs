/// <summary>
/// Names object states in rising order; Invalid is zero, the default value.
/// </summary>
public enum ObjectState
{
  Invalid = 0,

  Initialized,
  Generated,
  Built,
  Live,
}
