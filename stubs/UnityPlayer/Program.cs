// Stand-in for the Unity player: `-projectPath DIR` (the working directory), `-editor` (edit mode),
// then one command a line on standard input; end of input quits.
using UnityPlayer;

string project_path = ".";
bool editor = false;
for (int i = 0; i < args.Length; i++)
{
  if (args[i] == "-projectPath" && i + 1 < args.Length)
    project_path = args[++i];
  else if (args[i] == "-editor")
    editor = true;
}

Host.Load(project_path, editor);
string line;
while ((line = System.Console.ReadLine()) != null)
{
  if (!Host.Command(line, System.Console.Out))
    return;
}
Host.Quit();
