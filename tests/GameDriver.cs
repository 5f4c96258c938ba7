using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// MonoGame runs one game at a time, so every test that opens a game is in this collection.
[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection { }

/// <summary>
/// Runs a game frame by frame in its own temporary folder (options.xml and hiscore.xml are kept in
/// the current directory) and presses keys through MonoGame's internal Keyboard.SetKeys.
/// </summary>
public sealed class GameDriver : IDisposable
{
    static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
    readonly string oldDirectory = Directory.GetCurrentDirectory();
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "tetris-" + Guid.NewGuid().ToString("N"));
    public Game Game;

    public GameDriver()
    {
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
        Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
    }

    public T Start<T>() where T : Game, new()
    {
        Keys();
        Game = new T();
        Frames(3);
        return (T)Game;
    }

    public void Keys(params Keys[] keys)
    {
        setKeys.Invoke(null, new object[] { new List<Keys>(keys) });
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Game.RunOneFrame();
        }
    }

    /// <summary>Holds the keys for one frame, lets go, then runs more frames.</summary>
    public void Press(int framesAfter, params Keys[] keys)
    {
        Keys(keys);
        Frames(1);
        Keys();
        Frames(1 + framesAfter);
    }

    /// <summary>Runs frames until the condition holds, failing after the given count.</summary>
    public void Until(Func<bool> condition, int most = 400)
    {
        for (int i = 0; i < most && !condition(); i++)
        {
            Frames(1);
        }
        Assert.True(condition());
    }

    public static object Get(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(target);
    }

    public static void Set(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).SetValue(target, value);
    }

    /// <summary>
    /// Fills the board below the spawn rows, all but column 0 so no row clears: the next piece
    /// cannot leave its spawn and the round ends.
    /// </summary>
    public static void BlockSpawn(object game)
    {
        var board = (int[,])Get(game, "board");
        for (int i = 4; i < 20; i++)
        {
            for (int j = 1; j < 10; j++)
            {
                board[i, j] = 1;
            }
        }
    }

    public void Dispose()
    {
        Keys();
        Game?.Dispose();
        Directory.SetCurrentDirectory(oldDirectory);
        Directory.Delete(Folder, true);
    }
}
