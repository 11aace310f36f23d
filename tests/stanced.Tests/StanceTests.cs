using System.IO;
using System.Linq;
using System.Windows.Forms;
using ScriptHookVDotNet3;
using Xunit;

namespace ValneRen.Tests
{
    public class StanceTests : GameFolder
    {
        [Fact]
        public void IniRebindsKeysClampsValuesAndSavesTheBindings()
        {
            // A HUDMaxPSI of 1000 is cut to 300, so the stock gauges read 300.
            Start("[OPTIONS]\nDecrease=F5\n[SETTINGS]\nToggle=F6\n[HUD]\nHUDMaxPSI=1000\n");
            Enter(1);
            Assert.Equal("AIR | PRESS | 300 | PSI | 300 | PSI | 300 | PSI | ON | VALVE : FAST", Hud);

            int forces = Car(1).Forces.Count;
            // Once Decrease is rebound to F5, the default NumPad2 no longer moves the car.
            Press(Keys.NumPad2);
            Assert.Equal(forces, Car(1).Forces.Count);
            Press(Keys.F5);
            Assert.Equal("(0, 0, -0.0208)@(0, 0, 0)", LastForces(1, 1));
            // Toggle falls back to the [Settings] section.
            Press(Keys.F6);
            Assert.Contains("Air Suspension: OFF", Host.Subtitles);
            // A new settings instance reads the stored F5, so the ini binding was saved for the
            // user.
            Assert.Equal(Keys.F5, new My.MySettings().keyDecrease);
        }

        [Fact]
        public void AnIniThatCannotBeReadShowsTheLoadError()
        {
            // The ini is held open with FileShare.None while the script starts, so reading it
            // fails.
            File.WriteAllText("Scripts/AirSuspension2way.ini", "[OPTIONS]\n");
            using (File.Open("Scripts/AirSuspension2way.ini", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                new stanced();
            }
            Assert.StartsWith("ValneRen: Error loading configuration - ", Host.Subtitles.Single());
        }

        [Fact]
        public void OverallKeysStepEveryAxleWithinTheRangeAndAHeldKeyStepsEachFrame()
        {
            Start();
            Press(Keys.NumPad8);
            Assert.Equal("Must be in a vehicle to raise", Host.Subtitles.Single());
            Enter(1);
            int forces = Car(1).Forces.Count;
            // Already at stock height: nothing to raise, no sound.
            Press(Keys.NumPad8);
            Assert.Equal(forces, Car(1).Forces.Count);
            // The only subtitle is the one from the press made on foot.
            Assert.Single(Host.Subtitles);

            // Key down steps once at once; each later frame while the key is held steps again.
            Host.Key(Keys.NumPad2, true);
            Assert.Equal("(0, 0, -0.0208)@(0, 0, 0)", LastForces(1, 1));
            Assert.Equal("AIR | PRESS | 132 | PSI | 132 | PSI | 132 | PSI | ON | VALVE : FAST", Hud);
            Host.Tick(9);
            Host.Key(Keys.NumPad2, false);
            // One step from the press plus nine held frames would give 10 × 0.0208 = 0.208, but
            // the depth stops at the floor of 0.17, which reads 0 PSI.
            Assert.Equal("(0, 0, -0.17)@(0, 0, 0)", LastForces(1, 1));
            Assert.Equal("AIR | PRESS | 0 | PSI | 0 | PSI | 0 | PSI | ON | VALVE : FAST", Hud);
            // The sound plays on the press only, not on the held frames.
            Assert.Single(Host.Subtitles, subtitle => subtitle.EndsWith("2wayRelease.mp3"));

            Press(Keys.NumPad8);
            // One raise step from the floor gives 0.17 − 0.0208 = 0.1492.
            Assert.Equal("(0, 0, -0.1492)@(0, 0, 0)", LastForces(1, 1));
            Assert.Single(Host.Subtitles, subtitle => subtitle.EndsWith("2WayLift.mp3"));
        }

        [Fact]
        public void AxleKeysMoveOneAxleAndSwitchToAxleForcesUntilTheOverallKeysJoinThem()
        {
            Start();
            Enter(1);
            Press(Keys.K);
            // Lowering the front one step pushes the front axle while the rear gets zero force,
            // and only the front gauge drops to 132.
            Assert.Equal("(0, 0, -0.0208)@(0, 1, 0) (0, 0, 0)@(0, -1, 0)", LastForces(1, 2));
            Assert.Equal("AIR | PRESS | 150 | PSI | 132 | PSI | 150 | PSI | ON | VALVE : FAST", Hud);
            // The rear goes down two steps and up one, which leaves it one step down like the
            // front, so both axles are pushed by 0.0208.
            Press(Keys.L, 2);
            Press(Keys.O);
            Host.Tick();
            Assert.Equal("(0, 0, -0.0208)@(0, 1, 0) (0, 0, -0.0208)@(0, -1, 0)", LastForces(1, 2));
            // Raising the front one step brings it back to stock, so the front force becomes zero.
            Press(Keys.I);
            Assert.Equal("(0, 0, 0)@(0, 1, 0) (0, 0, -0.0208)@(0, -1, 0)", LastForces(1, 2));

            // The overall key brings back the single force at the car's origin.
            Press(Keys.NumPad2);
            Assert.Equal("(0, 0, -0.0208)@(0, 0, 0)", LastForces(1, 1));
        }

        [Fact]
        public void SuspensionToggleWorksOnlyInAVehicleAndOffStopsForcesAndHeldKeys()
        {
            Start();
            Press(Keys.NumPad0);
            Assert.Equal("Enter a vehicle to use air suspension", Host.Subtitles.Single());
            Enter(1);
            // The key is pressed down and left held while the suspension is switched off.
            Host.Key(Keys.NumPad2, true);
            Press(Keys.NumPad0);
            Assert.Contains("Air Suspension: OFF", Host.Subtitles);
            int forces = Car(1).Forces.Count;
            Host.Tick(3);
            Assert.Equal(forces, Car(1).Forces.Count);
            // The gauges keep the one step taken before the switch, and the held key adds nothing
            // while the suspension is off.
            Assert.Equal("AIR | PRESS | 132 | PSI | 132 | PSI | 132 | PSI | OFF | VALVE : FAST", Hud);

            // After switching back on, the force is still that one step, so the key held from
            // before no longer steps.
            Press(Keys.NumPad0);
            Host.Tick(3);
            Assert.Contains("Air Suspension: ON", Host.Subtitles);
            Assert.Equal("(0, 0, -0.0208)@(0, 0, 0)", LastForces(1, 1));
        }

        [Fact]
        public void SlowValveUsesTheIniStepsWithTheRaiseStepKeptAtItsFloorAndTheOtherSounds()
        {
            Start("[OPTIONS]\nSLOW_LOWER_STEP=0.01\nSLOW_RAISE_STEP=0.001\n");
            Press(Keys.Divide);
            Assert.Equal("Enter a vehicle to change valve preset", Host.Subtitles.Single());
            Enter(1);
            Press(Keys.Divide);
            Assert.Contains("VALVE : SLOW", Host.Subtitles);
            Press(Keys.NumPad2);
            // The slow valve lowers by the ini's 0.01 per press.
            Assert.Equal("(0, 0, -0.01)@(0, 0, 0)", LastForces(1, 1));
            Assert.Contains("Audio file not found. Tried: scripts/Audio2Way/2WayOri_Lowering.mp3", Host.Subtitles);
            Press(Keys.NumPad8);
            // The ini's raise step of 0.001 is raised to 0.005, so one raise leaves −0.01 + 0.005
            // = −0.005.
            Assert.Equal("(0, 0, -0.005)@(0, 0, 0)", LastForces(1, 1));
            Assert.Contains("Audio file not found. Tried: scripts/Audio2Way/2WayOri_Raising.mp3", Host.Subtitles);
            Assert.EndsWith("| ON | VALVE : SLOW", Hud);
        }

        [Fact]
        public void StanceIsKeptPerVehicleAndRestoredWhenGettingBackInFromFoot()
        {
            Start();
            Enter(1);
            Press(Keys.NumPad2, 2);
            // Two presses give a depth of 2 × 0.0208 = 0.0416; the three forces after leaving are
            // 3.5, 2 and 1 times that.
            Host.Exit();
            Host.Tick();
            // Pushed down again on leaving, then kept down every frame.
            Assert.Equal("(0, 0, -0.1456)@(0, 0, 0) (0, 0, -0.0832)@(0, -1, 0) (0, 0, -0.0416)@(0, 0, 0)", LastForces(1, 3));
            int forces = Car(1).Forces.Count;
            Host.Tick();
            Assert.Equal(forces + 1, Car(1).Forces.Count);

            // Getting back in restores the 0.0416 depth, which reads 150 × (1 − 0.0416 / 0.17) ≈
            // 113 PSI.
            Enter(1);
            Assert.Equal("AIR | PRESS | 113 | PSI | 113 | PSI | 113 | PSI | ON | VALVE : FAST", Hud);
            Assert.Equal("(0, 0, -0.0416)@(0, 0, 0)", LastForces(1, 1));

            // A car never adjusted starts at stock height, with a zero force.
            Enter(2);
            Assert.Equal("AIR | PRESS | 150 | PSI | 150 | PSI | 150 | PSI | ON | VALVE : FAST", Hud);
            Assert.Equal("(0, 0, 0)@(0, 0, 0)", LastForces(2, 1));
        }
    }
}
