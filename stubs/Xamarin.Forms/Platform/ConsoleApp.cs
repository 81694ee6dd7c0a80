// Stand-in for Xamarin.Forms' platform (the Android activity that hosts the app), written from this project's calls:
// runs an Application on the console and reads one command per line; Application.Properties persist in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Forms.Platform.Console
{
    public static class ConsoleApp
    {
        // Starts the app, prints the screen, then runs one command per line until `quit` or the end of input.
        public static void Run(Func<Application> createApp, TextReader input, TextWriter output)
        {
            using (var session = ConsoleSession.Start(createApp))
            {
                var printed = 0;
                var line = "show";
                do
                {
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    if (line == "quit")
                        break;
                    string screen;
                    try
                    {
                        screen = session.Execute(line);
                    }
                    catch (Exception ex)
                    {
                        output.WriteLine("error: " + (ex is AggregateException app ? string.Join(Environment.NewLine, app.InnerExceptions) : ex.Message.Split('\n')[0]));
                        screen = session.Screen;
                    }
                    var lines = session.Printed;
                    for (; printed < lines.Count; printed++)
                        output.WriteLine(lines[printed]);
                    output.WriteLine(screen);
                    output.Flush();
                }
                while ((line = input.ReadLine()) != null);
            }
        }
    }

    // Application.Properties in properties.json in the data folder (setting CIDEREXPERT_DATA, default a folder under
    // the user's local application data); each value is kept with its type.
    internal static class PropertiesFile
    {
        static string Path
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("CIDEREXPERT_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CiderExpert");
                return System.IO.Path.Combine(folder, "properties.json");
            }
        }

        public static void Install()
        {
            Application.PropertiesLoader = Load;
            Application.PropertiesSaver = Save;
        }

        static IDictionary<string, object> Load()
        {
            var properties = new Dictionary<string, object>();
            if (!File.Exists(Path))
                return properties;
            using (var document = JsonDocument.Parse(File.ReadAllText(Path)))
            {
                foreach (var property in document.RootElement.EnumerateObject())
                {
                    var type = property.Value[0].ValueKind == JsonValueKind.Null ? null : Type.GetType(property.Value[0].GetString());
                    properties[property.Name] = type == null ? null : property.Value[1].Deserialize(type);
                }
            }
            return properties;
        }

        static void Save(IDictionary<string, object> properties)
        {
            var typed = new Dictionary<string, object[]>();
            foreach (var pair in properties)
                typed[pair.Key] = new[] { pair.Value?.GetType().AssemblyQualifiedName, pair.Value };
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path, JsonSerializer.Serialize(typed));
        }
    }
}
