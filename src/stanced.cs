/*
 * Implements an in-game air suspension: keys lower or raise a vehicle's overall, front and rear
 * stance between -0.17 and 0.0, and the stored levels are turned into downward forces on the
 * player's car. OnTick drives the work in a fixed order. It refreshes player and vehicle
 * references, saving and restoring stance per vehicle handle, then pushes forces and runs the
 * throttled scraping check that spawns sparks and loops an MP3 through NAudio. It then repeats
 * held-key steps and draws one of three HUD styles. The three level fields are shared by the input
 * handlers, force code, scraping check and HUD, and the handlers clamp each to
 * MIN_STANCE..MAX_STANCE. Settings come from an INI file read once at construction, with clamped
 * numeric ranges and default keys when parsing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using NAudio.Wave;
using System.Drawing;

namespace ValneRen
{
    /// <summary>
    /// Game script whose single instance holds all state; after construction the base class's Tick,
    /// KeyDown and KeyUp events drive everything.
    /// </summary>
    public class stanced : Script
    {
        // Constants for stance adjustment
        private const float FAST_STEP = 0.0208f;          // Fast movement step per update
        /// <summary>
        /// Only the initial value of slowLowerStepConfig. At this rate a full drop from 0.0 to
        /// -0.17 takes 213 steps (0.17 / 0.0008 = 212.5, the last one clamped), against 9 steps at
        /// FAST_STEP.
        /// </summary>
        private const float SLOW_LOWER_STEP = 0.0008f;    // Default slow lowering step
        /// <summary>
        /// Also the lower clamp for the SLOW_RAISE_STEP INI key, so the configured slow raise is
        /// never finer than this; 0.17 / 0.005 gives 34 steps from fully lowered back to default
        /// height.
        /// </summary>
        private const float SLOW_RAISE_STEP = 0.005f;     // Default slow raising step - configurable
        /// <summary>
        /// The decrease handlers clamp each level to this floor; reaching it on any one axis meets
        /// the stance condition for scraping, and the HUD shows it as 0% and 0 PSI.
        /// </summary>
        private const float MIN_STANCE = -0.17f;         // Minimum (-17%)
        /// <summary>
        /// Upper clamp for every level; when all three levels are within 0.0005 of it, the
        /// seated-vehicle force code applies nothing.
        /// </summary>
        private const float MAX_STANCE = 0.0f;           // Maximum (default height)
        private const float ADJUSTMENT_STEP = FAST_STEP; // Default compatibility step
        
        // Valve preset system
        private bool isSlowPreset = false;                    // false = FAST (default), true = SLOW
        /// <summary>
        /// Step used by the decrease handlers only while the SLOW preset is active; read from
        /// SLOW_LOWER_STEP and clamped to 0.0005..0.3.
        /// </summary>
        private float slowLowerStepConfig = SLOW_LOWER_STEP; // Config value for slow lowering
        /// <summary>
        /// Raise counterpart used by the increase handlers under SLOW; an INI value is clamped to
        /// 0.005..0.3.
        /// </summary>
        private float slowRaiseStepConfig = SLOW_RAISE_STEP; // Config value for slow raising
        private float presetSlowFactor = 0.25f;          // Multiplier applied to SLOW steps (e.g., 0.25 => 1/4 speed)

        // File and key path constants
        private const string INI_PATH = ".\\Scripts\\AirSuspension2way.ini";
        /// <summary>
        /// Section holding the key bindings and valve preset values; HUD, effect and sound options
        /// are read from the HUD, EFFECTS and SETTINGS sections.
        /// </summary>
        private const string INI_SECTION = "OPTIONS";
        private const int APPLY_ON_ENTER_TICKS_DEFAULT = 60;

        // Scraping threshold
        private const float SCRAPING_STANCE_THRESHOLD = MIN_STANCE;

        // Key-pressed tracking fields to avoid re-triggering per tick
        private bool isIncreaseKeyPressed = false;
        /// <summary>
        /// Each flag is set on the first KeyDown of its key and cleared on KeyUp. KeyDown ignores
        /// auto-repeat events while the flag is set, and OnTick takes one silent step per tick for
        /// every flag still set, so holding a key moves the level continuously.
        /// </summary>
        private bool isDecreaseKeyPressed = false;
        private bool isFrontUpKeyPressed = false;
        private bool isFrontDownKeyPressed = false;
        private bool isRearUpKeyPressed = false;
        private bool isRearDownKeyPressed = false;
        
        // Sound loop tracking for hold behavior
        private bool hasPlayedScrapeOverall = false;
        private bool hasPlayedScrapeFront = false;
        private bool hasPlayedScrapeRear = false;
        
        // Suspension toggle
        private bool isSuspensionEnabled = true; // Default: suspension is ON

        // Toggle key (configurable via INI)
        private System.Windows.Forms.Keys toggleKey = System.Windows.Forms.Keys.NumPad0;
        // Separate HUD toggle key (configurable)
        private System.Windows.Forms.Keys hudToggleKey = System.Windows.Forms.Keys.Multiply;
        
        // HUD configuration
        private bool hudEnabled = true;
        private bool hudHideWhenNotInVehicle = true;
        /// <summary>
        /// Clamped to 0.2..1.5 on load; it multiplies gauge and ring size, every text scale and the
        /// text-bar width.
        /// </summary>
        private float hudScale = 1.0f; // 1.0f = default size
        private int applyOnEnterTicks = 0;
        /// <summary>
        /// Offsets are read as integers and divided by 1000. A value of 50 moves the gauge or ring
        /// centre by 0.05 of the screen from its default 0.92 / 0.24 position.
        /// </summary>
        private int hudOffsetX = 0;
        private int hudOffsetY = 0;
        // HUD style: Bars, Gauge, Circle
        private string hudStyle = "Gauge";
        /// <summary>
        /// Full-scale PSI for the gauge and ring readouts, clamped to 50..300; at 150, a stance of
        /// -0.085 reads 75 PSI.
        /// </summary>
        private float hudMaxPSI = 150.0f;
        
        // Scraping effects configuration
        private bool isScrapingActive = false;
        /// <summary>
        /// Time of the last full scraping evaluation; CheckAndHandleScrapingEffects skips ticks
        /// that arrive less than 70 ms after it.
        /// </summary>
        private DateTime lastScrapingCheck = DateTime.Now;
        /// <summary>
        /// Compared with the vehicle speed converted from m/s by 3.6, so 50 km/h is about 13.9 m/s.
        /// Both this and the maximum are clamped to 50..300 on load, and if the minimum is
        /// configured above the maximum, no speed is in range.
        /// </summary>
        private float scrapeSpeedMinKmh = 50.0f; // minimum speed (km/h) required to enable scraping
        private float scrapeSpeedMaxKmh = 300.0f; // max speed at which scraping still applies
        /// <summary>
        /// Both spreads are clamped to 0.1..3.0. X scales the spark band's half-width and the
        /// sideways jitter; Y scales how far behind the centre the band sits and the fore-aft
        /// jitter.
        /// </summary>
        private float particleSpreadX = 0.25f;
        private float particleSpreadY = 0.4f;
        /// <summary>
        /// Clamped to 10..100; it also sets the scale ramp, since layer k of N spawns at 2.5 +
        /// 2.5·k/N.
        /// </summary>
        private int particleLayers = 50;  // Render many small layers — mimics dense line
        /// <summary>
        /// Clamped to 1..10; markers × layers × this gives the uncapped spark count, which
        /// maxParticlesPerTick then limits.
        /// </summary>
        private int particlesPerLayer = 2; // More markers for bigger sparks
        /// <summary>
        /// Clamped to 50..1000 on load. A single counter spans all markers, so markers earlier in
        /// the list use up the budget first.
        /// </summary>
        private int maxParticlesPerTick = 250; // Increased cap to support taller spark columns
        /// <summary>
        /// Clamped to 1..8; an odd count adds a centre marker to each depth row, and every pair
        /// adds one marker on the left and one on the right.
        /// </summary>
        private int particleLaneCount = 4; // Multi-lane markers (left center right + more)
        // Particle tuning (configurable)
        private float sparkBandHalfMultiplier = 1.1f;
        /// <summary>
        /// Negative, so markers sit below the vehicle centre along its up vector; the depth rows
        /// use this value plus 0.03.
        /// </summary>
        private float sparkBandZ = -1.05f;
        private float sparkBackMultiplier = 1.5f;
        private float sparkOffsetXMultiplier = 1.2f;
        private float sparkOffsetYMultiplier = 0.55f;
        private float sparkOffsetZMax = 0.08f;
        /// <summary>
        /// Primary asset dictionary and effect for sparks; blank or whitespace INI values keep
        /// these defaults.
        /// </summary>
        private string particleDictionary = "core";
        private string particleEffect = "ent_dst_electrical";
        private string sideParticleDictionary;
        private string sideParticleEffect;
        private string bottomParticleDictionary;
        private string bottomParticleEffect;
        /// <summary>
        /// Second effect, chosen at random for about half the sparks whenever its dictionary has
        /// loaded; set by the AlternateParticle key.
        /// </summary>
        private string alternateParticleDictionary = "core";
        private string alternateParticleEffect = "bul_carmetal_heli";
        
        // Sound configuration - MP3 with NAudio
        private WaveOutEvent scrapeLoopWaveOut = null;
        /// <summary>
        /// Playback chain for the looping scrape sound. StartScrapeLoop builds it as reader,
        /// LoopStream, resampler, WaveOutEvent, and StopScrapeLoop disposes it in reverse.
        /// isScrapeLooping is true from just after Init until the next StopScrapeLoop.
        /// </summary>
        private AudioFileReader scrapeLoopReader = null;
        private LoopStream scrapeLoopStream = null;
        private MediaFoundationResampler scrapeLoopResampler = null;
        private bool isScrapeLooping = false;
        /// <summary>
        /// Used as the reader volume for the raise, lower, toggle and scrape sounds; clamped to
        /// 0..1 from SOUND_VOLUME in [SETTINGS].
        /// </summary>
        private float soundVolume = 0.7f;
        /// <summary>
        /// Handles to the latest raise and lower playbacks, kept so a new press or a key release
        /// can stop the previous sound. Each PlaybackStopped handler clears them only if they still
        /// refer to its own playback.
        /// </summary>
        private WaveOutEvent currentRaiseWave = null;
        private AudioFileReader currentRaiseReader = null;
        private WaveOutEvent currentLowerWave = null;
        private AudioFileReader currentLowerReader = null;

        // Structure to store vehicle stance data
        private struct VehicleStanceData
        {
            /// <summary>
            /// Snapshot of the three levels, stored per vehicle handle so that getting back into a
            /// car from foot restores its stance.
            /// </summary>
            public float overallStance;
            public float frontStance;
            public float rearStance;
            
            public VehicleStanceData(float overall, float front, float rear)
            {
                overallStance = overall;
                frontStance = front;
                rearStance = rear;
            }
        }

        // Dictionary to store vehicle stances
        private Dictionary<int, VehicleStanceData> vehicleStanceMemory = new Dictionary<int, VehicleStanceData>();

        // Player references
        private Player player;
        private Ped playerPed;
        /// <summary>
        /// Both are refreshed every tick by UpdatePlayerReferences. playerVehicle is null whenever
        /// the ped is not seated; the last vehicle gets the overall force each tick while it exists
        /// and the suspension is on.
        /// </summary>
        private Vehicle playerLastVehicle;
        private Vehicle playerVehicle;

        // Stance level (-0.17 to 0.00)
        private float stanceLevel = MAX_STANCE; // Start at default height (0.00)

        // Front and rear stance levels
        private float frontStanceLevel = MAX_STANCE;
        private float rearStanceLevel = MAX_STANCE;

        /// <summary>
        /// Handlers are attached first, then the INI is read. Loading fills the class fields and
        /// the shared key-binding settings that OnKeyDown and OnKeyUp read on every event.
        /// </summary>
        public stanced()
        {
            InitializeScript();
            LoadConfiguration();
        }

        private float GetSlowStep()
        {
            return FAST_STEP * presetSlowFactor;
        }

        /// <summary>
        /// The FAST preset ignores the configured steps and moves a level by 0.0208 per call; SLOW
        /// uses slowRaiseStepConfig, 0.005 by default.
        /// </summary>
        private float GetRaiseStep()
        {
            return isSlowPreset ? slowRaiseStepConfig : FAST_STEP;
        }

        /// <summary>
        /// Same choice for lowering; with defaults a SLOW step of 0.0008 is 26 times finer than
        /// FAST.
        /// </summary>
        private float GetLowerStep()
        {
            return isSlowPreset ? slowLowerStepConfig : FAST_STEP;
        }

        /// <summary>
        /// Gate for key commands; it checks only the ped, while the Handle methods also require a
        /// live playerVehicle.
        /// </summary>
        private bool IsPlayerInVehicle()
        {
            return playerPed != null && playerPed.IsInVehicle();
        }

        private float GetAdjustmentStep()
        {
            return isSlowPreset ? GetSlowStep() : ADJUSTMENT_STEP;
        }

        /// <summary>
        /// Captures the player so IsPlayerInVehicle has a ped before the first tick;
        /// UpdatePlayerReferences overwrites both references on every tick.
        /// </summary>
        private void InitializeScript()
        {
            player = Game.Player;
            playerPed = Game.Player.Character;

            Tick += OnTick;
            KeyDown += OnKeyDown;
            KeyUp += OnKeyUp;
        }

        private void LoadConfiguration()
        {
            try
            {
                // Local helper so every lookup uses the same INI path. Each result goes through
                // TryParse or an empty check, so a missing or unparsable key leaves the current
                // field value in place.
                string ReadSetting(string section, string key)
                {
                    return INIread.ReadIniValue(INI_PATH, section, key);
                }

                // Key bindings go into this shared settings object rather than into fields. Names
                // match the Keys enum case-insensitively, so "numpad8" and "NumPad8" both work,
                // and an unparsable value falls back to the default written in each line.
                var settings = My.MySettingsProperty.Settings;

                // Load key configurations - read as strings then cast to correct type
                settings.keyIncrease = Enum.TryParse(ReadSetting(INI_SECTION, "Increase"), true, out System.Windows.Forms.Keys parsedSetting) ? parsedSetting : System.Windows.Forms.Keys.NumPad8;
                settings.keyDecrease = Enum.TryParse(ReadSetting(INI_SECTION, "Decrease"), true, out parsedSetting) ? parsedSetting : System.Windows.Forms.Keys.NumPad2;
                settings.keyFrontUp = Enum.TryParse(ReadSetting(INI_SECTION, "FrontUp"), true, out parsedSetting) ? parsedSetting : System.Windows.Forms.Keys.I;
                settings.keyFrontDown = Enum.TryParse(ReadSetting(INI_SECTION, "FrontDown"), true, out parsedSetting) ? parsedSetting : System.Windows.Forms.Keys.K;
                settings.keyRearUp = Enum.TryParse(ReadSetting(INI_SECTION, "RearUp"), true, out parsedSetting) ? parsedSetting : System.Windows.Forms.Keys.O;
                settings.keyRearDown = Enum.TryParse(ReadSetting(INI_SECTION, "RearDown"), true, out parsedSetting) ? parsedSetting : System.Windows.Forms.Keys.L;
                settings.keyPresetToggle = Enum.TryParse(ReadSetting(INI_SECTION, "PresetToggle"), true, out parsedSetting) ? parsedSetting : System.Windows.Forms.Keys.Divide;

                // Load suspension toggle key
                // Read Toggle from [OPTIONS] first; fallback to [Settings] for backward compatibility
                if (!Enum.TryParse<System.Windows.Forms.Keys>(ReadSetting(INI_SECTION, "Toggle"), true, out System.Windows.Forms.Keys toggleKeyParsed))
                {
                    // Consulted only when [OPTIONS] Toggle is missing or unparsable; if both reads
                    // fail, the key stays NumPad0.
                    if (!Enum.TryParse<System.Windows.Forms.Keys>(ReadSetting("Settings", "Toggle"), true, out toggleKeyParsed))
                    {
                        toggleKeyParsed = System.Windows.Forms.Keys.NumPad0;
                    }
                }
                toggleKey = toggleKeyParsed;

                // Load HUD configuration from INI
                string hudSection = "HUD";
                string hudEnabledStr = ReadSetting(hudSection, "HUDEnabled");
                // Only "true", in any case, turns an option on. Any other non-empty text, such as
                // "1" or "yes", turns it off, and an empty value keeps the default.
                if (!string.IsNullOrEmpty(hudEnabledStr)) hudEnabled = hudEnabledStr.Equals("true", StringComparison.OrdinalIgnoreCase);
                string hudHideStr = ReadSetting(hudSection, "HUDHideWhenNotInVehicle");
                if (!string.IsNullOrEmpty(hudHideStr)) hudHideWhenNotInVehicle = hudHideStr.Equals("true", StringComparison.OrdinalIgnoreCase);
                string hudScaleStr = ReadSetting(hudSection, "HUDScale");
                // float.TryParse here follows the current culture's decimal separator.
                // Out-of-range values are clamped rather than rejected: 2.0 becomes 1.5 and 0.1
                // becomes 0.2.
                if (float.TryParse(hudScaleStr, out float parsedScale)) { if (parsedScale < 0.2f) parsedScale = 0.2f; if (parsedScale > 1.5f) parsedScale = 1.5f; hudScale = parsedScale; }
                string hudXStr = ReadSetting(hudSection, "HUDOffsetX");
                if (int.TryParse(hudXStr, out int parsedX)) hudOffsetX = parsedX;
                string hudYStr = ReadSetting(hudSection, "HUDOffsetY");
                if (int.TryParse(hudYStr, out int parsedY)) hudOffsetY = parsedY;
                string hudStyleStr = ReadSetting(hudSection, "HUDStyle");
                // Any text is stored. RenderMeterHUD matches Gauge and Circle case-insensitively
                // and shows the text bars for every other value.
                if (!string.IsNullOrEmpty(hudStyleStr)) hudStyle = hudStyleStr;
                string hudMaxPsiStr = ReadSetting(hudSection, "HUDMaxPSI");
                if (float.TryParse(hudMaxPsiStr, out float parsedMaxPsi)) { if (parsedMaxPsi < 50f) parsedMaxPsi = 50f; if (parsedMaxPsi > 300f) parsedMaxPsi = 300f; hudMaxPSI = parsedMaxPsi; }
                string hudToggleStr = ReadSetting(hudSection, "HUDToggle");
                // An empty or unparsable HUDToggle keeps the Multiply key.
                if (!string.IsNullOrEmpty(hudToggleStr) && Enum.TryParse<System.Windows.Forms.Keys>(hudToggleStr, true, out System.Windows.Forms.Keys parsedHudToggle))
                {
                    hudToggleKey = parsedHudToggle;
                }

                // Load effect configuration from INI
                string fxSection = "EFFECTS";
                string spreadXStr = ReadSetting(fxSection, "ParticleSpreadX");
                // Every effect number below follows the same clamp-on-parse pattern; for example,
                // ParticleSpreadX=5 becomes 3.0.
                if (float.TryParse(spreadXStr, out float spreadX)) { if (spreadX < 0.1f) spreadX = 0.1f; if (spreadX > 3.0f) spreadX = 3.0f; particleSpreadX = spreadX; }
                string spreadYStr = ReadSetting(fxSection, "ParticleSpreadY");
                if (float.TryParse(spreadYStr, out float spreadY)) { if (spreadY < 0.1f) spreadY = 0.1f; if (spreadY > 3.0f) spreadY = 3.0f; particleSpreadY = spreadY; }
                string layersStr = ReadSetting(fxSection, "ParticleLayers");
                if (int.TryParse(layersStr, out int layers)) { if (layers < 10) layers = 10; if (layers > 100) layers = 100; particleLayers = layers; }
                string perLayerStr = ReadSetting(fxSection, "ParticlesPerLayer");
                if (int.TryParse(perLayerStr, out int perLayer)) { if (perLayer < 1) perLayer = 1; if (perLayer > 10) perLayer = 10; particlesPerLayer = perLayer; }
                // Load spark shape tuning keys (optional)
                string bandHalfMultStr = ReadSetting(fxSection, "ParticleBandHalfMultiplier");
                if (float.TryParse(bandHalfMultStr, out float bandHalfMult)) { if (bandHalfMult < 0.5f) bandHalfMult = 0.5f; if (bandHalfMult > 3.0f) bandHalfMult = 3.0f; sparkBandHalfMultiplier = bandHalfMult; }
                string bandZStr = ReadSetting(fxSection, "ParticleBandZ");
                // The range is negative: values above -0.2 are pulled down to -0.2 and values
                // below -2.0 are raised to it. This keeps the band between 0.2 and 2.0 units below
                // the vehicle centre.
                if (float.TryParse(bandZStr, out float bandZVal)) { if (bandZVal > -0.2f) bandZVal = -0.2f; if (bandZVal < -2.0f) bandZVal = -2.0f; sparkBandZ = bandZVal; }
                string backMultStr = ReadSetting(fxSection, "ParticleBackMultiplier");
                if (float.TryParse(backMultStr, out float backMult)) { if (backMult < 0.2f) backMult = 0.2f; if (backMult > 3.0f) backMult = 3.0f; sparkBackMultiplier = backMult; }
                string offsetXMultStr = ReadSetting(fxSection, "ParticleOffsetXMultiplier");
                if (float.TryParse(offsetXMultStr, out float offsetXMult)) { if (offsetXMult < 0.05f) offsetXMult = 0.05f; if (offsetXMult > 3.0f) offsetXMult = 3.0f; sparkOffsetXMultiplier = offsetXMult; }
                string offsetYMultStr = ReadSetting(fxSection, "ParticleOffsetYMultiplier");
                if (float.TryParse(offsetYMultStr, out float offsetYMult)) { if (offsetYMult < 0.05f) offsetYMult = 0.05f; if (offsetYMult > 3.0f) offsetYMult = 3.0f; sparkOffsetYMultiplier = offsetYMult; }
                string offsetZMaxStr = ReadSetting(fxSection, "ParticleOffsetZMax");
                if (float.TryParse(offsetZMaxStr, out float offsetZMax)) { if (offsetZMax < 0f) offsetZMax = 0f; if (offsetZMax > 0.5f) offsetZMax = 0.5f; sparkOffsetZMax = offsetZMax; }
                string pfxDictStr = ReadSetting(fxSection, "ParticleDictionary");
                // Whitespace-only values are ignored, so a blank key leaves the previous name in
                // place.
                if (!string.IsNullOrWhiteSpace(pfxDictStr))
                {
                    particleDictionary = pfxDictStr;
                }
                string pfxFxStr = ReadSetting(fxSection, "ParticleEffect");
                if (!string.IsNullOrWhiteSpace(pfxFxStr))
                {
                    particleEffect = pfxFxStr;
                }
                // Side/bottom effects always follow the main particle effect
                sideParticleDictionary = particleDictionary;
                sideParticleEffect = particleEffect;
                bottomParticleDictionary = particleDictionary;
                bottomParticleEffect = particleEffect;
                // Multi-effect alternating config: "AlternateParticle" can be either
                // "dict:effect" or just "effect" (dict defaults to ParticleDictionary)
                string altParticleStr = ReadSetting(fxSection, "AlternateParticle");
                if (!string.IsNullOrWhiteSpace(altParticleStr))
                {
                    // "mydict:myfx" sets both parts, and "myfx" alone pairs the effect with
                    // ParticleDictionary. "a:b:c" splits into three parts and so is taken whole,
                    // colons included, as the effect name. In the two-part case an empty side
                    // keeps its previous value.
                    var parts = altParticleStr.Split(':');
                    if (parts.Length == 2)
                    {
                        string dict = parts[0].Trim();
                        string fx = parts[1].Trim();
                        if (!string.IsNullOrEmpty(dict)) alternateParticleDictionary = dict;
                        if (!string.IsNullOrEmpty(fx)) alternateParticleEffect = fx;
                    }
                    else
                    {
                        alternateParticleDictionary = particleDictionary;
                        alternateParticleEffect = altParticleStr.Trim();
                    }
                }
                string maxPerTickStr = ReadSetting(fxSection, "MaxParticlesPerTick");
                if (int.TryParse(maxPerTickStr, out int maxPerTick)) { if (maxPerTick < 50) maxPerTick = 50; if (maxPerTick > 1000) maxPerTick = 1000; maxParticlesPerTick = maxPerTick; }
                string laneCountStr = ReadSetting(fxSection, "ParticleLaneCount");
                if (int.TryParse(laneCountStr, out int laneCount)) { if (laneCount < 1) laneCount = 1; if (laneCount > 8) laneCount = 8; particleLaneCount = laneCount; }
                string minSpeedStr = ReadSetting(fxSection, "ScrapeSpeedMinKmh");
                // Both speed bounds share the 50..300 clamp; a ScrapeSpeedMinKmh of 20 is raised
                // to 50.
                if (float.TryParse(minSpeedStr, out float minSpeed)) { if (minSpeed < 50) minSpeed = 50; if (minSpeed > 300) minSpeed = 300; scrapeSpeedMinKmh = minSpeed; }
                string maxSpeedStr = ReadSetting(fxSection, "ScrapeSpeedMaxKmh");
                if (float.TryParse(maxSpeedStr, out float maxSpeed)) { if (maxSpeed < 50) maxSpeed = 50; if (maxSpeed > 300) maxSpeed = 300; scrapeSpeedMaxKmh = maxSpeed; }
                
                // Load sound settings from INI
                string soundSection = "SETTINGS";
                string soundVolumeStr = ReadSetting(soundSection, "SOUND_VOLUME");
                if (float.TryParse(soundVolumeStr, out float soundVol)) { if (soundVol < 0) soundVol = 0; if (soundVol > 1.0f) soundVol = 1.0f; soundVolume = soundVol; }

                // Load preset valve settings (slow factor, raise/lower steps)
                string presetSlowFactorStr = ReadSetting(INI_SECTION, "PresetSlowFactor");
                if (float.TryParse(presetSlowFactorStr, out float presetSlowFactor)) { if (presetSlowFactor < 0.05f) presetSlowFactor = 0.05f; if (presetSlowFactor > 1.0f) presetSlowFactor = 1.0f; this.presetSlowFactor = presetSlowFactor; }
                string presetRaiseStepStr = ReadSetting(INI_SECTION, "SLOW_RAISE_STEP");
                string presetLowerStepStr = ReadSetting(INI_SECTION, "SLOW_LOWER_STEP");
                // The raise floor is the SLOW_RAISE_STEP constant, so a configured 0.001 becomes
                // 0.005; the lower step may go down to 0.0005.
                if (float.TryParse(presetRaiseStepStr, out float raiseStep)) { if (raiseStep < SLOW_RAISE_STEP) raiseStep = SLOW_RAISE_STEP; if (raiseStep > 0.3f) raiseStep = 0.3f; this.slowRaiseStepConfig = raiseStep; }
                if (float.TryParse(presetLowerStepStr, out float lowerStep)) { if (lowerStep < 0.0005f) lowerStep = 0.0005f; if (lowerStep > 0.3f) lowerStep = 0.3f; this.slowLowerStepConfig = lowerStep; }
                
                // Save settings
                settings.Save();
            }
            catch (Exception ex)
            {
                // An exception ends loading at that point: fields already assigned keep their new
                // values, the rest keep their defaults, and the settings are not saved.
                GTA.UI.Screen.ShowSubtitle($"ValneRen: Error loading configuration - {ex.Message}", 2000);
            }
        }

        /// <summary>
        /// A step made by a held key in this tick is pushed at once by its handler's own
        /// ApplyStanceToVehicle call, in addition to the force pass earlier in the same tick.
        /// </summary>
        public void OnTick(object sender, EventArgs e)
        {
            // Update stored state first so vehicle transitions are detected reliably
            UpdatePlayerReferences();

            // Enforce suspension stance each frame to prevent vanilla suspension drift
            if (isSuspensionEnabled)
            {
                ApplyStanceToVehicles();
            }

            // Check scraping effects
            CheckAndHandleScrapingEffects();

            // Handle key-press processing for continuous hold adjustments
            if (isSuspensionEnabled && IsPlayerInVehicle())
            {
                // Held keys are independent and run in this order. Overall steps come first and
                // copy their level to front and rear, then per-axis steps adjust from there, so a
                // held front or rear key still leaves that axis offset from the overall level.
                if (isIncreaseKeyPressed)
                {
                    HandleStanceIncrease(false);
                }

                if (isDecreaseKeyPressed)
                {
                    HandleStanceDecrease(false);
                }

                if (isFrontUpKeyPressed)
                {
                    HandleFrontStanceIncrease(false);
                }

                if (isFrontDownKeyPressed)
                {
                    HandleFrontStanceDecrease(false);
                }

                if (isRearUpKeyPressed)
                {
                    HandleRearStanceIncrease(false);
                }

                if (isRearDownKeyPressed)
                {
                    HandleRearStanceDecrease(false);
                }
            }

            // Render HUD last each tick so it always draws, even when suspension is disabled
            RenderMeterHUD();
        }

        /// <summary>
        /// Compares last tick's vehicle with the current one to detect three transitions: a direct
        /// seat swap, entering from foot, and leaving. Stance is saved by handle whenever a vehicle
        /// is left. Only entry from foot restores it; a direct swap clears the new car's entry and
        /// starts it at 0.0.
        /// </summary>
        private void UpdatePlayerReferences()
        {
            var previousVehicle = playerVehicle;
            player = Game.Player;
            playerPed = Game.Player.Character;
            playerLastVehicle = player.LastVehicle;
            // CurrentVehicle is null on foot, and the transition branches below depend on that
            // null.
            playerVehicle = playerPed.CurrentVehicle;

            // Switching directly from one vehicle to another
            if (previousVehicle != null && previousVehicle != playerVehicle && playerVehicle != null)
            {
                // Save stance data of the vehicle we're leaving (if it still exists)
                if (previousVehicle != null && previousVehicle.Exists())
                {
                    // The levels still describe the vehicle being left here, because they are
                    // reset just below.
                    vehicleStanceMemory[previousVehicle.Handle] = new VehicleStanceData(stanceLevel, frontStanceLevel, rearStanceLevel);
                }
                
                // New vehicle: discard any saved stance and force default height (overall/front/rear at 0.00)
                if (playerVehicle.Exists())
                {
                    try
                    {
                        // Removing the entry means a later entry into this car from foot also
                        // finds no saved data and starts at default height.
                        vehicleStanceMemory.Remove(playerVehicle.Handle);
                    }
                    catch { }
                    
                    stanceLevel = MAX_STANCE;
                    frontStanceLevel = MAX_STANCE;
                    rearStanceLevel = MAX_STANCE;
                    
                    // Apply forces to new vehicle without recursive state calls
                    ApplyStanceToVehicle();
                    // Reset the keep-applied window
                    applyOnEnterTicks = 0;
                    // Reset scraping sound flags for new vehicle
                    hasPlayedScrapeOverall = false;
                    hasPlayedScrapeFront = false;
                    hasPlayedScrapeRear = false;
                    // Stop the looping sound - it will restart when conditions are met
                    StopScrapeLoop();
                }
            }
            // Entering a vehicle from foot
            else if (previousVehicle == null && playerVehicle != null)
            {
                // Example: leave a car at overall -0.10, front -0.17, rear -0.10 and get back in
                // from foot. The saved triple is restored, and because front differs from overall,
                // the per-axis force mode resumes.
                int vehicleHandle = playerVehicle.Handle;
                if (vehicleStanceMemory.ContainsKey(vehicleHandle))
                {
                    // Restore saved stance from previous time in this vehicle
                    VehicleStanceData savedStance = vehicleStanceMemory[vehicleHandle];
                    stanceLevel = savedStance.overallStance;
                    frontStanceLevel = savedStance.frontStance;
                    rearStanceLevel = savedStance.rearStance;
                }
                else
                {
                    // No saved stance: use normal height (overall/front/rear at 0.00)
                    stanceLevel = MAX_STANCE;
                    frontStanceLevel = MAX_STANCE;
                    rearStanceLevel = MAX_STANCE;
                }
                
                // Only applies forces if suspension is ON
                ApplyStanceToVehicle();
                // Reset the keep-applied window
                applyOnEnterTicks = 0;
                // Reset scraping sound flags for new vehicle
                hasPlayedScrapeOverall = false;
                hasPlayedScrapeFront = false;
                hasPlayedScrapeRear = false;
                // Stop the looping sound - it will restart when conditions are met
                StopScrapeLoop();
            }
            else if (previousVehicle != null && playerVehicle == null)
            {
                // EXITING a vehicle (e.g., jacking)
                if (previousVehicle.Exists())
                {
                    // Save stance before exiting
                    vehicleStanceMemory[previousVehicle.Handle] = new VehicleStanceData(stanceLevel, frontStanceLevel, rearStanceLevel);
                    
                    // Wait 150ms (allow jacked animation to complete)
                    Script.Wait(150);
                    
                    // Apply forces multiple times to fight the native auto-return
                    for (int i = 0; i < 15; i++)
                    {
                        // Script.Wait pauses this script for 150 ms plus 15 × 40 ms, 750 ms in
                        // all, and OnTick cannot run again until the sequence finishes. Exists is
                        // checked on every pass because the car can be removed meanwhile.
                        if (previousVehicle.Exists())
                        {
                            // Example with front -0.17 and rear -0.10: the front push is -0.595
                            // one unit forward, and the rear pushes are -0.40 at 1.0 and 1.2 units
                            // back, plus -0.25 at 0.8 back for the first 8 passes. These
                            // multipliers exceed those of the per-tick pass, which uses the raw
                            // levels.
                            if (frontStanceLevel != stanceLevel || rearStanceLevel != stanceLevel)
                            {
                                // Per-axis mode: front axle and rear axle forces separate
                                previousVehicle.ApplyForce(new GTA.Math.Vector3(0, 0, frontStanceLevel * 3.5f), new GTA.Math.Vector3(0, 1.0f, 0), ForceType.MaxForceRot2);
                                previousVehicle.ApplyForce(new GTA.Math.Vector3(0, 0, rearStanceLevel * 4f), new GTA.Math.Vector3(0, -1.0f, 0), ForceType.MaxForceRot2);
                                previousVehicle.ApplyForce(new GTA.Math.Vector3(0, 0, rearStanceLevel * 4f), new GTA.Math.Vector3(0, -1.2f, 0), ForceType.MaxForceRot2);
                                if (i < 8)
                                {
                                    previousVehicle.ApplyForce(new GTA.Math.Vector3(0, 0, rearStanceLevel * 2.5f), new GTA.Math.Vector3(0, -0.8f, 0), ForceType.MaxForceRot2);
                                }
                            }
                            else
                            {
                                // Uniform mode: single central force
                                previousVehicle.ApplyForce(new GTA.Math.Vector3(0, 0, stanceLevel * 3.5f), new GTA.Math.Vector3(), ForceType.MaxForceRot2);
                                // Uniform example: overall -0.17 gives -0.595 at the centre and
                                // -0.34 one unit back.
                                previousVehicle.ApplyForce(new GTA.Math.Vector3(0, 0, stanceLevel * 2.0f), new GTA.Math.Vector3(0, -1.0f, 0), ForceType.MaxForceRot2);
                            }
                            Script.Wait(40);
                        }
                    }
                }

                // After jacked sequence finishes, resume normal soft locking
                applyOnEnterTicks = 0;
            }
        }

        /// <summary>
        /// Per-tick force pass from OnTick. Each level is used directly as the Z component of the
        /// force, so -0.17 pushes down with 0.17 and 0.0 pushes nothing.
        /// </summary>
        private void ApplyStanceToVehicles()
        {
            // If suspension is disabled, do nothing
            if (!isSuspensionEnabled) return;

            // Last vehicle (when on foot after exit) – keep pressed down until a new vehicle is entered
            if (playerLastVehicle != null && playerLastVehicle.Exists())
            {
                // Runs before the seated check and without the zero-threshold test. It therefore
                // fires every tick while that vehicle exists, whether or not the player is in it,
                // and uses only the overall level.
                playerLastVehicle.ApplyForce(new GTA.Math.Vector3(0.0f, 0.0f, stanceLevel), new GTA.Math.Vector3(), ForceType.MaxForceRot2);
            }

            // Current vehicle (when player is in a vehicle) – only while seated
            if (!playerPed.IsInVehicle() || playerVehicle == null || !playerVehicle.Exists()) return;

            // Skip application when effectively at 0.0f across all axes (treat as off)
            float threshold = 0.0005f;
            // Example: overall 0.0 with front -0.02 fails this test, so per-axis forces still
            // apply even though the overall level reads neutral.
            if (System.Math.Abs(stanceLevel) < threshold && System.Math.Abs(frontStanceLevel) < threshold && System.Math.Abs(rearStanceLevel) < threshold)
            {
                return; // Vanilla neutral
            }

            // While front and rear match the overall level, apply a uniform force at the center;
            // once they differ, switch to per-axis positions to preserve that difference.
            if (frontStanceLevel != stanceLevel || rearStanceLevel != stanceLevel)
            {
                // Front / Rear mode: forces at their respective axle positions
                playerVehicle.ApplyForce(new GTA.Math.Vector3(0.0f, 0.0f, frontStanceLevel), new GTA.Math.Vector3(0f, 1.0f, 0f), ForceType.MaxForceRot2);
                // Front and rear forces act one unit ahead of and behind the vehicle origin along
                // its own Y axis. With front 0.0 and rear -0.12, only the rear end is pushed down,
                // since the front force has zero Z.
                playerVehicle.ApplyForce(new GTA.Math.Vector3(0.0f, 0.0f, rearStanceLevel), new GTA.Math.Vector3(0f, -1.0f, 0f), ForceType.MaxForceRot2);
            }
            else
            {
                // Uniform mode: single force at center of mass
                playerVehicle.ApplyForce(new GTA.Math.Vector3(0.0f, 0.0f, stanceLevel), new GTA.Math.Vector3(), ForceType.MaxForceRot2);
            }

            // Keep-applied window
            if (applyOnEnterTicks > 0)
            {
                ApplyStanceToVehicle();
                applyOnEnterTicks--;
            }
        }

        // Key handling with both fast and precise control
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Dispatch stops at the first matching branch, so if two bindings share a key only the
            // earlier one fires; the HUD toggle comes before every other binding.
            var settings = My.MySettingsProperty.Settings;
            
            // HUD quick toggle (default: Multiply / numpad *)
            if (e.KeyCode == hudToggleKey)
            {
                hudEnabled = !hudEnabled;
                GTA.UI.Screen.ShowSubtitle($"Air HUD: {(hudEnabled ? "ON" : "OFF")}", 1000);
            }
            // Suspension toggle key
            else if (e.KeyCode == toggleKey)
            {
                // Toggle, preset and adjustment keys are refused on foot with a subtitle, while
                // the HUD key works anywhere.
                if (!IsPlayerInVehicle())
                {
                    GTA.UI.Screen.ShowSubtitle("Enter a vehicle to use air suspension", 1200);
                    return;
                }
                // Switching off leaves the levels stored; forces stop because every force path
                // checks isSuspensionEnabled, and they resume with the same levels when it is
                // switched back on.
                isSuspensionEnabled = !isSuspensionEnabled;
                if (!isSuspensionEnabled)
                {
                    // Turning OFF: stop all actions instantly
                    isIncreaseKeyPressed = false;
                    isDecreaseKeyPressed = false;
                    isFrontUpKeyPressed = false;
                    isFrontDownKeyPressed = false;
                    isRearUpKeyPressed = false;
                    isRearDownKeyPressed = false;
                    hasPlayedScrapeOverall = false;
                    hasPlayedScrapeFront = false;
                    hasPlayedScrapeRear = false;
                    StopScrapeLoop();
                    StopRaiseSound();
                    StopLowerSound();
                }
                GTA.UI.Screen.ShowSubtitle($"Air Suspension: {(isSuspensionEnabled ? "ON" : "OFF")}", 1000);
                PlayToggleSound();
                return;
            }
            // Valve preset toggle (FAST <-> SLOW)
            else if (e.KeyCode == settings.keyPresetToggle)
            {
                if (!IsPlayerInVehicle())
                {
                    GTA.UI.Screen.ShowSubtitle("Enter a vehicle to change valve preset", 1200);
                    return;
                }
                // GetRaiseStep and GetLowerStep read this flag on each call, so a switch during a
                // hold takes effect on the next step; it also selects which MP3 the next audible
                // press plays.
                isSlowPreset = !isSlowPreset;
                GTA.UI.Screen.ShowSubtitle($"VALVE : {(isSlowPreset ? "SLOW" : "FAST")}", 1000);
                PlayToggleSound();
                return;
            }
            // Raise - COMBINED (Up key)
            else if (e.KeyCode == settings.keyIncrease && !isIncreaseKeyPressed)
            {
                if (!IsPlayerInVehicle())
                {
                    GTA.UI.Screen.ShowSubtitle("Must be in a vehicle to raise", 1200);
                    return;
                }
                // The flag is set before the first step so OnTick continues from here. This first
                // step plays the sound, and the steps OnTick repeats are silent.
                isIncreaseKeyPressed = true;
                // Allow other axis holds to run simultaneously (no single-axis lock)
                HandleStanceIncrease(true);
            }
            // Lower - COMBINED (Down key)
            else if (e.KeyCode == settings.keyDecrease && !isDecreaseKeyPressed)
            {
                if (!IsPlayerInVehicle())
                {
                    GTA.UI.Screen.ShowSubtitle("Must be in a vehicle to lower", 1200);
                    return;
                }
                isDecreaseKeyPressed = true;
                // Allow other axis holds to run simultaneously (no single-axis lock)
                HandleStanceDecrease(true);
            }
            // Front Raise (I key)
            else if (e.KeyCode == settings.keyFrontUp && !isFrontUpKeyPressed)
            {
                if (!IsPlayerInVehicle())
                {
                    GTA.UI.Screen.ShowSubtitle("Must be in a vehicle to raise front", 1200);
                    return;
                }
                isFrontUpKeyPressed = true;
                HandleFrontStanceIncrease(true);
            }
            // Front Lower (K key)
            else if (e.KeyCode == settings.keyFrontDown && !isFrontDownKeyPressed)
            {
                if (!IsPlayerInVehicle())
                {
                    GTA.UI.Screen.ShowSubtitle("Must be in a vehicle to lower front", 1200);
                    return;
                }
                isFrontDownKeyPressed = true;
                HandleFrontStanceDecrease(true);
            }
            // Rear Raise (O key)
            else if (e.KeyCode == settings.keyRearUp && !isRearUpKeyPressed)
            {
                if (!IsPlayerInVehicle())
                {
                    GTA.UI.Screen.ShowSubtitle("Must be in a vehicle to raise rear", 1200);
                    return;
                }
                isRearUpKeyPressed = true;
                HandleRearStanceIncrease(true);
            }
            // Rear Lower (L key)
            else if (e.KeyCode == settings.keyRearDown && !isRearDownKeyPressed)
            {
                if (!IsPlayerInVehicle())
                {
                    GTA.UI.Screen.ShowSubtitle("Must be in a vehicle to lower rear", 1200);
                    return;
                }
                isRearDownKeyPressed = true;
                HandleRearStanceDecrease(true);
            }
        }
        
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing any raise key stops the shared raise sound even if another raise key is
            // still held, and lower keys behave the same way. Keys with no held state, such as the
            // toggles and the HUD key, have no branch here.
            var settings = My.MySettingsProperty.Settings;
            
            // Release flags to allow next press to trigger
            if (e.KeyCode == settings.keyIncrease)
            {
                isIncreaseKeyPressed = false;
                StopRaiseSound();
            }
            else if (e.KeyCode == settings.keyDecrease)
            {
                isDecreaseKeyPressed = false;
                hasPlayedScrapeOverall = false;
                StopLowerSound();
            }
            else if (e.KeyCode == settings.keyFrontUp)
            {
                isFrontUpKeyPressed = false;
                StopRaiseSound();
            }
            else if (e.KeyCode == settings.keyFrontDown)
            {
                isFrontDownKeyPressed = false;
                hasPlayedScrapeFront = false;
                StopLowerSound();
            }
            else if (e.KeyCode == settings.keyRearUp)
            {
                isRearUpKeyPressed = false;
                StopRaiseSound();
            }
            else if (e.KeyCode == settings.keyRearDown)
            {
                isRearDownKeyPressed = false;
                hasPlayedScrapeRear = false;
                StopLowerSound();
            }
        }

        /// <summary>
        /// Single overall step, shared by the first key press and every held tick. The guards run
        /// before any change, so nothing happens on foot or with the suspension off, and the early
        /// return at the limit also skips the sound and the extra force push.
        /// </summary>
        private void HandleStanceIncrease(bool playSound)
        {
            // Check if player is in a vehicle and vehicle still exists
            if (playerVehicle == null || !playerVehicle.Exists() || playerPed.CurrentVehicle == null)
            {
                return;
            }
            
            // Check if suspension is enabled
            if (!isSuspensionEnabled)
            {
                return;
            }
            
            // Prevent sound spam when already at maximum
            if (stanceLevel >= MAX_STANCE) return;

            // FAST example: -0.17 becomes -0.1492, and after eight steps the level is -0.0036. The
            // ninth step would pass 0.0 and is clamped to it.
            stanceLevel = Math.Min(stanceLevel + GetRaiseStep(), MAX_STANCE);
            // Keep front and rear in sync with the overall level
            frontStanceLevel = stanceLevel;
            // Copying the overall value onto both axes discards any front or rear offset, and the
            // force code returns to uniform centre mode.
            rearStanceLevel = stanceLevel;
            
            PlayRaiseSound(playSound);
            
            // Pushes immediately and redraws the HUD, so a step adds a force on top of the
            // per-tick pass in the same tick.
            ApplyStanceToVehicle();
            DisplayStanceLevel();
        }

        private void HandleStanceDecrease(bool playSound)
        {
            // Check if player is in a vehicle and vehicle still exists
            if (playerVehicle == null || !playerVehicle.Exists() || playerPed.CurrentVehicle == null)
            {
                return;
            }
            
            // Check if suspension is enabled
            if (!isSuspensionEnabled)
            {
                return;
            }
            
            // Prevent sound spam when already at minimum
            if (stanceLevel <= MIN_STANCE) return;

            // With defaults, SLOW lowers by 0.0008 per tick and reaches -0.17 after 213 steps,
            // while FAST gets there in 9.
            stanceLevel = Math.Max(stanceLevel - GetLowerStep(), MIN_STANCE);
            // Keep front and rear in sync with the overall level
            frontStanceLevel = stanceLevel;
            rearStanceLevel = stanceLevel;
            
            PlayLowerSound(playSound);
            
            ApplyStanceToVehicle();
            DisplayStanceLevel();
        }

        /// <summary>
        /// Changes only the front level. stanceLevel stays where it is, so once front differs from
        /// it the force code switches to per-axis mode.
        /// </summary>
        private void HandleFrontStanceIncrease(bool playSound)
        {
            // Check if player is in a vehicle and vehicle still exists
            if (playerVehicle == null || !playerVehicle.Exists() || playerPed.CurrentVehicle == null)
            {
                return;
            }
            
            // Check if suspension is enabled
            if (!isSuspensionEnabled)
            {
                return;
            }
            
            // Prevent sound spam when already at maximum
            if (frontStanceLevel >= MAX_STANCE) return;

            frontStanceLevel = Math.Min(frontStanceLevel + GetRaiseStep(), MAX_STANCE);
            
            PlayRaiseSound(playSound);
            
            ApplyStanceToVehicle();
            DisplayStanceLevel();
        }

        /// <summary>
        /// Lowering only the front to -0.17 is enough for the stance condition of scraping, because
        /// that check tests each axis separately.
        /// </summary>
        private void HandleFrontStanceDecrease(bool playSound)
        {
            // Check if player is in a vehicle and vehicle still exists
            if (playerVehicle == null || !playerVehicle.Exists() || playerPed.CurrentVehicle == null)
            {
                return;
            }
            
            // Check if suspension is enabled
            if (!isSuspensionEnabled)
            {
                return;
            }
            
            // Prevent sound spam when already at minimum
            if (frontStanceLevel <= MIN_STANCE) return;

            frontStanceLevel = Math.Max(frontStanceLevel - GetLowerStep(), MIN_STANCE);
            
            PlayLowerSound(playSound);
            
            ApplyStanceToVehicle();
            DisplayStanceLevel();
        }

        /// <summary>
        /// Rear counterpart of the front handlers: only rearStanceLevel moves, so the same switch
        /// to per-axis force mode applies.
        /// </summary>
        private void HandleRearStanceIncrease(bool playSound)
        {
            // Check if player is in a vehicle and vehicle still exists
            if (playerVehicle == null || !playerVehicle.Exists() || playerPed.CurrentVehicle == null)
            {
                return;
            }
            
            // Check if suspension is enabled
            if (!isSuspensionEnabled)
            {
                return;
            }
            
            // Prevent sound spam when already at maximum
            if (rearStanceLevel >= MAX_STANCE) return;

            rearStanceLevel = Math.Min(rearStanceLevel + GetRaiseStep(), MAX_STANCE);
            
            PlayRaiseSound(playSound);
            
            ApplyStanceToVehicle();
            DisplayStanceLevel();
        }

        private void HandleRearStanceDecrease(bool playSound)
        {
            // Check if player is in a vehicle and vehicle still exists
            if (playerVehicle == null || !playerVehicle.Exists() || playerPed.CurrentVehicle == null)
            {
                return;
            }
            
            // Check if suspension is enabled
            if (!isSuspensionEnabled)
            {
                return;
            }
            
            // Prevent sound spam when already at minimum
            if (rearStanceLevel <= MIN_STANCE) return;

            rearStanceLevel = Math.Max(rearStanceLevel - GetLowerStep(), MIN_STANCE);
            
            PlayLowerSound(playSound);
            
            ApplyStanceToVehicle();
            DisplayStanceLevel();
        }

        /// <summary>
        /// Silent calls from held-key ticks return before any file work. The file depends on the
        /// preset, and the lookup tries the assembly folder, then the working directory, then a
        /// relative scripts path; the subtitle reports only the last path tried.
        /// </summary>
        private void PlayRaiseSound(bool shouldPlay)
        {
            if (!shouldPlay)
            {
                return;
            }
            
            try
            {
                string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string fastFileName = "2WayLift.mp3";
                string slowFileName = "2WayOri_Raising.mp3";
                string presetFileName = isSlowPreset ? slowFileName : fastFileName;
                string audioPath = Path.Combine(dllPath, "Audio2Way", presetFileName);
                
                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine(Environment.CurrentDirectory, "Audio2Way", presetFileName);
                }
                
                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine("scripts", "Audio2Way", presetFileName);
                }
                
                if (!File.Exists(audioPath))
                {
                    GTA.UI.Screen.ShowSubtitle($"Audio file not found. Tried: {audioPath}", 1500);
                    Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                    return;
                }
                
                // Stop any currently playing raise sound
                StopRaiseSound();
                
                // Create reader with explicit volume setting
                var audioFileReader = new AudioFileReader(audioPath);
                audioFileReader.Volume = soundVolume;
                var waveOutEvent = new WaveOutEvent();
                
                // Keep references to clean up later
                currentRaiseReader = audioFileReader;
                currentRaiseWave = waveOutEvent;
                
                // Hook up completion event to dispose resources
                waveOutEvent.PlaybackStopped += (sender, e) =>
                {
                    try
                    {
                        waveOutEvent?.Dispose();
                        audioFileReader?.Dispose();
                    }
                    catch { }
                    finally
                    {
                        // These checks matter when a newer press has already replaced the fields:
                        // the old playback's stop event then leaves the new handles alone.
                        if (ReferenceEquals(currentRaiseWave, waveOutEvent)) currentRaiseWave = null;
                        if (ReferenceEquals(currentRaiseReader, audioFileReader)) currentRaiseReader = null;
                    }
                };
                
                waveOutEvent.Init(audioFileReader);
                // The 50 ms sleep that follows blocks the script's thread on every audible press.
                waveOutEvent.Play();
                
                // Give a small delay for audio to start
                System.Threading.Thread.Sleep(50);
            }
            catch (Exception ex)
            {
                // Any exception from opening or playing the file falls back to the game's frontend
                // sound.
                GTA.UI.Screen.ShowSubtitle($"Sound error: {ex.Message}", 1500);
                Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
            }
        }

        /// <summary>
        /// Stop has its own try so that Dispose still runs when Stop throws. The outer catch
        /// swallows dispose errors, and the PlaybackStopped handler may have cleared the fields
        /// already.
        /// </summary>
        private void StopRaiseSound()
        {
            try
            {
                if (currentRaiseWave != null)
                {
                    // Stop stops any playing; then dispose
                    try { currentRaiseWave.Stop(); } catch { }
                    currentRaiseWave.Dispose();
                    currentRaiseWave = null;
                }

                if (currentRaiseReader != null)
                {
                    currentRaiseReader.Dispose();
                    currentRaiseReader = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Mirror of PlayRaiseSound with its own handles, so a raise sound and a lower sound can
        /// play over each other.
        /// </summary>
        private void PlayLowerSound(bool shouldPlay)
        {
            if (!shouldPlay)
            {
                return;
            }
            
            try
            {
                string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string fastFileName = "2wayRelease.mp3";
                string slowFileName = "2WayOri_Lowering.mp3";
                string presetFileName = isSlowPreset ? slowFileName : fastFileName;
                string audioPath = Path.Combine(dllPath, "Audio2Way", presetFileName);
                
                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine(Environment.CurrentDirectory, "Audio2Way", presetFileName);
                }
                
                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine("scripts", "Audio2Way", presetFileName);
                }
                
                if (!File.Exists(audioPath))
                {
                    GTA.UI.Screen.ShowSubtitle($"Audio file not found. Tried: {audioPath}", 1500);
                    Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                    return;
                }
                
                // Stop any currently playing lower sound
                StopLowerSound();
                
                // Create reader with explicit volume setting
                var audioFileReader = new AudioFileReader(audioPath);
                audioFileReader.Volume = soundVolume;
                var waveOutEvent = new WaveOutEvent();
                
                // Keep references to clean up later
                currentLowerReader = audioFileReader;
                currentLowerWave = waveOutEvent;
                
                // Hook up completion event to dispose resources
                waveOutEvent.PlaybackStopped += (sender, e) =>
                {
                    try
                    {
                        waveOutEvent?.Dispose();
                        audioFileReader?.Dispose();
                    }
                    catch { }
                    finally
                    {
                        if (ReferenceEquals(currentLowerWave, waveOutEvent)) currentLowerWave = null;
                        if (ReferenceEquals(currentLowerReader, audioFileReader)) currentLowerReader = null;
                    }
                };
                
                waveOutEvent.Init(audioFileReader);
                waveOutEvent.Play();
                
                // Give a small delay for audio to start
                System.Threading.Thread.Sleep(50);
            }
            catch (Exception ex)
            {
                GTA.UI.Screen.ShowSubtitle($"Sound error: {ex.Message}", 1500);
                Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
            }
        }

        /// <summary>
        /// Mirror of StopRaiseSound for the lower handles; called on lower-key release, on a new
        /// audible lower press and when the suspension is switched off.
        /// </summary>
        private void StopLowerSound()
        {
            try
            {
                if (currentLowerWave != null)
                {
                    // Stop stops any playing; then dispose
                    try { currentLowerWave.Stop(); } catch { }
                    currentLowerWave.Dispose();
                    currentLowerWave = null;
                }

                if (currentLowerReader != null)
                {
                    currentLowerReader.Dispose();
                    currentLowerReader = null;
                }
            }
            catch { }
        }

        private void PlayScrapeSound()
        {
            // Play one-shot (not looped)
            try
            {
                string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string audioPath = Path.Combine(dllPath, "Audio2Way", "scraping.mp3");
                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine(Environment.CurrentDirectory, "Audio2Way", "scraping.mp3");
                }
                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine("scripts", "Audio2Way", "scraping.mp3");
                }
                if (!File.Exists(audioPath))
                {
                    GTA.UI.Screen.ShowSubtitle($"Audio file not found. Tried: {audioPath}", 1500);
                    Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                    return;
                }

                // Use a resampler to a lower sample rate
                var audioFileReader = new AudioFileReader(audioPath);
                audioFileReader.Volume = soundVolume;
                var waveOutEvent = new WaveOutEvent();
                // Choose a lower sample rate than the source
                int targetRate = Math.Max(8000, audioFileReader.WaveFormat.SampleRate / 2);
                var resampler = new MediaFoundationResampler(audioFileReader, new WaveFormat(targetRate, audioFileReader.WaveFormat.Channels));
                // Resampler quality (1 = fastest, 60 = best)
                resampler.ResamplerQuality = 60;

                waveOutEvent.PlaybackStopped += (s, ev) =>
                {
                    waveOutEvent.Dispose();
                    resampler.Dispose();
                    audioFileReader.Dispose();
                };

                waveOutEvent.Init(resampler);
                waveOutEvent.Play();

                // Give a small delay for audio to start
                System.Threading.Thread.Sleep(50);
            }
            catch (Exception ex)
            {
                GTA.UI.Screen.ShowSubtitle($"Sound error: {ex.Message}", 1500);
                Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
            }
        }

        /// <summary>
        /// No field keeps this playback, so its PlaybackStopped handler is the only cleanup, and
        /// quick repeated toggles can overlap.
        /// </summary>
        private void PlayToggleSound()
        {
            try
            {
                string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string fileName = "switch.mp3";
                string audioPath = Path.Combine(dllPath, "Audio2Way", fileName);
                
                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine(Environment.CurrentDirectory, "Audio2Way", fileName);
                }
                
                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine("scripts", "Audio2Way", fileName);
                }
                
                if (!File.Exists(audioPath))
                {
                    GTA.UI.Screen.ShowSubtitle($"Audio file not found. Tried: {audioPath}", 1500);
                    Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                    return;
                }
                
                var audioFileReader = new AudioFileReader(audioPath);
                audioFileReader.Volume = soundVolume;
                var waveOutEvent = new WaveOutEvent();
                
                waveOutEvent.PlaybackStopped += (s, ev) =>
                {
                    waveOutEvent.Dispose();
                    audioFileReader.Dispose();
                };
                
                waveOutEvent.Init(audioFileReader);
                waveOutEvent.Play();
                
                System.Threading.Thread.Sleep(50);
            }
            catch (Exception ex)
            {
                GTA.UI.Screen.ShowSubtitle($"Sound error: {ex.Message}", 1500);
                Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
            }
        }

        /// <summary>
        /// Checks the minimum speed and the road itself, then returns early if a loop is already
        /// running; the maximum speed is checked only by CheckAndHandleScrapingEffects.
        /// </summary>
        private void StartScrapeLoop()
        {
            try
            {
                // Check speed constraint: must be at least scrapeSpeedMinKmh
                float speedMs = 0f;
                try
                {
                    speedMs = playerVehicle != null ? playerVehicle.Speed : 0f; // m/s
                }
                catch
                {
                    speedMs = 0f;
                }

                // Example: 15 m/s × 3.6 = 54 km/h, which passes the default 50 km/h floor.
                float speedKmh = speedMs * 3.6f;
                if (speedKmh < scrapeSpeedMinKmh)
                {
                    return; // Too slow to scrape
                }

                // Additional check: vehicle must be on a road surface for the sound to play
                bool onRoad = false;
                try
                {
                    Vector3 vehiclePos = playerVehicle != null ? playerVehicle.Position : (playerPed != null ? playerPed.Position : new Vector3());
                    // A false result or an exception both mean no sound on this call; while
                    // scraping stays active, CheckAndHandleScrapingEffects calls this again on
                    // later evaluations.
                    onRoad = Function.Call<bool>(Hash.IS_POINT_ON_ROAD, vehiclePos.X, vehiclePos.Y, vehiclePos.Z, playerVehicle);
                }
                catch
                {
                    onRoad = false;
                }

                if (!onRoad)
                {
                    return;
                }

                if (isScrapeLooping)
                {
                    return;
                }
                
                string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string audioPath = Path.Combine(dllPath, "Audio2Way", "scraping.mp3");

                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine(Environment.CurrentDirectory, "Audio2Way", "scraping.mp3");
                }

                if (!File.Exists(audioPath))
                {
                    audioPath = Path.Combine("scripts", "Audio2Way", "scraping.mp3");
                }

                if (!File.Exists(audioPath))
                {
                    GTA.UI.Screen.ShowSubtitle($"Audio file not found. Tried: {audioPath}", 1500);
                    Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
                    return;
                }

                scrapeLoopReader = new AudioFileReader(audioPath);
                scrapeLoopReader.Volume = soundVolume;
                // Wrap with LoopStream so the scrape sound keeps looping
                scrapeLoopStream = new LoopStream(scrapeLoopReader) { EnableLooping = true };
                scrapeLoopWaveOut = new WaveOutEvent();
                // Half the source rate, but never below 8000 Hz: a 44100 Hz file plays through a
                // 22050 Hz resampler, and an 11025 Hz file through an 8000 Hz one.
                int targetScrapeRate = Math.Max(8000, scrapeLoopStream.WaveFormat.SampleRate / 2);
                scrapeLoopResampler = new MediaFoundationResampler(scrapeLoopStream, new WaveFormat(targetScrapeRate, scrapeLoopStream.WaveFormat.Channels));
                // Resampler quality (1 = fastest, 60 = best)
                scrapeLoopResampler.ResamplerQuality = 60;

                scrapeLoopWaveOut.Init(scrapeLoopResampler);
                // The flag is set before Play, so if Play throws, the catch leaves the built chain
                // in the fields, and the next StopScrapeLoop releases it.
                isScrapeLooping = true;
                scrapeLoopWaveOut.Play();
            }
            catch (Exception ex)
            {
                // A chain that never reached looping is released, so a retry builds a fresh one.
                if (!isScrapeLooping) StopScrapeLoop();
                GTA.UI.Screen.ShowSubtitle($"Sound error: {ex.Message}", 1500);
                Audio.PlaySoundFrontendAndForget("WAYPOINT_SET", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
            }
        }

        /// <summary>
        /// Clears the flag first, so a later StartScrapeLoop rebuilds even if a dispose throws and
        /// the outer catch skips the remaining steps. Each member is null-checked and nulled, so
        /// repeated calls do nothing once the chain is gone.
        /// </summary>
        private void StopScrapeLoop()
        {
            try
            {
                isScrapeLooping = false;
                if (scrapeLoopWaveOut != null)
                {
                    try { scrapeLoopWaveOut.Stop(); } catch { }
                    scrapeLoopWaveOut.Dispose();
                    scrapeLoopWaveOut = null;
                }

                if (scrapeLoopResampler != null)
                {
                    scrapeLoopResampler.Dispose();
                    scrapeLoopResampler = null;
                }

                if (scrapeLoopStream != null)
                {
                    scrapeLoopStream.Dispose();
                    scrapeLoopStream = null;
                }

                if (scrapeLoopReader != null)
                {
                    scrapeLoopReader.Dispose();
                    scrapeLoopReader = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Immediate force push used by the key handlers and vehicle transitions. Unlike
        /// ApplyStanceToVehicles, it does not check the ped's seat itself, skips the last-vehicle
        /// force and redraws the HUD after pushing.
        /// </summary>
        private void ApplyStanceToVehicle()
        {
            if (!isSuspensionEnabled) return;
            // Apply forces to the actual vehicle
            if (playerVehicle != null && playerVehicle.Exists())
            {
                // Skip application when at 0 across all axes (vanilla)
                float threshold = 0.0005f;
                if (System.Math.Abs(stanceLevel) < threshold && System.Math.Abs(frontStanceLevel) < threshold && System.Math.Abs(rearStanceLevel) < threshold)
                {
                    return;
                }
                
                // Use per-axis positions when front or rear differ from the overall level
                if (frontStanceLevel != stanceLevel || rearStanceLevel != stanceLevel)
                {
                    // Front / Rear mode: forces at their respective axle positions
                    playerVehicle.ApplyForce(new GTA.Math.Vector3(0.0f, 0.0f, frontStanceLevel), new GTA.Math.Vector3(0f, 1.0f, 0f), ForceType.MaxForceRot2);
                    playerVehicle.ApplyForce(new GTA.Math.Vector3(0.0f, 0.0f, rearStanceLevel), new GTA.Math.Vector3(0f, -1.0f, 0f), ForceType.MaxForceRot2);
                }
                else
                {
                    // Uniform mode: single force at center of mass
                    playerVehicle.ApplyForce(new GTA.Math.Vector3(0.0f, 0.0f, stanceLevel), new GTA.Math.Vector3(), ForceType.MaxForceRot2);
                }
                
                DisplayStanceLevel();
            }
        }

        /// <summary>
        /// Forwards to RenderMeterHUD, so each step draws the HUD once more within that tick.
        /// </summary>
        private void DisplayStanceLevel()
        {
            // Handled by on-screen HUD renderer (continuous)
            RenderMeterHUD();
        }

        // HUD drawing helpers
        private float ConvertStanceToPressurePercentage(float stanceValue)
        {
            // Map from -0.17..0.0 to 0..100
            float pct = ((stanceValue - MIN_STANCE) / 0.17f) * 100.0f;
            // Example: -0.17 gives 0%, -0.085 gives 50% and 0.0 gives 100%; the clamps matter only
            // for values outside the stance range.
            if (pct < 0f) pct = 0f;
            if (pct > 100f) pct = 100f;
            return pct;
        }

        private string MakeBar(float percentage, int width)
        {
            // Example: 50% at width 16 rounds to 8 filled and 8 empty characters. Math.Round
            // rounds .5 ties to even, so 15.625% at width 16, which is 2.5 cells, fills 2.
            int filled = (int)Math.Round(percentage / 100.0f * width);
            if (filled < 0) filled = 0;
            if (filled > width) filled = width;
            char filledChar = '█';
            char emptyChar = '░';
            string filledBar = new string(filledChar, filled);
            string emptyBar = new string(emptyChar, width - filled);
            return filledBar + emptyBar;
        }

        /// <summary>
        /// Called from OnTick and again through DisplayStanceLevel. Gauge and Circle draw with
        /// natives on each call, while the bars view sends a subtitle lasting 1000 ms.
        /// </summary>
        private void RenderMeterHUD()
        {
            try
            {
                if (!hudEnabled) return;
                if (hudHideWhenNotInVehicle && (playerPed == null || !playerPed.IsInVehicle())) return;

                if (hudStyle.Equals("Gauge", StringComparison.OrdinalIgnoreCase))
                {
                    RenderGaugeHUD();
                    return;
                }
                else if (hudStyle.Equals("Circle", StringComparison.OrdinalIgnoreCase))
                {
                    RenderCircularHUD();
                    return;
                }

                // Default bars view
                float overallPct = ConvertStanceToPressurePercentage(stanceLevel);
                float frontPct = ConvertStanceToPressurePercentage(frontStanceLevel);
                float rearPct = ConvertStanceToPressurePercentage(rearStanceLevel);

                string statusIcon = isSuspensionEnabled ? "ON" : "OFF";
                int barWidth = 16;
                // Example: hudScale 0.5 gives 8 characters per bar, while 0.2 would give 3, so the
                // minimum of 4 applies.
                int scaledBarWidth = (int)Math.Round(barWidth * hudScale);
                if (scaledBarWidth < 4) scaledBarWidth = 4;
                string overallBar = MakeBar(overallPct, scaledBarWidth);
                string frontBar = MakeBar(frontPct, scaledBarWidth);
                string rearBar = MakeBar(rearPct, scaledBarWidth);

                string hud = $"Air Sus [{statusIcon}] | O:{overallPct:F0}% {overallBar} | F:{frontPct:F0}% {frontBar} | R:{rearPct:F0}% {rearBar}";
                GTA.UI.Screen.ShowSubtitle(hud, 1000);
            }
            catch
            {
                // fallback text if formatting fails
                var overallPct = ConvertStanceToPressurePercentage(stanceLevel);
                var frontPct = ConvertStanceToPressurePercentage(frontStanceLevel);
                var rearPct = ConvertStanceToPressurePercentage(rearStanceLevel);
                GTA.UI.Screen.ShowSubtitle($"Air Pressure - Overall: {overallPct:F0}% | Front: {frontPct:F0}% | Rear: {rearPct:F0}%", 1000);
            }
        }

        // Convert stance (-0.17 .. 0.0) to PSI based on configurable max PSI
        private float ConvertStanceToPSI(float stanceValue)
        {
            // Example with hudMaxPSI 150: -0.10 gives (0.07 / 0.17) × 150 ≈ 61.8, which the F0
            // format shows as 62.
            float psi = ((stanceValue - MIN_STANCE) / 0.17f) * hudMaxPSI;
            if (psi < 0f) psi = 0f;
            if (psi > hudMaxPSI) psi = hudMaxPSI;
            return psi;
        }

        // Simple text drawing helper using native UI functions
        private void DrawText(string text, float x, float y, float scale, int font, System.Drawing.Color color, bool center)
        {
            try
            {
                // These style natives prepare state for the text command that follows, so they are
                // issued before BEGIN_TEXT_COMMAND_DISPLAY_TEXT on every call.
                Function.Call(Hash.SET_TEXT_FONT, font);
                Function.Call(Hash.SET_TEXT_SCALE, scale, scale);
                // Components are passed in R, G, B, A order, while System.Drawing's FromArgb takes
                // alpha first: FromArgb(200, 160, 200, 255) means alpha 200 and RGB 160/200/255.
                Function.Call(Hash.SET_TEXT_COLOUR, color.R, color.G, color.B, color.A);
                Function.Call(Hash.SET_TEXT_CENTRE, center);
                Function.Call(Hash.SET_TEXT_OUTLINE);
                // Proper native sequence: begin text, append string component, then end rendering with coords
                Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
                // Appends the string contents to the command buffer
                Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
                // Finish and render text, coords are normalized screen space
                Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x, y);
            }
            catch
            {
                // no-op if natives fail
            }
        }

        // Compact gauge HUD using draw_rect calls and text
        private void RenderGaugeHUD()
        {
            try
            {
                // Gauge center defaults near right side on screen, offsetable
                float centerX = 0.92f + (hudOffsetX / 1000.0f);
                float centerY = 0.24f + (hudOffsetY / 1000.0f);

                // Scale chosen to be considerably smaller so it doesn't overlap the screen
                float gaugeSize = 0.16f * hudScale;
                // With hudScale 1.0 the panel is 0.16 wide and 0.24 tall in screen fractions. Text
                // rows sit at fractions of that height from the centre: overall at -0.18, front at
                // 0, rear at +0.18, status at +0.38 and valve preset at +0.45.
                float bgHeight = gaugeSize * 1.5f; // Tall but compact
                float markerHeight = 0.008f;
                float textBigScale = 0.85f * hudScale;
                float textSmallScale = 0.35f * hudScale;

                // Background (dark)
                Function.Call(Hash.DRAW_RECT, centerX, centerY, gaugeSize, bgHeight, 5, 5, 10, 190);

                // Top indicator (light blue line)
                float botOffset = bgHeight * 0.5f;
                // botOffset is half the panel height, so this strip sits 0.005 below the panel's
                // top edge.
                Function.Call(Hash.DRAW_RECT, centerX, centerY - botOffset + 0.005f, gaugeSize * 0.95f, markerHeight, 20, 50, 100, 150);

                // Labels - Small clean font closer to gauge, minimal gap
                Color labelCol = System.Drawing.Color.FromArgb(200, 160, 200, 255);
                DrawText("AIR", centerX, centerY - (bgHeight * 0.42f), 0.6f * hudScale, 4, labelCol, true);
                DrawText("PRESS", centerX, centerY - (bgHeight * 0.34f), 0.5f * hudScale, 4, labelCol, true);

                // Stance values in PSI - Big number closer to center (font 7 is bold/large)
                Color psiColor = System.Drawing.Color.FromArgb(255, 20, 140, 255);
                Color psiLabelColor = System.Drawing.Color.FromArgb(220, 180, 200, 220);
                float overallPSI = ConvertStanceToPSI(stanceLevel);
                float frontPSI = ConvertStanceToPSI(frontStanceLevel);
                float rearPSI = ConvertStanceToPSI(rearStanceLevel);

                DrawText($"{overallPSI:F0}", centerX, centerY - (bgHeight * 0.18f), textBigScale, 7, psiColor, true);
                // The unit labels are left-aligned, 0.3 of the panel width right of centre, beside
                // the centred numbers.
                DrawText("PSI", centerX + (gaugeSize * 0.3f), centerY - (bgHeight * 0.17f), textSmallScale, 4, psiLabelColor, false);
                DrawText($"{frontPSI:F0}", centerX, centerY, textBigScale, 7, psiColor, true);
                DrawText("PSI", centerX + (gaugeSize * 0.3f), centerY + (bgHeight * 0.02f), textSmallScale, 4, psiLabelColor, false);
                DrawText($"{rearPSI:F0}", centerX, centerY + (bgHeight * 0.18f), textBigScale, 7, psiColor, true);
                DrawText("PSI", centerX + (gaugeSize * 0.3f), centerY + (bgHeight * 0.2f), textSmallScale, 4, psiLabelColor, false);

                // Status text
                string status = isSuspensionEnabled ? "ON" : "OFF";
                Color statusCol = isSuspensionEnabled ? System.Drawing.Color.FromArgb(200, 60, 220, 100) : System.Drawing.Color.FromArgb(200, 220, 60, 60);
                DrawText(status, centerX, centerY + (bgHeight * 0.38f), 0.4f * hudScale, 4, statusCol, true);
                // Valve preset indicator
                string valveText = $"VALVE : {(isSlowPreset ? "SLOW" : "FAST")}";
                Color valveCol = System.Drawing.Color.FromArgb(220, 180, 200, 220);
                DrawText(valveText, centerX, centerY + (bgHeight * 0.45f), 0.35f * hudScale, 4, valveCol, true);
            }
            catch
            {
                // keep silent on errors
            }
        }

        /// <summary>
        /// Repeats the enabled and on-foot checks, so a direct call also returns early;
        /// RenderMeterHUD has already applied them before calling here.
        /// </summary>
        private void RenderCircularHUD()
        {
            try
            {
                if (!hudEnabled) return;
                if (hudHideWhenNotInVehicle && (playerPed == null || !playerPed.IsInVehicle())) return;

                // Canvas center - Move it slightly right
                float centerX = 0.92f + (hudOffsetX / 1000.0f);
                float centerY = 0.24f + (hudOffsetY / 1000.0f);

                // Values in PSI (0 = none, maxPSI = max)
                float overallPSI = ConvertStanceToPSI(stanceLevel);
                float frontPSI = ConvertStanceToPSI(frontStanceLevel);
                float rearPSI = ConvertStanceToPSI(rearStanceLevel);

                // Ring parameters
                int segments = 48; // number of segments around the circle
                float radius = 0.065f * hudScale; // radius in screen units (relative)
                float segSize = 0.008f * hudScale; // size of each segment

                Color bgSegment = System.Drawing.Color.FromArgb(140, 100, 110, 130);
                Color segActive = System.Drawing.Color.FromArgb(220, 20, 140, 255);
                Color centerText = System.Drawing.Color.FromArgb(255, 220, 230, 245);
                Color subText = System.Drawing.Color.FromArgb(220, 180, 200, 220);

                // overallPSI / hudMaxPSI gives the same 0–100 percentage as
                // ConvertStanceToPressurePercentage; 50% fills round(0.5 × 48) = 24 segments.
                float overallPct = (overallPSI / hudMaxPSI) * 100.0f;
                if (overallPct < 0f) overallPct = 0f;
                if (overallPct > 100f) overallPct = 100f;
                int overallSegments = (int)Math.Round((overallPct / 100.0f) * segments);

                // Draw the ring starting at the top; filled segments show the overall pressure
                for (int i = 0; i < segments; i++)
                {
                    // Index 0 is at angle -π/2, directly above the centre because screen y grows
                    // downward. Segments then fill clockwise: index 12 lands at the right and
                    // index 24 at the bottom.
                    float angle = (float)(i * (2.0 * Math.PI) / segments) - (float)(Math.PI / 2.0);
                    float x = (float)Math.Cos(angle) * radius;
                    float y = (float)Math.Sin(angle) * radius;
                    Color segColor = i < overallSegments ? segActive : bgSegment;

                    Function.Call(Hash.DRAW_RECT, centerX + x, centerY + y, segSize, segSize, segColor.R, segColor.G, segColor.B, segColor.A);
                }

                // Render the PSI value as large center text
                DrawText($"{overallPSI:F0}", centerX, centerY - (radius * 0.15f), 0.85f * hudScale, 7, centerText, true);
                DrawText("PSI", centerX, centerY + (radius * 0.05f), 0.38f * hudScale, 4, subText, true);

                // Per-axle markers left/right to convey front/rear values
                DrawText($"F {frontPSI:F0}", centerX - (radius * 0.95f), centerY + (radius * 0.15f), 0.4f * hudScale, 4, subText, true);
                DrawText($"R {rearPSI:F0}", centerX + (radius * 0.95f), centerY + (radius * 0.15f), 0.4f * hudScale, 4, subText, true);

                // Status
                string status = isSuspensionEnabled ? "ON" : "OFF";
                Color statusCol = isSuspensionEnabled ? System.Drawing.Color.FromArgb(200, 60, 220, 100) : System.Drawing.Color.FromArgb(200, 220, 60, 60);
                DrawText(status, centerX, centerY + (radius * 1.25f), 0.45f * hudScale, 4, statusCol, true);
                string valveText = $"VALVE : {(isSlowPreset ? "SLOW" : "FAST")}";
                Color valveCol = System.Drawing.Color.FromArgb(220, 180, 200, 220);
                DrawText(valveText, centerX, centerY + (radius * 1.45f), 0.38f * hudScale, 4, valveCol, true);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Runs every tick but evaluates at most once every 70 ms. Being out of the vehicle, or a
        /// missing, destroyed or dead vehicle, stops scraping at once without waiting for the
        /// throttle. isScrapingActive works as a switch: starting spawns sparks and the loop,
        /// stopping ends the loop, and while active each evaluation spawns another burst and
        /// restarts the loop if it is not running.
        /// </summary>
        private void CheckAndHandleScrapingEffects()
        {
            try
            {
                // Check if player is in a vehicle and has a valid reference
                if (!playerPed.IsInVehicle() || playerVehicle == null || !playerVehicle.Exists() || !playerVehicle.IsAlive || playerVehicle.IsDead)
                {
                    isScrapingActive = false;
                    StopScrapeLoop();
                    return;
                }

                // Throttle scraping checks to ~every 70ms to reduce heavy natives frequency
                if ((DateTime.Now - lastScrapingCheck).TotalMilliseconds < 70)
                {
                    return;
                }
                // At 60 frames per second a full evaluation happens about every fifth tick: four
                // ticks are 66.7 ms, under 70, and five are 83 ms.
                lastScrapingCheck = DateTime.Now;

                // Check if vehicle has speed (with safety checks)
                float vehicleSpeed = 0f;
                try
                {
                    vehicleSpeed = playerVehicle.Speed;
                    if (float.IsNaN(vehicleSpeed) || float.IsInfinity(vehicleSpeed))
                        vehicleSpeed = 0f;
                }
                catch
                {
                    vehicleSpeed = 0f;
                }

                // Check if vehicle is on all wheels or very close to ground (with safety checks)
                bool isOnGround = false;
                try
                {
                    // A height above ground below 0.5 counts as grounded even when not all wheels
                    // touch.
                    isOnGround = playerVehicle.IsOnAllWheels || playerVehicle.HeightAboveGround < 0.5f;
                }
                catch
                {
                    isOnGround = false;
                }
                // Speed threshold: within configured kmh range
                float speedKmh = vehicleSpeed * 3.6f;
                // Both bounds are inclusive; 300 km/h is about 83.3 m/s.
                bool speedInRange = speedKmh >= scrapeSpeedMinKmh && speedKmh <= scrapeSpeedMaxKmh;

                // Check if vehicle is actually on a road surface
                bool onRoad = false;
                try
                {
                    // StartScrapeLoop repeats this road test itself before building the loop.
                    Vector3 vehiclePos = playerVehicle != null ? playerVehicle.Position : (playerPed != null ? playerPed.Position : new Vector3());
                    onRoad = Function.Call<bool>(Hash.IS_POINT_ON_ROAD, vehiclePos.X, vehiclePos.Y, vehiclePos.Z, playerVehicle);
                }
                catch
                {
                    onRoad = false;
                }

                // Condition: any axis at minimum, speed in range, on the ground, AND on a road surface
                bool shouldStartScraping = (stanceLevel <= MIN_STANCE || frontStanceLevel <= MIN_STANCE || rearStanceLevel <= MIN_STANCE) &&
                                           speedInRange &&
                                           isOnGround &&
                                           onRoad;

                // Check if conditions are met for scraping effects
                if (shouldStartScraping && !isScrapingActive)
                {
                    // Sparks are spawned before the loop starts, and StartScrapeLoop catches its
                    // own errors, so a failing sound still leaves the visual burst.
                    isScrapingActive = true;
                    CreateScrapingParticles();
                    StartScrapeLoop();
                }
                else if (!shouldStartScraping && isScrapingActive)
                {
                    // The sparks are non-looped bursts, so stopping only has to end the audio
                    // loop.
                    isScrapingActive = false;
                    StopScrapeLoop();
                }
                else if (shouldStartScraping && isScrapingActive)
                {
                    // Continue creating scraping particles while conditions are met
                    CreateScrapingParticles();
                    // Ensure continuous looping scrape audio while scraping in effect
                    if (!isScrapeLooping) StartScrapeLoop();
                }
            }
            catch (Exception ex)
            {
                // Silently handle errors to prevent script crashes
                try
                {
                    GTA.UI.Screen.ShowSubtitle($"Scraping check error: {ex.Message}", 2000);
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds a list of world positions under and behind the car, then spends a per-call budget
        /// of particle starts on them in list order. Each start picks a random offset around its
        /// marker, moves to ground height and is kept below the model's lowest point.
        /// </summary>
        private void CreateScrapingParticles()
        {
            try
            {
                if (playerVehicle == null || !playerVehicle.Exists()) return;
                if (!playerVehicle.IsAlive || playerVehicle.IsDead) return;

                // All markers are offsets from the vehicle's centre along the vehicle's axes.
                Vector3 vehiclePos = playerVehicle.Position;
                Vector3 vehicleForward = playerVehicle.ForwardVector;
                Vector3 vehicleRight = playerVehicle.RightVector;
                Vector3 vehicleUp = playerVehicle.UpVector;

                if (float.IsNaN(vehiclePos.X) || float.IsNaN(vehiclePos.Y) || float.IsNaN(vehiclePos.Z)) return;

                // Skip sparks when the vehicle is not on a road surface
                if (!IsOnRoadSurface(vehiclePos)) return;

                // ---- Underbody spark band (wide, multi-marker) ----
                var sparkMarkers = new List<Vector3>();
                // With defaults, half = 1.1 × 0.25 = 0.275 and backOffset = 1.5 × 0.4 = 0.6. The
                // nine band markers run from 0.275 left to 0.275 right in steps of 0.06875, 0.6
                // units behind the centre.
                float half = sparkBandHalfMultiplier * particleSpreadX; // band half-width based on spreadX
                float backOffset = sparkBackMultiplier * particleSpreadY; // Longer band running forward/backward under vehicle

                // Distribute band markers across lateral axis
                int bandSamples = 9;
                for (int i = 0; i < bandSamples; i++)
                {
                    float frac = (float)i / (bandSamples - 1); // 0..1
                    float offsetX = ((frac * 2f) - 1f) * half; // -half .. +half
                    Vector3 pos = vehiclePos + (vehicleRight * offsetX) - (vehicleForward * backOffset) + (vehicleUp * sparkBandZ);
                    sparkMarkers.Add(pos);
                }

                // Additional rows behind the band for depth (scaled by speed)
                float speedForSpark = 0f;
                try
                {
                    speedForSpark = playerVehicle.Speed;
                    if (float.IsNaN(speedForSpark) || float.IsInfinity(speedForSpark)) speedForSpark = 0f;
                }
                catch
                {
                    speedForSpark = 0f;
                }
                // Example: 20 m/s gives a spacing of 1.2, clamped to 1.0, and 3 + 2 = 5 rows. At 5
                // m/s the spacing is raised to 0.4 and three rows are used, and rowCount reaches
                // its cap of 8 at 40 m/s.
                float rowSpacing = speedForSpark * 0.06f; // speed affects row spacing
                if (rowSpacing < 0.4f) rowSpacing = 0.4f;
                if (rowSpacing > 1.0f) rowSpacing = 1.0f;
                int rowCount = 3 + (int)(speedForSpark / 8f); // more rows when faster
                if (rowCount > 8) rowCount = 8;

                for (int rowIdx = 1; rowIdx <= rowCount; rowIdx++)
                {
                    float offsetRow = backOffset + (rowSpacing * rowIdx);
                    // With four lanes and default spreads, lane = min(0.2125, 0.275) = 0.2125, and
                    // the two pairs sit 0.0708 and 0.1417 to either side. Each row adds four
                    // markers, so five rows plus the band give 29 markers.
                    float lane = Math.Min(0.85f * particleSpreadX, half);
                    int lanes = particleLaneCount;
                    if (lanes < 1) lanes = 1;
                    if (lanes == 1) lane = 0f;
                    // center marker
                    if (lanes % 2 == 1)
                    {
                        Vector3 posCenter = vehiclePos - (vehicleForward * offsetRow) + (vehicleUp * (sparkBandZ + 0.03f));
                        sparkMarkers.Add(posCenter);
                    }

                    int pairs = lanes / 2;
                    for (int p = 0; p < pairs; p++)
                    {
                        // Pair p of n sits at (p + 1) / (n + 1) of lane, so three pairs are placed
                        // at 0.25, 0.5 and 0.75 of lane.
                        float side = pairs == 0 ? 0f : ((float)(p + 1) / (pairs + 1)) * lane;
                        Vector3 posL = vehiclePos + (vehicleRight * side) - (vehicleForward * offsetRow) + (vehicleUp * (sparkBandZ + 0.03f));
                        sparkMarkers.Add(posL);
                        Vector3 posR = vehiclePos - (vehicleRight * side) - (vehicleForward * offsetRow) + (vehicleUp * (sparkBandZ + 0.03f));
                        sparkMarkers.Add(posR);
                    }
                }

                // Base the sparks on the bottom of the model (GET_MODEL_DIMENSIONS)
                OutputArgument minimumOutput = new OutputArgument();
                OutputArgument maximumOutput = new OutputArgument();
                Function.Call(Hash.GET_MODEL_DIMENSIONS, playerVehicle.Model.Hash, minimumOutput, maximumOutput);
                Vector3 modelMin = minimumOutput.GetResult<Vector3>();
                // modelMin.Z is the model's lowest local point; GetOffsetPosition turns it into a
                // world height, which caps the height of every spark below.
                float minZ = playerVehicle.GetOffsetPosition(new Vector3(0, 0, modelMin.Z)).Z;

                // Spark variety rand
                Random rand = new Random();

                // Effect orientation
                Vector3 particleRotation = new Vector3(90f, 0.0f, 0f);

                // Render a dense band of sparks by layering many marker sets.
                Function.Call(Hash.REQUEST_NAMED_PTFX_ASSET, particleDictionary);
                // Both dictionaries are requested on every call, but sparks use only those already
                // reported loaded, so early calls can fall through to the else branch.
                Function.Call(Hash.REQUEST_NAMED_PTFX_ASSET, alternateParticleDictionary);
                bool hasPrimaryDict = Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, particleDictionary);
                bool hasAltDict = Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, alternateParticleDictionary);

                if (hasPrimaryDict || hasAltDict)
                {
                    Function.Call(Hash.USE_PARTICLE_FX_ASSET, hasPrimaryDict ? particleDictionary : alternateParticleDictionary);

                    // Budget with defaults: each marker can take 50 layers × 2 samples = 100
                    // starts, so the cap of 250 is spent on the first two markers and half of the
                    // third. A failed start that triggers the fallback counts twice.
                    int renderedCount = 0;
                    foreach (Vector3 marker in sparkMarkers)
                    {
                        if (float.IsNaN(marker.X) || float.IsNaN(marker.Y) || float.IsNaN(marker.Z)) continue;
                        // For each marker, render a set of layers to create a denser sparks band
                        for (int layer = 0; layer < particleLayers && renderedCount < maxParticlesPerTick; layer++)
                        {
                            // Scale rises with the layer index: layer 0 spawns at 2.5, layer 25 of
                            // 50 at 3.75, and the top layer approaches 5.0.
                            float baseStreamScale = 2.5f + ((float)layer / particleLayers) * 2.5f; // Much larger top layer
                            for (int sample = 0; sample < particlesPerLayer && renderedCount < maxParticlesPerTick; sample++)
                            {
                                // Tighten the spark width to stay underbody (use configured spark lateral multiplier)
                                float lateralOffset = ((float)rand.NextDouble() - 0.5f) * (0.6f * sparkOffsetXMultiplier * particleSpreadX);
                                // Jitter with defaults is ±0.5 × 0.6 × 1.2 × 0.25 = ±0.09 sideways
                                // and ±0.5 × 0.55 × 0.4 = ±0.11 fore-aft; the else branch below
                                // drops the 0.6 factor and gets ±0.15 sideways.
                                float forwardOffset = ((float)rand.NextDouble() - 0.5f) * (sparkOffsetYMultiplier * particleSpreadY);
                                Vector3 posOffset = (vehicleRight * lateralOffset) - (vehicleForward * forwardOffset);
                                float verticalVariance = (float)rand.NextDouble() * sparkOffsetZMax;
                                OutputArgument groundZOut = new OutputArgument();
                                // The ground probe starts 1.0 above the marker; when no ground is
                                // found, the marker's own height is used.
                                float groundZ = Function.Call<bool>(Hash.GET_GROUND_Z_FOR_3D_COORD,
                                    marker.X + posOffset.X, marker.Y + posOffset.Y, marker.Z + 1.0f,
                                    groundZOut, false) ? groundZOut.GetResult<float>() : marker.Z;
                                // Keep particles touching/near ground, below the model's bottom
                                float renderZ = Math.Min(groundZ + verticalVariance, minZ - 0.02f);

                                // The asset is selected again before each spark, because each
                                // start uses the asset selected most recently.
                                bool useAlternate = hasAltDict && (rand.NextDouble() < 0.5);
                                if (useAlternate)
                                {
                                    Function.Call(Hash.USE_PARTICLE_FX_ASSET, alternateParticleDictionary);
                                }
                                else
                                {
                                    if (hasPrimaryDict) Function.Call(Hash.USE_PARTICLE_FX_ASSET, particleDictionary);
                                }

                                int started = Function.Call<int>(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD,
                                    useAlternate ? alternateParticleEffect : particleEffect,
                                    marker.X + posOffset.X,
                                    marker.Y + posOffset.Y,
                                    renderZ,
                                    particleRotation.X,
                                    particleRotation.Y,
                                    particleRotation.Z,
                                    baseStreamScale,
                                    false,
                                    false,
                                    false);

                                renderedCount++;
                                // A zero return is treated as a failed start and retried once with
                                // a fixed effect name at the same spot and scale.
                                if (started == 0)
                                {
                                    // fallback to another known spark effect
                                    Function.Call<int>(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD,
                                        "mel_carmetal",
                                        marker.X + posOffset.X,
                                        marker.Y + posOffset.Y,
                                        renderZ,
                                        particleRotation.X,
                                        particleRotation.Y,
                                        particleRotation.Z,
                                        baseStreamScale,
                                        false,
                                        false,
                                        false);
                                    renderedCount++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when neither configured dictionary has loaded; this branch
                    // requests the core asset by name and spawns only from it.
                    Function.Call(Hash.REQUEST_NAMED_PTFX_ASSET, "core");
                    if (Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, "core"))
                    {
                        Function.Call(Hash.USE_PARTICLE_FX_ASSET, "core");
                        int renderedCount = 0;
                        foreach (Vector3 marker in sparkMarkers)
                        {
                            if (float.IsNaN(marker.X) || float.IsNaN(marker.Y) || float.IsNaN(marker.Z)) continue;
                            for (int layer = 0; layer < particleLayers && renderedCount < maxParticlesPerTick; layer++)
                            {
                                float baseStreamScale = 2.5f + ((float)layer / particleLayers) * 2.5f; // Much larger top layer
                                for (int sample = 0; sample < particlesPerLayer && renderedCount < maxParticlesPerTick; sample++)
                                {
                                    float lateralOffset = ((float)rand.NextDouble() - 0.5f) * (sparkOffsetXMultiplier * particleSpreadX);
                                    float forwardOffset = ((float)rand.NextDouble() - 0.5f) * (sparkOffsetYMultiplier * particleSpreadY);
                                    Vector3 posOffset = (vehicleRight * lateralOffset) - (vehicleForward * forwardOffset);
                                    float verticalVariance = (float)rand.NextDouble() * sparkOffsetZMax;
                                    OutputArgument groundZOut = new OutputArgument();
                                    float groundZ = Function.Call<bool>(Hash.GET_GROUND_Z_FOR_3D_COORD,
                                        marker.X + posOffset.X, marker.Y + posOffset.Y, marker.Z + 1.0f,
                                        groundZOut, false) ? groundZOut.GetResult<float>() : marker.Z;
                                    float renderZ = Math.Min(groundZ + verticalVariance, minZ - 0.02f);

                                    string fallbackEffect = "mel_carmetal";
                                    // The alternate effect is mixed in here only when its
                                    // dictionary is core, since core is the only asset this branch
                                    // selects.
                                    if (string.Equals(alternateParticleDictionary, "core", StringComparison.OrdinalIgnoreCase)
                                        && !string.IsNullOrWhiteSpace(alternateParticleEffect))
                                    {
                                        fallbackEffect = (rand.NextDouble() < 0.5) ? alternateParticleEffect : "mel_carmetal";
                                    }

                                    Function.Call(Hash.USE_PARTICLE_FX_ASSET, "core");
                                    Function.Call<int>(Hash.START_PARTICLE_FX_NON_LOOPED_AT_COORD,
                                        fallbackEffect,
                                        marker.X + posOffset.X,
                                        marker.Y + posOffset.Y,
                                        renderZ,
                                        particleRotation.X,
                                        particleRotation.Y,
                                        particleRotation.Z,
                                        baseStreamScale,
                                        false,
                                        false,
                                        false);

                                    renderedCount++;
                                }
                            }
                        }
                    }
                }

                // Scrape audio is driven by CheckAndHandleScrapingEffects(); no actions here.
            }
            catch (Exception)
            {
                // Silently handle particle errors to prevent crashes
            }
        }

        // Returns true if the position is on a known road surface material or on a road
        private bool IsOnRoadSurface(Vector3 position)
        {
            // The native called by hash samples 1.0 below the position, and its result is compared
            // with the fixed list; if none match, IS_POINT_ON_ROAD decides. Any exception returns
            // true, so sparks still appear when neither test can run.
            try
            {
                // Sample slightly below the position to get the surface material
                uint surfaceMaterial = Function.Call<uint>((Hash)0x7EE64D51E8498728, position.X, position.Y, position.Z - 1.0f);
                uint[] roadSurfaces = new uint[]
                {
                    1309293982u,
                    1562687716u,
                    2633588977u,
                    758786071u,
                    529342334u,
                    2391579253u,
                    1282431663u,
                    2494027124u
                };
                foreach (uint surface in roadSurfaces)
                {
                    if (surfaceMaterial == surface) return true;
                }
                // Fallback: native road check
                return Function.Call<bool>(Hash.IS_POINT_ON_ROAD, position.X, position.Y, position.Z, playerVehicle.Handle);
            }
            catch
            {
                // If native unavailable, default to allowing sparks
                return true;
            }
        }
    }
}
