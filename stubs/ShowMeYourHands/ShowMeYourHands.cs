/*
 * Stand-in for the separate hand-display add-on that the mods patch, which can't be had here. It
 * holds only what the mods reach by name. Drawing hands is a renderer's work, so its draw methods
 * write the hand positions they read to standard output instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace ShowMeYourHands
{
    public class HandDrawer
    {
        public Vector3 ItemHeldLocation;

        // NoInlining keeps the draw methods patchable: an inlined copy would skip the prefix.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawHandsOnWeapon(Thing mainHandWeapon, float aimAngle, Pawn pawn, Thing offHandWeapon,
            bool flipped, bool aiming)
        {
            DrawWeaponHand("Main hand", mainHandWeapon);
            DrawWeaponHand("Off hand", offHandWeapon);
        }

        private static void DrawWeaponHand(string hand, Thing weapon)
        {
            if (weapon == null) return;
            Tuple<Vector3, float> location = ShowMeYourHandsMain.weaponLocations[weapon];
            Console.WriteLine($"{hand} drawn at {location.Item1}, angle {location.Item2}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawHandsOnItem(Pawn pawn)
        {
            Console.WriteLine($"Item hand drawn at {ItemHeldLocation}");
        }
    }

    public static class ShowMeYourHandsMain
    {
        // Where each weapon is drawn this frame and at what angle, stored before its hands are drawn.
        public static Dictionary<Thing, Tuple<Vector3, float>> weaponLocations =
            new Dictionary<Thing, Tuple<Vector3, float>>();
    }

    public class ShowMeYourHandsSettings
    {
        // As a user left them saved: others' tools hidden and no hands drawn on humans.
        public bool ShowOtherTmes;
        public Dictionary<string, bool> ShowOnRace = new Dictionary<string, bool> { ["Human"] = false };
    }

    public class ShowMeYourHandsMod : Mod
    {
        public ShowMeYourHandsSettings Settings = new ShowMeYourHandsSettings();
    }
}
