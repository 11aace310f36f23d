using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using GTA;
using ScriptHookVDotNet3;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValneRen.Tests
{
    /// <summary>
    /// A new world in the host stand-in and a new game folder, the working folder, for each test.
    /// </summary>
    public abstract class GameFolder : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "stanced-" + Guid.NewGuid().ToString("N"));

        protected GameFolder()
        {
            Host.Reset();
            Directory.CreateDirectory(Path.Combine(folder, "Scripts"));
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(folder, true);
        }

        protected static string Hud => string.Join(" | ", Host.DrawnText.Select(drawn => drawn.Text));

        protected static Vehicle Car(int handle) => Host.Vehicle(handle);

        protected static string LastForces(int handle, int count) => string.Join(" ", Car(handle).Forces.Skip(Car(handle).Forces.Count - count).Select(force => $"{force.Force}@{force.Offset}"));

        // Writes the script's ini into the game folder and lets the host create the script.
        protected static stanced Start(string ini = "")
        {
            File.WriteAllText(@"Scripts/AirSuspension2way.ini", ini);
            return new stanced();
        }

        // The player gets into the vehicle and a frame passes.
        protected static void Enter(int handle)
        {
            Host.Enter(handle);
            Host.Tick();
        }

        protected static void Press(Keys key, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                Host.Key(key, true);
                Host.Key(key, false);
            }
        }

        // Lets the scraping check, which runs at most every 70 ms, see the world once more.
        protected static void ScrapeCheck()
        {
            Thread.Sleep(80);
            Host.Tick();
        }

        protected void CopySounds([CallerFilePath] string source = "")
        {
            string sounds = Path.Combine(Path.GetDirectoryName(source), "..", "..", "src", "Audio2Way");
            Directory.CreateDirectory(Path.Combine(folder, "Audio2Way"));
            foreach (string file in Directory.GetFiles(sounds)) File.Copy(file, Path.Combine(folder, "Audio2Way", Path.GetFileName(file)));
        }
    }
}
