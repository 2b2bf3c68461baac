/*
 * Stand-in for the game (namespace Verse), which can't be had here. It holds only the members the
 * mods use: the start attribute, the log, things and pawns, and the list of loaded mod handles,
 * which the game's part (example/) fills.
 */
using System;
using System.Collections.Generic;

namespace Verse
{
    /// <summary>
    /// Marks a class whose static constructor the game runs once at start.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    /// <summary>
    /// Writes each entry as one line on standard output, where a user reads the log here.
    /// </summary>
    public static class Log
    {
        public static void Message(string text)
        {
            Console.WriteLine(text);
        }

        public static void Warning(string text)
        {
            Console.WriteLine("Warning: " + text);
        }

        public static void Error(string text)
        {
            Console.WriteLine("Error: " + text);
        }
    }

    public class Thing
    {
    }

    public class Pawn : Thing
    {
    }

    public abstract class Mod
    {
    }

    public static class LoadedModManager
    {
        // One instance of each loaded mod's Mod subclass, added by the game at start.
        public static readonly List<Mod> ModHandles = new List<Mod>();
    }
}
