/*
 * Does the game's part for the mods: loads the mod assemblies named on the command line, creates
 * each mod's Mod subclass into LoadedModManager.ModHandles, then runs the static constructor of
 * every [StaticConstructorOnStartup] class in them, as the game does at start. When the
 * hand-display add-on is among them, it then draws one frame and prints the add-on's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ShowMeYourHands;
using UnityEngine;
using Verse;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            List<Assembly> mods = Start(args);
            if (mods.Any(mod => mod.GetName().Name == "ShowMeYourHands"))
            {
                DrawFrame();
            }
        }

        public static List<Assembly> Start(IEnumerable<string> modNames)
        {
            List<Assembly> mods = modNames.Select(name => Assembly.Load(name)).ToList();
            List<Type> types = mods.SelectMany(mod => mod.GetTypes()).ToList();
            foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
            {
                LoadedModManager.ModHandles.Add((Mod)Activator.CreateInstance(type));
            }
            foreach (Type type in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            return mods;
        }

        // Not inlined, so the add-on's types stay out of Main and its assembly loads only when named.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DrawFrame()
        {
            var pawn = new Pawn();
            var mainHandWeapon = new Thing();
            var offHandWeapon = new Thing();
            var mainHand = Tuple.Create(new Vector3(0.2f, 0.5f, 0.1f), 30f);
            var offHand = Tuple.Create(new Vector3(-0.2f, 0.4f, 0.1f), -15f);
            ShowMeYourHandsMain.weaponLocations[mainHandWeapon] = mainHand;
            ShowMeYourHandsMain.weaponLocations[offHandWeapon] = offHand;
            var drawer = new HandDrawer { ItemHeldLocation = new Vector3(0.3f, 0.6f, 0f) };
            Console.WriteLine($"Stored: main hand {mainHand.Item1}, angle {mainHand.Item2}; "
                + $"off hand {offHand.Item1}, angle {offHand.Item2}; item {drawer.ItemHeldLocation}");

            drawer.DrawHandsOnWeapon(mainHandWeapon, 30f, pawn, offHandWeapon, false, true);
            drawer.DrawHandsOnItem(pawn);

            ShowMeYourHandsSettings settings = LoadedModManager.ModHandles.OfType<ShowMeYourHandsMod>().First().Settings;
            Console.WriteLine($"Settings: ShowOtherTmes {settings.ShowOtherTmes}, ShowOnRace Human {settings.ShowOnRace["Human"]}");
        }
    }
}
