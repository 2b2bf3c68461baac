/*
 * At startup, finds the hand-display add-on's drawer and main types by name. If both are present,
 * it caches two of their fields and adds prefixes to two drawing methods; before each original
 * call, these raise the y component of the stored hand positions by 0.035. It then switches on two
 * of that add-on's settings. The weapon prefix rewrites entries in a dictionary read as a static
 * field, and the item prefix rewrites a field on the drawer instance being drawn. Each failure is
 * logged as a message, warning or error rather than thrown.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Verse;

namespace BrileNix
{
    /// <summary>
    /// RimWorld runs this static constructor once at startup, so the patches and settings changes
    /// happen a single time.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class HandsFix
    {
        // Reflection fields
        private static FieldInfo itemHeldLocationField;
        /// <summary>
        /// Both stay null when the field is not found, and the prefixes then do nothing.
        /// </summary>
        private static FieldInfo weaponLocationsField;

        static HandsFix()
        {
            var harmony = new Harmony("sentinel.nals.handspatch");
            try
            {
                // TypeByName gives null when the add-on is not loaded, which leads to the warning
                // branch instead of patching.
                Type handDrawerType = AccessTools.TypeByName("ShowMeYourHands.HandDrawer");
                Type mainType = AccessTools.TypeByName("ShowMeYourHands.ShowMeYourHandsMain");

                if (handDrawerType != null && mainType != null)
                {
                    // Cache fields once during initialization
                    itemHeldLocationField = AccessTools.Field(handDrawerType, "ItemHeldLocation");
                    // Read later with GetValue(null), so the dictionary is treated as a static
                    // field shared by every draw.
                    weaponLocationsField = AccessTools.Field(mainType, "weaponLocations");

                    // 1. Patch DrawHandsOnWeapon
                    var drawWeaponMethod = AccessTools.Method(handDrawerType, "DrawHandsOnWeapon",
                        new Type[] { typeof(Thing), typeof(float), typeof(Pawn), typeof(Thing), typeof(bool), typeof(bool) });
                    // The lookup needs this exact parameter list; on any other signature it gives
                    // null and this patch is skipped without a log.
                    if (drawWeaponMethod != null)
                    {
                        // The prefix returns void, so the original method still runs after it,
                        // using the raised position.
                        harmony.Patch(drawWeaponMethod,
                            prefix: new HarmonyMethod(typeof(HandsFix), nameof(Prefix_DrawHandsOnWeapon)));
                    }

                    // 2. Patch DrawHandsOnItem (for Tools/Special items)
                    var drawItemMethod = AccessTools.Method(handDrawerType, "DrawHandsOnItem",
                        new Type[] { typeof(Pawn) });
                    if (drawItemMethod != null)
                    {
                        harmony.Patch(drawItemMethod,
                            prefix: new HarmonyMethod(typeof(HandsFix), nameof(Prefix_DrawHandsOnItem)));
                    }

                    // 3. Compatibility Bridge: auto-enable showing others' tools
                    ApplyCompatibilityBridge();

                    Log.Message("[Ixretec's Hands Patch] Show Me Your Hands v1.6 Compatibility Bridge — ACTIVE.");
                }
                else
                {
                    Log.Warning("[Ixretec's Hands Patch] Could not find ShowMeYourHands.HandDrawer or ShowMeYourHandsMain. Patch not applied.");
                }
            }
            catch (Exception e)
            {
                // Catching here keeps an exception from escaping the static constructor.
                Log.Error($"[Ixretec's Hands Patch] Critical Failure: {e.Message}");
            }
        }

        /// <summary>
        /// Harmony fills these by matching parameter names with the original method; its other
        /// arguments are not taken.
        /// </summary>
        public static void Prefix_DrawHandsOnWeapon(Thing mainHandWeapon, Thing offHandWeapon)
        {
            AdjustWeaponLoc(mainHandWeapon);
            AdjustWeaponLoc(offHandWeapon);
        }

        private static void AdjustWeaponLoc(Thing weapon)
        {
            if (weapon == null) return;
            try
            {
                // The non-generic IDictionary view lets the code work without knowing the
                // dictionary's generic type arguments.
                var dictionary = weaponLocationsField?.GetValue(null) as IDictionary;
                if (dictionary != null && dictionary.Contains(weapon))
                {
                    object currentTuple = dictionary[weapon];
                    if (currentTuple != null)
                    {
                        // Item1 and Item2 are read by name, and the casts below throw if they are
                        // not Vector3 and float; the catch then logs it.
                        Type tupleType = currentTuple.GetType();
                        PropertyInfo locationProp = tupleType.GetProperty("Item1");
                        PropertyInfo angleProp = tupleType.GetProperty("Item2");

                        if (locationProp != null && angleProp != null)
                        {
                            Vector3 location = (Vector3)locationProp.GetValue(currentTuple);
                            float angle = (float)angleProp.GetValue(currentTuple);

                            // Apply vertical lift
                            location.y += 0.035f;

                            // Tuples are immutable, so a new one is built and stored under the
                            // same key, e.g. (0, 0.5, 0), 30 becomes (0, 0.535, 0), 30.
                            dictionary[weapon] = new Tuple<Vector3, float>(location, angle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the main and off hand calls log under the weapon prefix's name.
                Log.Warning($"[Ixretec's Hands Patch] Prefix_DrawHandsOnWeapon exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Harmony passes the drawer instance as __instance; Vector3 is a struct, so the raised
        /// copy only takes effect through SetValue.
        /// </summary>
        public static void Prefix_DrawHandsOnItem(object __instance)
        {
            if (__instance == null) return;
            try
            {
                if (itemHeldLocationField != null)
                {
                    Vector3 current = (Vector3)itemHeldLocationField.GetValue(__instance);
                    current.y += 0.035f; // Lift general items/tools
                    itemHeldLocationField.SetValue(__instance, current);
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[Ixretec's Hands Patch] Prefix_DrawHandsOnItem exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns quietly when the add-on's mod handle or its settings object cannot be found.
        /// </summary>
        public static void ApplyCompatibilityBridge()
        {
            try
            {
                Type modType = AccessTools.TypeByName("ShowMeYourHands.ShowMeYourHandsMod");
                // Compares the exact runtime type, so a subclass of the mod type would not match.
                Mod smyhMod = LoadedModManager.ModHandles.FirstOrDefault(h => h?.GetType() == modType);
                if (smyhMod == null) return;

                object settings = AccessTools.Field(modType, "Settings")?.GetValue(smyhMod);
                if (settings == null) return;

                Type settingsType = settings.GetType();

                // Enable display of other pawns and their tools
                FieldInfo showTmesField = AccessTools.Field(settingsType, "ShowOtherTmes");
                if (showTmesField != null)
                {
                    // Set to true whatever its earlier value.
                    showTmesField.SetValue(settings, true);
                }

                // Ensure hands are shown on humans
                var showRaceDict = AccessTools.Field(settingsType, "ShowOnRace")?.GetValue(settings) as IDictionary;
                if (showRaceDict != null)
                {
                    // Only an existing "Human" key is changed; when the key is missing, the
                    // dictionary is left as it is.
                    if (showRaceDict.Contains("Human") && !(bool)showRaceDict["Human"])
                    {
                        showRaceDict["Human"] = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[Ixretec's Hands Patch] ApplyCompatibilityBridge exception: {ex.Message}");
            }
        }
    }
}
