/*
 * In-game console that draws over the top half of the screen and is reached through the static
 * Global instance that Awake sets. OnGUI draws the text field at mid-screen and lists messages
 * upward from it, newest lowest. Pressing Return echoes the typed line in yellow to the message
 * list and the history. Typing a backtick hides the console and drops that character.
 */
using UnityEngine;
using System.Collections.Generic;

public class Console : MonoBehaviour
{
  public static Console Global;

  public Font ConsoleFont;
  
  List<string> _messages;
  List<string> _command_history;
  bool _visible;
  GUIStyle _style;
  string _command;

  /// <summary>
  /// Both statics go through Global, so they need Awake to have run first.
  /// </summary>
  public static bool Visible() { return Global._visible; }
  public static void VisibleSet(bool val) { Global._visible = val; }

  public void Init()
  {
    Global = this;
    _messages = new List<string>();
    Message(string.Format("Initializing console..."));
    _command_history = new List<string>();

    _style = new GUIStyle();
    _style.richText = true;
    _command = string.Empty;
    if(ConsoleFont != null)
    {
      _style.font = ConsoleFont;
      // The font's material colour is set as well as the style colour, so the chosen font also
      // renders white.
      _style.font.material.color = Color.white;
    }
    _style.normal.textColor = Color.white;
  }
  
  void Awake()
  { 
    Init();
  }
  
  void HandleKey(KeyCode kc)
  {
    if(kc == KeyCode.Return)
    {
      // Rich text is enabled on _style, so this tag shows the echoed command in yellow.
      _command = "<color=#ffff00>" + _command + "</color>";
      MessageOut(_command);
      _command_history.Add(_command);
      _command = string.Empty;
    }
  }
  
  void OnGUI()
  {
    if(!_visible){ return; }
    int y = Screen.height / 2;
    GUI.Box(new Rect(0, 0, Screen.width, Screen.height / 2), string.Empty);
    // The previous text is kept so that typing a backtick can be undone below instead of appearing
    // in the field.
    string old_command = _command;
    GUI.SetNextControlName("InputLine");
    _command = GUI.TextField(new Rect(0, y, Screen.width, (int)_style.lineHeight + 5),_command);
    if (Event.current.isKey)
    {
      HandleKey(Event.current.keyCode);
    }
    // Focus is forced back to the field every frame, so keystrokes always go to the console while
    // it is open.
    GUI.FocusControl("InputLine");
    if(_command.Contains("`"))
    {
      _command = old_command;
      _visible = false;
    }
    
    for(int i = _messages.Count - 1; i >= 0; i--)
    {
      y -= (int)_style.lineHeight;
      Hud.PositionText(y, _style, _messages[i]);
    }
  }
  
  /// <summary>
  /// Does nothing until a console has been initialized, so it can be called at any time.
  /// </summary>
  public static void Message(string msg)
  {
    if(Global != null)
    {
      Global.MessageOut(msg);
    }
  }
  
  void MessageOut(string msg)
  {
    _messages.Add(msg);
  }
}
