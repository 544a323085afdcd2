// Stand-in for the INIParser script asset that World.cs uses (outside code, not shipped with the scripts):
// only the members the game calls. The file work is handed to the NuGet package ini-parser-netstandard.
using System.Globalization;
using System.IO;
using IniParser;
using IniParser.Model;

public class INIParser
{
  string _path;
  IniData _data;

  public void Open(string path)
  {
    _path = path;
    _data = File.Exists(path) ? new FileIniDataParser().ReadFile(path) : new IniData();
  }

  public string ReadValue(string section, string key, string default_value)
  {
    if (_data.Sections.ContainsSection(section) && _data[section].ContainsKey(key))
      return _data[section][key];
    return default_value;
  }

  public double ReadValue(string section, string key, double default_value)
  {
    string text = ReadValue(section, key, null);
    double value;
    if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      return value;
    return default_value;
  }

  public void WriteValue(string section, string key, string value)
  {
    if (!_data.Sections.ContainsSection(section))
      _data.Sections.AddSection(section);
    _data[section][key] = value;
  }

  public void WriteValue(string section, string key, double value)
  {
    WriteValue(section, key, value.ToString("R", CultureInfo.InvariantCulture));
  }

  // Writes the file.
  public void Close()
  {
    new FileIniDataParser().WriteFile(_path, _data);
  }
}
