/*
 * Drives an extension from standard input, one command per line: set stages configuration values,
 * apply hands them to the extension's configuration controller for one step, run executes a named
 * action, and props lists tracked properties. Events, definition changes and property changes
 * print as they arrive, and end of input disposes the extension.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Scripting;
using SOLNOTEC.SDK.Logic.MotionBuffer;

namespace SOLNOTEC.Examples.Host
{
    /// <summary>
    /// Does the host's part for the Motion Buffer extension: creates it, applies configuration
    /// values, runs its actions, and prints the events it fires and the properties that change.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] argv)
        {
            if (argv.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project examples/Host -- DRIVER_DATA_DIRECTORY");
                return 2;
            }

            var args = new DriverControllerCreationArgs { DriverDataDirectoryPath = argv[0] };
            var extension = new Extension(args, new DriverImplementationResources());
            extension.DefinitionChanged += () => Console.WriteLine("definition changed");
            extension.EventFired += key => Console.WriteLine($"event {key}");
            extension.PropertyChangeTracker.PropertyChanged += (key, value) => Console.WriteLine($"property {key} = {value}");
            var values = new Dictionary<string, DriverEntityValue?>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting into at most three parts keeps spaces inside VALUE, so "set Name
                // living room" stores "living room". A blank line yields no words and an empty
                // command, which is ignored.
                string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                string command = words.Length > 0 ? words[0] : string.Empty;
                if (command == "set" && words.Length > 1)
                {
                    string text = words.Length > 2 ? words[2] : string.Empty;
                    // Text that bool.TryParse accepts, such as "true" or "False", is stored as a
                    // bool and anything else as a string; a missing VALUE stores an empty string.
                    values[words[1]] = new DriverEntityValue(bool.TryParse(text, out bool b) ? b : text);
                }
                else if (command == "apply")
                {
                    // Without a STEP word the values are applied to the "Main" step.
                    var errors = extension.ConfigurationController.ApplyConfigurationItemValues(
                        DataDrivenConfigurationController.ApplyConfigurationAction.Apply, words.Length > 1 ? words[1] : "Main", values);
                    // Staged values are dropped after every apply, whether or not it reported
                    // errors, so each apply sends only what was set since the last one.
                    values.Clear();
                    // A null result means there were no entry errors and prints "applied: no
                    // errors".
                    foreach (var error in errors ?? new Dictionary<string, string> { ["applied"] = "no errors" })
                    {
                        Console.WriteLine($"{error.Key}: {error.Value}");
                    }
                }
                else if (command == "run" && words.Length > 1)
                {
                    if (!extension.ExecuteAction(words[1], new Dictionary<string, DriverEntityValue>()))
                    {
                        Console.WriteLine($"no action {words[1]}");
                    }
                }
                else if (command == "props")
                {
                    foreach (var property in extension.PropertyChangeTracker.Values)
                    {
                        Console.WriteLine($"{property.Key} = {property.Value}");
                    }
                }
                else if (command.Length > 0)
                {
                    Console.WriteLine("commands: set KEY VALUE | apply [STEP] | run ACTION | props");
                }
            }

            extension.Dispose();
            return 0;
        }
    }
}
