using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BrileNix;
using HarmonyLib;
using ShowMeYourHands;
using UnityEngine;
using Verse;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the mods once, with the add-on, through the example's loader as the game would, and
    /// keeps what they logged. A static constructor runs once a process, so every test shares it.
    /// </summary>
    public class StartedGame
    {
        public readonly string StartLog;

        public StartedGame()
        {
            // The add-on is named first among the three assemblies, so the mods' startup code
            // finds its types in this run.
            StartLog = Logged(() => Example.Program.Start(new[] { "ShowMeYourHands", "BrileNix", "SentinelDebug" }));
        }

        // The game's log writes to standard output, so what an action logs is read from there.
        public static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            // While redirected, every Log call from any code lands in this writer.
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so an action that throws still leaves later output going to
                // the real console.
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }

    public class ModStartTests : IClassFixture<StartedGame>
    {
        private readonly StartedGame game;

        public ModStartTests(StartedGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// Single holds only while Start has run once in this process, because each Start adds
        /// another instance of every Mod subclass to the static list.
        /// </summary>
        private static ShowMeYourHandsSettings Settings =>
            LoadedModManager.ModHandles.OfType<ShowMeYourHandsMod>().Single().Settings;

        private static Tuple<Vector3, float> Store(Thing weapon, float x, float y, float z, float angle)
        {
            var location = Tuple.Create(new Vector3(x, y, z), angle);
            ShowMeYourHandsMain.weaponLocations[weapon] = location;
            return location;
        }

        private static void AssertLifted(Tuple<Vector3, float> stored, Thing weapon)
        {
            Tuple<Vector3, float> drawn = ShowMeYourHandsMain.weaponLocations[weapon];
            Assert.Equal(stored.Item1.x, drawn.Item1.x);
            // Compared to five decimals because float addition is inexact; for example, a stored y
            // of 0.5 is expected back as about 0.535.
            Assert.Equal(stored.Item1.y + 0.035f, drawn.Item1.y, 5);
            Assert.Equal(stored.Item1.z, drawn.Item1.z);
            Assert.Equal(stored.Item2, drawn.Item2);
        }

        [Fact]
        public void StartWithAddOnPatchesBothDrawMethodsAndLogsActive()
        {
            foreach (string name in new[] { "DrawHandsOnWeapon", "DrawHandsOnItem" })
            {
                MethodBase method = AccessTools.Method(typeof(HandDrawer), name);
                Assert.Single(Harmony.GetPatchInfo(method).Prefixes);
            }
            Assert.Contains("Compatibility Bridge — ACTIVE.", game.StartLog);
        }

        [Fact]
        public void StartWithoutAddOnWarnsPatchesNothingAndInspectLogsError()
        {
            // A fresh process is needed because this one has already loaded the add-on and run
            // every startup constructor, and neither can be undone.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            start.ArgumentList.Add("BrileNix");
            start.ArgumentList.Add("SentinelDebug");
            using Process example = Process.Start(start);
            string output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();

            // Exit code 0 shows a missing add-on only logs; Main also skips DrawFrame when the
            // add-on is not named.
            Assert.Equal(0, example.ExitCode);
            Assert.Contains("Warning: [Ixretec's Hands Patch] Could not find ShowMeYourHands.HandDrawer", output);
            Assert.Contains("Error: [Sentinel Debug] Could not find SMYH type!", output);
            // "ACTIVE" appears only in the bridge's success line, so its absence shows the bridge
            // never ran.
            Assert.DoesNotContain("ACTIVE", output);
        }

        [Fact]
        public void WeaponDrawLiftsMainAndOffHandLocations()
        {
            Thing mainHandWeapon = new Thing(), offHandWeapon = new Thing();
            var mainStored = Store(mainHandWeapon, 0.2f, 0.5f, 0.1f, 30f);
            var offStored = Store(offHandWeapon, -0.2f, 0.4f, 0.3f, -15f);

            new HandDrawer().DrawHandsOnWeapon(mainHandWeapon, 30f, new Pawn(), offHandWeapon, false, true);

            AssertLifted(mainStored, mainHandWeapon);
            AssertLifted(offStored, offHandWeapon);
        }

        [Fact]
        public void WeaponDrawLeavesNullAndUnstoredWeaponsAlone()
        {
            Thing unstored = new Thing(), stored = new Thing();
            var location = Store(stored, 0f, 0.5f, 0f, 10f);

            // The add-on's own draw needs a location, so only the prefix runs for the unstored one.
            string log = StartedGame.Logged(() => HandsFix.Prefix_DrawHandsOnWeapon(unstored, null));

            // An empty log shows that a null off-hand weapon and a weapon with no stored location
            // both pass without a warning.
            Assert.Empty(log);
            Assert.False(ShowMeYourHandsMain.weaponLocations.ContainsKey(unstored));
            // Same, not Equal: the stored tuple must be the very instance, so the prefix did not
            // replace it.
            Assert.Same(location, ShowMeYourHandsMain.weaponLocations[stored]);
        }

        // Hides Item2 with another type, so the prefix's read of it fails.
        private class OtherLocation : Tuple<Vector3, float>
        {
            public OtherLocation() : base(new Vector3(0f, 0.5f, 0f), 10f)
            {
            }

            public new string Item2 => "ten";
        }

        [Fact]
        public void WeaponLocationOfAnotherShapeIsLoggedAsWarning()
        {
            var weapon = new Thing();
            var location = new OtherLocation();
            ShowMeYourHandsMain.weaponLocations[weapon] = location;
            string log = StartedGame.Logged(() => HandsFix.Prefix_DrawHandsOnWeapon(weapon, null));

            // The prefix catches the failure and logs it as a warning that names the method.
            Assert.StartsWith("Warning: [Ixretec's Hands Patch] Prefix_DrawHandsOnWeapon exception:", log);
            // The entry stays untouched after the failure, so no partial lift is left behind.
            Assert.Same(location, ShowMeYourHandsMain.weaponLocations[weapon]);
        }

        [Fact]
        public void ItemDrawLiftsOnlyThatDrawersItem()
        {
            var drawn = new HandDrawer { ItemHeldLocation = new Vector3(0.3f, 0.6f, 0.1f) };
            var other = new HandDrawer { ItemHeldLocation = new Vector3(0.3f, 0.6f, 0.1f) };

            drawn.DrawHandsOnItem(new Pawn());

            // Here ItemHeldLocation is lifted by 0.035, so 0.6 becomes 0.635, while x and z stay
            // as they were.
            Assert.Equal(0.635f, drawn.ItemHeldLocation.y, 5);
            Assert.Equal(0.3f, drawn.ItemHeldLocation.x);
            Assert.Equal(0.1f, drawn.ItemHeldLocation.z);
            // The other drawer keeps 0.6, so the lift applies only to the instance whose method
            // ran.
            Assert.Equal(0.6f, other.ItemHeldLocation.y);
        }

        [Fact]
        public void StartSwitchesOnOthersToolsAndHandsOnHumans()
        {
            Assert.True(Settings.ShowOtherTmes);
            Assert.True(Settings.ShowOnRace["Human"]);
        }

        [Fact]
        public void SettingsBridgeLeavesShowOnRaceWithoutHumanAsItIs()
        {
            Dictionary<string, bool> saved = Settings.ShowOnRace;
            // A dictionary without a "Human" key shows whether the bridge adds one; the saved
            // dictionary is restored in finally so later tests see the settings from start.
            Settings.ShowOnRace = new Dictionary<string, bool> { ["Dog"] = false };
            try
            {
                Assert.Empty(StartedGame.Logged(HandsFix.ApplyCompatibilityBridge));
                Assert.Equal(new Dictionary<string, bool> { ["Dog"] = false }, Settings.ShowOnRace);
            }
            finally
            {
                Settings.ShowOnRace = saved;
            }
        }

        [Fact]
        public void InspectLogsTheAddOnsMainType()
        {
            Assert.Contains("[Sentinel Debug] Inspecting SMYH Type: ShowMeYourHands.ShowMeYourHandsMain", game.StartLog);
        }
    }
}
