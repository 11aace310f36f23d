// Stand-in for the game world as ScriptHookVDotNet v3 shows it to scripts (GTA, GTA.Math, GTA.UI):
// only the members that the scripts call. One player ped in a flat world that sits in at most one
// vehicle; what the scripts do to it is recorded in ScriptHookVDotNet3.Host.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ScriptHookVDotNet3;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        protected Script()
        {
            Host.Scripts.Add(this);
        }

        // The script pauses for that long while the world goes on.
        public static void Wait(int ms)
        {
            Thread.Sleep(ms);
        }

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        internal void RaiseKey(Keys key, bool down) => (down ? KeyDown : KeyUp)?.Invoke(this, new KeyEventArgs(key));
    }

    public static class Game
    {
        public static Player Player { get; internal set; } = new Player();
    }

    public sealed class Player
    {
        public Ped Character { get; } = new Ped();

        public Vehicle LastVehicle { get; internal set; }
    }

    public sealed class Ped
    {
        public Vehicle CurrentVehicle { get; internal set; }

        // On foot the ped stands at the origin.
        public GTA.Math.Vector3 Position => CurrentVehicle?.Position ?? new GTA.Math.Vector3(0f, 0f, 1f);

        public bool IsInVehicle() => CurrentVehicle != null;
    }

    public enum ForceType
    {
        MaxForceRot2 = 3
    }

    public struct Model
    {
        public Model(int hash)
        {
            Hash = hash;
        }

        public int Hash { get; }
    }

    public sealed class Vehicle
    {
        // Each force applied, in order.
        public readonly List<(GTA.Math.Vector3 Force, GTA.Math.Vector3 Offset, ForceType Type)> Forces = new List<(GTA.Math.Vector3, GTA.Math.Vector3, ForceType)>();

        internal Vehicle(int handle)
        {
            Handle = handle;
            // Vehicles stand in a row on the ground, all facing +Y.
            Position = new GTA.Math.Vector3(5f * handle, 0f, 0.5f);
        }

        public int Handle { get; }

        public Model Model { get; } = new Model(0x1F3D44B5);

        public GTA.Math.Vector3 Position { get; }

        // Metres per second.
        public float Speed { get; set; }

        public bool IsAlive => true;

        public bool IsDead => false;

        public bool IsOnAllWheels => true;

        public float HeightAboveGround => Position.Z;

        public GTA.Math.Vector3 ForwardVector => new GTA.Math.Vector3(0f, 1f, 0f);

        public GTA.Math.Vector3 RightVector => new GTA.Math.Vector3(1f, 0f, 0f);

        public GTA.Math.Vector3 UpVector => new GTA.Math.Vector3(0f, 0f, 1f);

        public bool Exists() => true;

        public void ApplyForce(GTA.Math.Vector3 force, GTA.Math.Vector3 offset, ForceType type)
        {
            Forces.Add((force, offset, type));
        }

        public GTA.Math.Vector3 GetOffsetPosition(GTA.Math.Vector3 offset)
        {
            return Position + RightVector * offset.X + ForwardVector * offset.Y + UpVector * offset.Z;
        }
    }

    public static class Audio
    {
        public static void PlaySoundFrontendAndForget(string soundName, string soundSet, bool isNetwork)
        {
            Host.FrontendSounds.Add($"{soundName} ({soundSet})");
        }
    }
}

namespace GTA.UI
{
    public static class Screen
    {
        public static void ShowSubtitle(string message, int duration)
        {
            Host.Subtitles.Add(message);
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 left, Vector3 right) => new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        public static Vector3 operator -(Vector3 left, Vector3 right) => new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

        public static Vector3 operator *(Vector3 value, float scale) => new Vector3(value.X * scale, value.Y * scale, value.Z * scale);

        public override string ToString() => FormattableString.Invariant($"({X:0.####}, {Y:0.####}, {Z:0.####})");
    }
}
