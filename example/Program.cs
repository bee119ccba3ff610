using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: does the engine's part for the level. It builds scene 0, then reads one line a step
/// from standard input: a frame count, the keys and mouse buttons held (KeyCode names), and
/// optionally "mouse DX DY" and "wheel V". It runs that many frames at 60 a second and prints a
/// status line.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Level.Register();
        Engine.LoadScene(0);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            int frames = int.Parse(words[0]);
            var keys = new List<KeyCode>();
            Vector2 mouse = Vector2.zero;
            float wheel = 0f;
            for (int i = 1; i < words.Length; i++)
            {
                if (words[i] == "mouse") { mouse = new Vector2(F(words[++i]), F(words[++i])); }
                else if (words[i] == "wheel") wheel = F(words[++i]);
                else keys.Add(Enum.Parse<KeyCode>(words[i], true));
            }
            Input.Hold(keys, mouse, wheel);
            for (int i = 0; i < frames && !Engine.QuitRequested; i++) Engine.Step(1f / 60f);
            Console.WriteLine(Status());
        }
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static string Status()
    {
        var p = UnityEngine.Object.FindFirstObjectByType<PlayerController>();
        var stealth = StealthManager.Instance;
        if (p == null) return $"frame {Time.frameCount}: no player";
        var climb = p.GetComponent<WallClimbingSystem>();
        var tongue = p.GetComponent<TongueGrappleSystem>();
        var combat = p.GetComponent<PlayerCombatSystem>();
        return string.Format(CultureInfo.InvariantCulture,
            "frame {0} pos {1} health {2:F1} stamina {3:F1} charges {4} grounded {5} climbing {6} grappling {7} combat {8} paused {9} alarm {10} awareness {11:F2}",
            Time.frameCount, p.transform.position, p.CurrentHealth, p.CurrentStamina, p.CurrentLeapCharges, p.IsGrounded,
            climb != null && climb.IsClimbing, tongue != null && tongue.IsGrappling, combat != null && combat.IsCombatMode,
            Time.timeScale == 0f, stealth != null && stealth.GlobalAlert, stealth != null ? stealth.MaxAwareness : 0f);
    }
}
