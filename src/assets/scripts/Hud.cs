using UnityEngine;

// The heads-up display: the player's state line, the mouse grab, and the key that opens the console.
public class Hud : MonoBehaviour
{
  public static Hud Singleton;

  public bool mouse_grab { get; private set; }

  private GUIStyle _style;

  void Awake()
  {
    Singleton = this;
    _style = new GUIStyle();
    _style.normal.textColor = Color.white;
  }

  void Update()
  {
    if (Input.GetKeyDown(KeyCode.BackQuote))
      Console.VisibleSet(true);

    if (Input.GetKeyDown(KeyCode.Escape))
      mouse_grab = false;

    if (Input.GetMouseButtonDown(0) && !Console.Visible())
      mouse_grab = true;
  }

  void OnGUI()
  {
    Player player = Player.Singleton;
    if (Console.Visible() || player == null)
      return;

    PositionText(0, _style, player.character_state + " " + player.character_facing + " " + player.character_coord);
  }

  // One line of GUI text at y.
  public static void PositionText(int y, GUIStyle style, string text)
  {
    GUI.Label(new Rect(0, y, Screen.width, style.lineHeight), text, style);
  }
}
