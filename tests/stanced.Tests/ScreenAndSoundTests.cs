using System.IO;
using System.Linq;
using System.Windows.Forms;
using NAudio.Wave;
using ScriptHookVDotNet3;
using Xunit;

namespace ValneRen.Tests
{
    public class ScreenAndSoundTests : GameFolder
    {
        [Fact]
        public void GaugeIsDrawnInAVehicleOnlyAndMultiplyTogglesIt()
        {
            Start();
            Host.Tick();
            Assert.Empty(Host.DrawnText);
            Enter(1);
            // At stock height all three gauges (overall, front, rear) read the full 150 PSI.
            Assert.Equal("AIR | PRESS | 150 | PSI | 150 | PSI | 150 | PSI | ON | VALVE : FAST", Hud);
            Press(Keys.Multiply);
            Host.Tick();
            Assert.Equal("Air HUD: OFF", Host.Subtitles.Last());
            Assert.Empty(Host.DrawnText);
            Press(Keys.Multiply);
            Host.Tick();
            Assert.Equal("Air HUD: ON", Host.Subtitles.Last());
            Assert.NotEmpty(Host.DrawnText);
        }

        [Fact]
        public void BarsShowPercentagesWithAtLeastFourCells()
        {
            // The Bars style reports through a subtitle rather than drawn text, and a 0.1 scale
            // still gives four cells per bar.
            Start("[HUD]\nHUDStyle=Bars\nHUDScale=0.1\n");
            Enter(1);
            Assert.Equal("Air Sus [ON] | O:100% ████ | F:100% ████ | R:100% ████", Host.Subtitles.Last());
        }

        [Fact]
        public void CircleShowsPsiOfTheClampedMaximumAndCanShowOnFoot()
        {
            // With a maximum of 20 the gauges read 50, so the value is clamped up to 50, and with
            // hiding turned off the circle draws while on foot.
            Start("[HUD]\nHUDStyle=circle\nHUDMaxPSI=20\nHUDHideWhenNotInVehicle=false\n");
            Host.Tick();
            Assert.Equal("50 | PSI | F 50 | R 50 | ON | VALVE : FAST", Hud);
            Assert.Equal(48, Host.RectsDrawn);
        }

        [Fact]
        public void ScrapingAtTheFloorSparksAndStartsTheLoopUntilAConditionEnds()
        {
            Start("[EFFECTS]\nAlternateParticle=sparks_b\n");
            Enter(1);
            // Holding the lower key for the press plus nine frames takes the car down to its
            // floor, the same 0 PSI as in StanceTests.
            Host.Key(Keys.NumPad2, true);
            Host.Tick(9);
            Host.Key(Keys.NumPad2, false);
            // The stub's Speed is in metres per second, so 80 km/h is 80 / 3.6 ≈ 22.2.
            Car(1).Speed = 80 / 3.6f;
            ScrapeCheck();
            Assert.Equal(new[] { "core/ent_dst_electrical", "core/sparks_b" }, Host.Particles.Select(particle => $"{particle.Asset}/{particle.Effect}").Distinct().OrderBy(name => name));
            Assert.Equal(250, Host.Particles.Count);
            // The car faces +Y and stands at y = 0, so every spark lands behind its origin and at
            // ground level.
            Assert.All(Host.Particles, particle => Assert.True(particle.Position.Y < 0f && particle.Position.Z < 0.1f));
            // No sound files were copied into this folder, so starting the scraping loop reports
            // the missing file.
            Assert.Contains("Audio file not found. Tried: scripts/Audio2Way/scraping.mp3", Host.Subtitles);

            // Each block below breaks one scraping condition in turn (off road, too slow, too
            // fast, raised one step off the floor) and expects no sparks from it.
            Host.OnRoad = false;
            AssertNoSparks();
            Host.OnRoad = true;
            Car(1).Speed = 40 / 3.6f;
            AssertNoSparks();
            Car(1).Speed = 310 / 3.6f;
            AssertNoSparks();
            Car(1).Speed = 80 / 3.6f;
            Press(Keys.NumPad8);
            AssertNoSparks();
        }

        private static void AssertNoSparks()
        {
            // Only the particles from the next check count.
            Host.Particles.Clear();
            ScrapeCheck();
            Assert.Empty(Host.Particles);
        }

        [Fact]
        public void SparksFallBackToCoreUntilTheConfiguredAssetsLoad()
        {
            // The configured assets are only requested on the first check, so it falls back to the
            // core effect; the second check comes a frame later, when the stub has loaded them.
            Start("[EFFECTS]\nParticleDictionary=scr_sparks\nParticleEffect=sparks_a\nAlternateParticle=scr_metal:sparks_b\nMaxParticlesPerTick=10\n");
            Enter(1);
            Press(Keys.L, 9);
            Car(1).Speed = 80 / 3.6f;
            // Nine presses of L lower the rear to the floor, which is enough to scrape.
            ScrapeCheck();
            Assert.Equal(new[] { "core/mel_carmetal" }, Host.Particles.Select(particle => $"{particle.Asset}/{particle.Effect}").Distinct());
            Assert.Equal(50, Host.Particles.Count);
            Host.Particles.Clear();
            ScrapeCheck();
            Assert.Equal(new[] { "scr_metal/sparks_b", "scr_sparks/sparks_a" }, Host.Particles.Select(particle => $"{particle.Asset}/{particle.Effect}").Distinct().OrderBy(name => name));
        }

        [Fact]
        public void AMissingSoundFileIsToldAndTheFrontendSoundPlaysInstead()
        {
            Start();
            Enter(1);
            Press(Keys.NumPad2);
            Assert.Equal("Audio file not found. Tried: scripts/Audio2Way/2wayRelease.mp3", Host.Subtitles.Single());
            // When the file is missing, the frontend waypoint sound plays in its place.
            Assert.Equal("WAYPOINT_SET (HUD_FRONTEND_DEFAULT_SOUNDSET)", Host.FrontendSounds.Single());
        }

        [Fact]
        public void SoundFilesInTheGameFolderGoToNAudio()
        {
            // CopySounds fills Audio2Way in the game folder from src/Audio2Way, so both the
            // lowering and the toggle sounds are found.
            CopySounds();
            Start();
            Enter(1);
            Press(Keys.NumPad2);
            Press(Keys.NumPad0);
            Assert.DoesNotContain(Host.Subtitles, subtitle => subtitle.StartsWith("Audio file not found"));
        }

        [Fact]
        public void IniValuesAreFoundInTheirOwnSectionOnly()
        {
            // Whitespace around keys and values is trimmed, names are compared without regard to
            // case, and a key counts only in its own section.
            File.WriteAllText("settings.ini", "[OPTIONS]\n Increase = F5 \n[HUD]\nIncrease=F7\n");
            Assert.Equal("F5", INIread.ReadIniValue("settings.ini", "options", "INCREASE"));
            Assert.Equal("F7", INIread.ReadIniValue("settings.ini", "HUD", "Increase"));
            Assert.Equal("", INIread.ReadIniValue("settings.ini", "OPTIONS", "Decrease"));
            Assert.Equal("", INIread.ReadIniValue("missing.ini", "OPTIONS", "Increase"));
        }

        [Fact]
        public void LoopStreamStartsAgainPastTheEndOnlyWhileLooping()
        {
            // The source holds four bytes, so a 10-byte read while looping takes 4 + 4 + 2 bytes,
            // restarting the source twice.
            WaveStream Source() => new RawSourceWaveStream(new MemoryStream(new byte[] { 1, 2, 3, 4 }), new WaveFormat(8000, 8, 1));
            var buffer = new byte[10];
            Assert.Equal(10, new LoopStream(Source()) { EnableLooping = true }.Read(buffer, 0, 10));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 1, 2, 3, 4, 1, 2 }, buffer);
            // Without looping, the read stops at the source's end after 4 bytes.
            Assert.Equal(4, new LoopStream(Source()).Read(new byte[10], 0, 10));
        }
    }
}
