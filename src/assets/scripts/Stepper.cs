// Visits every cell of a size^3 cube once; the first Loop() gives (0,0,0).
public class Stepper
{
  public int x { get; private set; }
  public int y { get; private set; }
  public int z { get; private set; }

  int _size;
  bool _started;

  public Stepper(int size)
  {
    _size = size;
  }

  public bool Loop()
  {
    if (!_started)
    {
      _started = true;
      return _size > 0;
    }

    z++;
    if (z < _size)
      return true;

    z = 0;
    y++;
    if (y < _size)
      return true;

    y = 0;
    x++;
    return x < _size;
  }
}
