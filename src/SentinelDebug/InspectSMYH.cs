/*
 * At startup, looks up the hand-display add-on's main type, or its mod type if that is missing. It
 * logs each method on it, public or not, static or instance, whose name contains "DrawHands",
 * together with its parameter types and names. A missing type or an exception is logged as an
 * error.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Verse;

namespace SentinelDebug
{
    [StaticConstructorOnStartup]
    public static class InspectSMYH
    {
        static InspectSMYH()
        {
            try
            {
                Type t = AccessTools.TypeByName("ShowMeYourHands.ShowMeYourHandsMain");
                if (t == null)
                    t = AccessTools.TypeByName("ShowMeYourHands.ShowMeYourHandsMod");

                if (t != null)
                {
                    Log.Message("[Sentinel Debug] Inspecting SMYH Type: " + t.FullName);
                    foreach (MethodInfo m in t.GetMethods(AccessTools.all))
                    {
                        if (m.Name.Contains("DrawHands"))
                        {
                            string args = "";
                            // Each parameter adds a trailing ", ", so a single-parameter method
                            // logs as "Draw(Pawn pawn, )".
                            foreach (var p in m.GetParameters()) args += $"{p.ParameterType.Name} {p.Name}, ";
                            Log.Message($"[Sentinel Debug] Method: {m.Name}({args})");
                        }
                    }
                }
                else
                {
                    Log.Error("[Sentinel Debug] Could not find SMYH type!");
                }
            }
            catch (Exception e)
            {
                Log.Error("[Sentinel Debug] Error: " + e.Message);
            }
        }
    }
}
