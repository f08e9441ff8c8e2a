using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using ClockWithPhoto.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClockWithPhoto.Tests
{
    /// <summary>Uses the app through the console host, as a person at the tablet does, and returns what it shows.</summary>
    static class Tablet
    {
        static readonly string Folder = Directory.CreateTempSubdirectory("ClockWithPhoto.Tests").FullName;
        static readonly string Photo = Path.Combine(Folder, "photo.jpg");
        static string propertiesFile;

        /// <summary>Starts the app on a new device whose store holds the saved properties.</summary>
        public static string Start(Dictionary<string, string> saved = null)
        {
            File.WriteAllBytes(Photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            propertiesFile = Path.Combine(Folder, Guid.NewGuid() + ".json");
            if (saved != null)
                File.WriteAllText(propertiesFile, JsonSerializer.Serialize(saved));
            return Restart();
        }

        /// <summary>Starts the app again on the same device.</summary>
        public static string Restart() => Capture(() => Head.Start(Photo, propertiesFile));

        /// <summary>Runs host commands; each prompt the app shows is answered with the next answer.</summary>
        public static string Run(string commands, params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers)));
            return Capture(() =>
            {
                foreach (string command in commands.Split('\n'))
                    Head.Run(command);
            });
        }

        static string Capture(Action action)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            action();
            return output.ToString();
        }
    }
}
