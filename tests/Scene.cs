using System;
using System.Linq;
using UnityEngine;

/// <summary>Drives a scene as the start does: builds it as scene 0, holds input, runs frames at 60 a second.</summary>
public static class Scene
{
    public static void Load(Action build)
    {
        Engine.ResetClock();
        UnityEngine.Random.InitState(1);
        Engine.RegisterScene(0, "Level", build);
        Engine.LoadScene(0);
        Input.Hold(new KeyCode[0]);
    }

    /// <summary>Holds the keys (and mouse movement) and runs frames for the given seconds.</summary>
    public static void Run(float seconds, params KeyCode[] keys) => Run(seconds, Vector2.zero, keys);

    public static void Run(float seconds, Vector2 mouse, params KeyCode[] keys)
    {
        Input.Hold(keys, mouse);
        Engine.Run(seconds);
    }

    /// <summary>Holds the keys for one frame, then lets go for one frame: a press and release.</summary>
    public static void Tap(params KeyCode[] keys)
    {
        Run(1f / 60f, keys);
        Run(1f / 60f);
    }

    /// <summary>Runs frames one at a time, calling back after each.</summary>
    public static void Frames(float seconds, Action each, params KeyCode[] keys)
    {
        Input.Hold(keys);
        for (int i = 0; i < Mathf.RoundToInt(seconds * 60f); i++) { Engine.Step(1f / 60f); each(); }
    }

    /// <summary>Asserts two colours agree within a small tolerance (UI colours ease toward their targets).</summary>
    public static void Near(Color expected, Color actual, float tolerance = 0.02f) =>
        Xunit.Assert.True(Mathf.Abs(expected.r - actual.r) < tolerance && Mathf.Abs(expected.g - actual.g) < tolerance &&
                          Mathf.Abs(expected.b - actual.b) < tolerance && Mathf.Abs(expected.a - actual.a) < tolerance, $"expected {expected}, got {actual}");

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();
}
