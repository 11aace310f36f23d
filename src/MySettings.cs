/*
 * Keeps the seven key bindings as user-scoped application settings. Each property reads and writes
 * the ApplicationSettingsBase indexer under its own name and casts the result to Keys. One shared
 * instance is reached through MySettingsProperty.Settings.
 */
using System.Configuration;
using System.Windows.Forms;

namespace ValneRen.My
{
    /// <summary>
    /// The key bindings, kept per user between sessions.
    /// </summary>
    internal sealed class MySettings : ApplicationSettingsBase
    {
        /// <summary>
        /// The default strings are Keys member names, which the settings system converts to Keys
        /// when the user has no stored value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("NumPad8")]
        public Keys keyIncrease { get => (Keys)this[nameof(keyIncrease)]; set => this[nameof(keyIncrease)] = value; }

        [UserScopedSetting, DefaultSettingValue("NumPad2")]
        public Keys keyDecrease { get => (Keys)this[nameof(keyDecrease)]; set => this[nameof(keyDecrease)] = value; }

        [UserScopedSetting, DefaultSettingValue("I")]
        public Keys keyFrontUp { get => (Keys)this[nameof(keyFrontUp)]; set => this[nameof(keyFrontUp)] = value; }

        [UserScopedSetting, DefaultSettingValue("K")]
        public Keys keyFrontDown { get => (Keys)this[nameof(keyFrontDown)]; set => this[nameof(keyFrontDown)] = value; }

        [UserScopedSetting, DefaultSettingValue("O")]
        public Keys keyRearUp { get => (Keys)this[nameof(keyRearUp)]; set => this[nameof(keyRearUp)] = value; }

        [UserScopedSetting, DefaultSettingValue("L")]
        public Keys keyRearDown { get => (Keys)this[nameof(keyRearDown)]; set => this[nameof(keyRearDown)] = value; }

        [UserScopedSetting, DefaultSettingValue("Divide")]
        public Keys keyPresetToggle { get => (Keys)this[nameof(keyPresetToggle)]; set => this[nameof(keyPresetToggle)] = value; }
    }

    internal static class MySettingsProperty
    {
        /// <summary>
        /// Synchronized marks the instance so that each indexer access takes a lock, and it returns
        /// that same instance, which is why the cast back to MySettings holds.
        /// </summary>
        public static MySettings Settings { get; } = (MySettings)SettingsBase.Synchronized(new MySettings());
    }
}
