// Stand-in for the game and the ScriptHookVDotNet v3 host: it loads the scripts, keeps the world
// they see and records what they do to it, and drives them from commands typed on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;

namespace ScriptHookVDotNet3
{
    public static class Host
    {
        public static readonly List<Script> Scripts = new List<Script>();
        public static readonly List<string> Subtitles = new List<string>();
        public static readonly List<string> FrontendSounds = new List<string>();
        public static readonly List<(string Asset, string Effect, Vector3 Position, float Scale)> Particles = new List<(string, string, Vector3, float)>();
        // Text on screen in the current frame, one entry per position: a later draw there replaces it.
        public static readonly List<(float X, float Y, string Text)> DrawnText = new List<(float, float, string)>();
        public static readonly HashSet<string> RequestedParticleAssets = new HashSet<string>();
        public static readonly HashSet<string> LoadedParticleAssets = new HashSet<string>();
        public static int RectsDrawn;
        public static bool OnRoad;
        public static uint SurfaceMaterial;
        private static readonly Dictionary<int, Vehicle> vehicles = new Dictionary<int, Vehicle>();

        static Host()
        {
            Reset();
        }

        // A new world: no scripts, no vehicles, nothing recorded, the player on foot on a road.
        public static void Reset()
        {
            Scripts.Clear();
            Subtitles.Clear();
            FrontendSounds.Clear();
            Particles.Clear();
            DrawnText.Clear();
            RequestedParticleAssets.Clear();
            // The game's common effects asset is always resident; others load by the frame after a request.
            LoadedParticleAssets.Clear();
            LoadedParticleAssets.Add("core");
            RectsDrawn = 0;
            OnRoad = true;
            SurfaceMaterial = 0;
            vehicles.Clear();
            Game.Player = new Player();
        }

        public static Vehicle Vehicle(int handle)
        {
            if (!vehicles.TryGetValue(handle, out Vehicle vehicle))
            {
                vehicle = new Vehicle(handle);
                vehicles.Add(handle, vehicle);
            }
            return vehicle;
        }

        public static void Enter(int handle)
        {
            Vehicle vehicle = Vehicle(handle);
            Game.Player.Character.CurrentVehicle = vehicle;
            Game.Player.LastVehicle = vehicle;
        }

        public static void Exit()
        {
            Game.Player.Character.CurrentVehicle = null;
        }

        /// <summary>
        /// Frames pass only when this is called, with 16 ms of sleep between the frames of one
        /// call; in the game, ScriptHookVDotNet ticks the scripts every frame on its own.
        /// </summary>
        public static void Tick(int frames = 1)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                if (frame > 0) Thread.Sleep(16);
                DrawnText.Clear();
                RectsDrawn = 0;
                LoadedParticleAssets.UnionWith(RequestedParticleAssets);
                foreach (Script script in Scripts.ToList()) script.RaiseTick();
            }
        }

        /// <summary>
        /// Key events reach the scripts only through this call and run at once on the calling
        /// thread, between frames; in the game they come from keyboard input.
        /// </summary>
        public static void Key(Keys key, bool down)
        {
            foreach (Script script in Scripts.ToList()) script.RaiseKey(key, down);
        }

        internal static void DrawText(string text, float x, float y)
        {
            int index = DrawnText.FindIndex(drawn => drawn.X == x && drawn.Y == y);
            if (index >= 0) DrawnText[index] = (x, y, text);
            else DrawnText.Add((x, y, text));
        }

        public static void Main(string[] args)
        {
            // The game folder is the working folder; its scripts folder holds the scripts.
            foreach (string file in Directory.GetFiles("Scripts", "*.dll"))
            {
                // Only compiled .dll files are loaded here, whereas ScriptHookVDotNet also
                // compiles .cs and .vb script sources found in its scripts folder.
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes().Where(type => type.IsSubclassOf(typeof(Script)) && !type.IsAbstract))
                {
                    Console.WriteLine($"loaded {type.FullName} from {file}");
                    Activator.CreateInstance(type);
                }
            }
            Console.WriteLine("commands: enter N, exit, down KEY, up KEY, tick [N], speed KMH, road on|off, quit");
            Report(0, 0, 0, new Dictionary<Vehicle, int>());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                int subtitles = Subtitles.Count, sounds = FrontendSounds.Count, particles = Particles.Count;
                var forces = vehicles.Values.ToDictionary(vehicle => vehicle, vehicle => vehicle.Forces.Count);
                DrawnText.Clear();
                try
                {
                    Run(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"error: {ex.Message}");
                }
                Report(subtitles, sounds, particles, forces);
            }
        }

        private static void Run(string[] words)
        {
            string argument = words.Length > 1 ? words[1] : null;
            switch (words.FirstOrDefault())
            {
                case "enter": Enter(int.Parse(argument)); break;
                case "exit": Exit(); break;
                case "down":
                case "up": Key((Keys)Enum.Parse(typeof(Keys), argument, true), words[0] == "down"); break;
                case "tick": Tick(argument == null ? 1 : int.Parse(argument)); break;
                case "speed":
                    Vehicle vehicle = Game.Player.Character.CurrentVehicle ?? throw new InvalidOperationException("not in a vehicle");
                    vehicle.Speed = float.Parse(argument) / 3.6f;
                    break;
                case "road": OnRoad = argument == "on"; break;
                case null: break;
                default: throw new ArgumentException($"unknown command '{words[0]}'");
            }
        }

        // Prints what the scripts did since the counts given.
        private static void Report(int subtitles, int sounds, int particles, Dictionary<Vehicle, int> forces)
        {
            foreach (var run in Runs(Subtitles.Skip(subtitles))) Console.WriteLine($"subtitle: {run}");
            foreach (var run in Runs(FrontendSounds.Skip(sounds))) Console.WriteLine($"frontend sound: {run}");
            foreach (Vehicle vehicle in vehicles.Values)
            {
                int count = vehicle.Forces.Count - (forces.TryGetValue(vehicle, out int before) ? before : 0);
                if (count > 0) Console.WriteLine($"vehicle {vehicle.Handle}: {count} forces, last {vehicle.Forces.Last().Force} at {vehicle.Forces.Last().Offset}");
            }
            foreach (var effect in Particles.Skip(particles).GroupBy(particle => $"{particle.Asset}/{particle.Effect}"))
            {
                Console.WriteLine($"particles: {effect.Key} x{effect.Count()}");
            }
            if (DrawnText.Count > 0) Console.WriteLine($"hud: {string.Join(" | ", DrawnText.Select(drawn => drawn.Text))}");
        }

        // Repeats in a row are told once, with their count.
        private static IEnumerable<string> Runs(IEnumerable<string> lines)
        {
            var runs = new List<(string Line, int Count)>();
            foreach (string line in lines)
            {
                if (runs.Count > 0 && runs[runs.Count - 1].Line == line) runs[runs.Count - 1] = (line, runs[runs.Count - 1].Count + 1);
                else runs.Add((line, 1));
            }
            return runs.Select(run => run.Count > 1 ? $"{run.Line} (x{run.Count})" : run.Line);
        }
    }
}
