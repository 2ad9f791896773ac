// Does what AutoCAD does with the plug-in and no more: loads it, creates its ACADCommands, calls
// Initialize, lists the commands found by their CommandMethod attributes, then runs each command
// name typed on standard input. The commands' own prompts read the lines that follow.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CaldeTo.ACADApplication.dll"));
            Type application = plugin.GetType("CaldeTo.ACADApplication.ACADCommands", true);
            object instance = Activator.CreateInstance(application);
            application.GetMethod("Initialize").Invoke(instance, null);

            var commands = application.GetMethods()
                .SelectMany(m => m.GetCustomAttributes<CommandMethodAttribute>().Select(a => new { a.GlobalName, Method = m }))
                .ToDictionary(c => c.GlobalName, c => c.Method, StringComparer.OrdinalIgnoreCase);
            Console.WriteLine("Commands: " + string.Join(", ", commands.Keys));

            string name;
            while ((name = Console.ReadLine()) != null)
            {
                name = name.Trim();
                if (name.Length == 0)
                    continue;
                Console.WriteLine("Command: " + name);
                MethodInfo command;
                if (!commands.TryGetValue(name, out command))
                {
                    Console.WriteLine("Unknown command: " + name);
                    continue;
                }
                try
                {
                    command.Invoke(instance, null);
                    Console.WriteLine(name + " ended.");
                }
                catch (TargetInvocationException ex)
                {
                    Console.WriteLine(name + " failed: " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message);
                }
            }
        }
    }
}
