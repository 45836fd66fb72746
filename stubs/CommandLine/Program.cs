// Stand-in for the CAD host's command line: it opens a new empty drawing, loads the plug-in's
// assembly from the path given, and runs each command typed by its [CommandMethod] name. The same
// input answers the command's prompts.
using System.Reflection;
using HostMgd.ApplicationServices;
using Teigha.Runtime;

Assembly plugin = Assembly.LoadFrom(args[0]);
Document document = new Document(Console.In, Console.Out);
Application.DocumentManager.MdiActiveDocument = document;
Console.WriteLine("Command:");
for (string name; (name = Console.ReadLine()?.Trim()) != null; Console.WriteLine("Command:"))
{
    if (name.Length == 0)
        continue;
    MethodInfo command = plugin.GetTypes().SelectMany(t => t.GetMethods())
        .FirstOrDefault(m => string.Equals(m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName, name, StringComparison.OrdinalIgnoreCase));
    if (command == null)
    {
        Console.WriteLine($"Unknown command \"{name}\".");
        continue;
    }
    command.Invoke(Activator.CreateInstance(command.DeclaringType), null);
    document.Editor.UpdateScreen();
}
