// Stand-in for ScriptHookVDotNet v3's native calls (GTA.Native) and for the game's natives that the
// scripts call: each answers from the stand-in's flat world and records what it draws or starts.
using System;
using GTA.Math;
using ScriptHookVDotNet3;

namespace GTA.Native
{
    /// <summary>
    /// Members here take small consecutive values; in ScriptHookVDotNet each Hash member's value is
    /// the native's own hash.
    /// </summary>
    public enum Hash : ulong
    {
        SET_TEXT_FONT = 1,
        SET_TEXT_SCALE,
        SET_TEXT_COLOUR,
        SET_TEXT_CENTRE,
        SET_TEXT_OUTLINE,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT,
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        END_TEXT_COMMAND_DISPLAY_TEXT,
        DRAW_RECT,
        GET_MODEL_DIMENSIONS,
        GET_GROUND_Z_FOR_3D_COORD,
        IS_POINT_ON_ROAD,
        REQUEST_NAMED_PTFX_ASSET,
        HAS_NAMED_PTFX_ASSET_LOADED,
        USE_PARTICLE_FX_ASSET,
        START_PARTICLE_FX_NON_LOOPED_AT_COORD,
    }

    public sealed class InputArgument
    {
        internal readonly object Value;

        private InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(int value) => new InputArgument(value);

        public static implicit operator InputArgument(float value) => new InputArgument(value);

        public static implicit operator InputArgument(bool value) => new InputArgument(value);

        public static implicit operator InputArgument(string value) => new InputArgument(value);

        public static implicit operator InputArgument(Vehicle value) => new InputArgument(value.Handle);

        public static implicit operator InputArgument(OutputArgument value) => new InputArgument(value);

        internal float Float => Convert.ToSingle(Value);
    }

    public sealed class OutputArgument
    {
        internal object Result;

        public T GetResult<T>() => (T)Result;
    }

    public static class Function
    {
        // The surface material under a point, a native that the scripts call by its raw hash.
        private const Hash GetSurfaceMaterial = (Hash)0x7EE64D51E8498728;

        private static string textInProgress;
        private static string particleAssetForNextStart;

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Invoke(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Invoke(hash, arguments);
            return result == null ? default(T) : (T)Convert.ChangeType(result, typeof(T));
        }

        private static object Invoke(Hash hash, InputArgument[] arguments)
        {
            switch (hash)
            {
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT:
                    textInProgress = null;
                    return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    textInProgress = (string)arguments[0].Value;
                    return null;
                case Hash.END_TEXT_COMMAND_DISPLAY_TEXT:
                    Host.DrawText(textInProgress, arguments[0].Float, arguments[1].Float);
                    return null;
                case Hash.DRAW_RECT:
                    Host.RectsDrawn++;
                    return null;
                case Hash.GET_MODEL_DIMENSIONS:
                    // A car-sized box around the model's origin.
                    ((OutputArgument)arguments[1].Value).Result = new Vector3(-0.95f, -2.3f, -0.4f);
                    ((OutputArgument)arguments[2].Value).Result = new Vector3(0.95f, 2.3f, 0.9f);
                    return null;
                case Hash.GET_GROUND_Z_FOR_3D_COORD:
                    // Flat ground at z = 0, found from any point above it.
                    if (arguments[2].Float < 0f) return false;
                    ((OutputArgument)arguments[3].Value).Result = 0f;
                    return true;
                case Hash.IS_POINT_ON_ROAD:
                    return Host.OnRoad;
                case GetSurfaceMaterial:
                    return Host.SurfaceMaterial;
                case Hash.REQUEST_NAMED_PTFX_ASSET:
                    Host.RequestedParticleAssets.Add((string)arguments[0].Value);
                    return null;
                case Hash.HAS_NAMED_PTFX_ASSET_LOADED:
                    return Host.LoadedParticleAssets.Contains((string)arguments[0].Value);
                case Hash.USE_PARTICLE_FX_ASSET:
                    particleAssetForNextStart = (string)arguments[0].Value;
                    return null;
                case Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD:
                    // The asset chosen applies to this start only; nothing starts without a loaded one.
                    string asset = particleAssetForNextStart;
                    particleAssetForNextStart = null;
                    if (asset == null || !Host.LoadedParticleAssets.Contains(asset)) return false;
                    Host.Particles.Add((asset, (string)arguments[0].Value, new Vector3(arguments[1].Float, arguments[2].Float, arguments[3].Float), arguments[7].Float));
                    return true;
                // Every hash not handled above returns null and does nothing here; the real
                // Function.Call runs the game's native for any hash.
                default:
                    // Text font, scale, colour, centring and outline only style the next text.
                    return null;
            }
        }
    }
}
