using System;
using System.IO;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: does the Unity player's part and no more. Usage:
    ///   dotnet run --project example [save folder] [--analytics] [--autotest] [--developer]
    /// then type commands (see Host.Execute); the end of input quits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.AnalyticsEnabled = Array.IndexOf(args, "--analytics") >= 0;
            args = Array.FindAll(args, a => a != "--analytics");
            args = Scenes.TakeTestSwitches(args);
            Application.persistentDataPath = args.Length > 0
                ? Path.GetFullPath(args[0])
                : Path.Combine(AppContext.BaseDirectory, "savedata");
            Directory.CreateDirectory(Application.persistentDataPath);
            Scenes.UseProgramFolderForActionLogs();
            // The display: the modes it lists, and the window the player starts in (in the mode it was left in).
            Screen.resolutions = new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
            Screen.SetResolution(1280, 720, Screen.fullScreen);

            Scenes.RegisterAll();
            var host = new Host(Console.Out);
            host.Start();
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
            {
                if (!host.Execute(line)) break;
            }
            PlayerPrefs.Save();
            return 0;
        }
    }
}
