/*
 * Checks the enemy sensing rules without a fly's movement getting in the way. A bare GameObject
 * carries only `AIVision` and `AIHearing`, placed at a chosen spot with the player elsewhere, and
 * the tests read awareness, sight and hearing values as simulated time passes. Other tests cover
 * how `StealthManager` cools an alarm depending on whether anyone is aware, and check that damage
 * dealt after an enemy's death is ignored.
 */
using UnityEngine;
using Xunit;

public class EnemyRuleTests
{
    /// <summary>A still sentry with the fly's eyes and ears at the given spot, looking along +z.</summary>
    static AIVision Sentry(Vector3 at, Vector3 player, System.Action more = null)
    {
        AIVision eye = null;
        Scene.Load(() =>
        {
            Level.Floor();
            Level.Player(player);
            Level.Managers();
            var go = new GameObject("Sentry");
            go.transform.position = at;
            eye = go.AddComponent<AIVision>().Set("obstacleLayer", (LayerMask)LayerMask.GetMask("Default", "Wall"));
            go.AddComponent<AIHearing>();
            more?.Invoke();
        });
        Scene.Run(0.6f);                                                  // the landing noise passes
        return eye;
    }

    [Fact]
    public void AwarenessWaitsForTheReactionDelayAndDrainsOutOfSight()
    {
        var eye = Sentry(new Vector3(0, 1, -10), new Vector3(0, 0, 10));   // 20 m: at the view distance edge, silent
        // Clears awareness and turns off hearing, so any awareness gained afterwards comes only
        // from sight.
        eye.ResetAwareness();
        eye.GetComponent<AIHearing>().enabled = false;
        Scene.Find<PlayerController>().transform.position = new Vector3(0, 0, -4);
        Scene.Run(0.15f);
        Assert.True(eye.CanSeePlayer);
        // Sight begins within 0.15 s, but awareness is still zero because the reaction delay has
        // not yet passed.
        Assert.Equal(0f, eye.Awareness);
        Scene.Run(1f);
        Assert.True(eye.Awareness > 0.25f);
        float a = eye.Awareness;
        Scene.Find<PlayerController>().transform.position = new Vector3(0, 0, -20);   // behind the sentry
        Scene.Run(0.5f);
        Assert.False(eye.CanSeePlayer);
        // Out of sight, awareness drains at 0.5 per second, so half a second removes 0.25.
        Assert.Equal(a - 0.25f, eye.Awareness, 1);
    }

    [Fact]
    public void NoSightBeyondTheViewDistanceOutsideTheConeOrBehindAWall()
    {
        // Each case reloads the scene and places a sentry at 1 m height that looks along +z. A
        // case gives the player's position, whether to add a wall between them, and whether the
        // sentry should see the player.
        foreach (var (player, wall, sees) in new[]
        {
            (new Vector3(0, 0, 8), false, true),
            (new Vector3(0, 0, 22), false, false),                        // beyond 20 m
            (new Vector3(8, 0, 4), false, false),                          // 63 degrees off, the cone is 110 wide
            (new Vector3(0, 0, 8), true, false),                           // behind a wall
        })
        {
            var eye = Sentry(new Vector3(0, 1, 0), player, () => { if (wall) Level.Wall(new Vector3(0, 1.5f, 4), new Vector3(4, 3, 1)); });
            Assert.Equal(sees, eye.CanSeePlayer);
        }
    }

    [Fact]
    public void HearingRangeIsTheNoiseTimesTheMultiplier()
    {
        // Running makes a noise of 30 heard from 40 m away. With a multiplier of 1 the range is 30
        // m and the noise is missed. With a multiplier of 2 the range is 60 m and it is heard.
        foreach (var (multiplier, heard) in new[] { (1f, false), (2f, true) })
        {
            AIHearing ear = null;
            Sentry(new Vector3(0, 1, -40), Vector3.zero, () => Level.Wall(new Vector3(0, 1.5f, 1.2f), new Vector3(4, 3, 1)));
            ear = Scene.Find<AIHearing>();
            ear.Set("hearingMultiplier", multiplier);
            Scene.Run(1f, KeyCode.W, KeyCode.LeftShift);                  // noise 30 at 40 m, into a wall
            Assert.Equal(heard, ear.HearingLevel > 0.1f);
        }
    }

    [Fact]
    public void TheAlarmCoolsFasterWhenNobodyIsAwareAndItsEndResetsAwareness()
    {
        var eye = Sentry(new Vector3(0, 1, 6), new Vector3(0, 0, 0));     // looking away from the player
        var manager = StealthManager.Instance;
        // Awareness of 0.7 counts as someone aware, so the alarm at first cools at the plain pace.
        eye.AddAwareness(0.7f);
        manager.ReportPlayer(Vector3.zero);
        Scene.Run(2.6f);                                                  // someone aware: the plain 15 s count
        Assert.True(manager.GlobalAlert);
        Scene.Run(1.5f);                                                  // awareness fell below half: six times faster
        Assert.False(manager.GlobalAlert);
        // When the alarm ends, the sentry's awareness is reset to zero.
        Assert.Equal(0f, eye.Awareness);
    }

    [Fact]
    public void HitsAfterDeathAreIgnored()
    {
        FlyAI fly = null;
        Scene.Load(() => { Level.Floor(); Level.Player(Vector3.zero); fly = Level.Fly(new Vector3(0, 3, 20), new Vector3(0, 1, 20)); });
        Scene.Run(0.1f);
        var health = fly.GetComponent<EnemyHealth>();
        // 60 damage against 50 health leaves -10, which normalises to -10/50 = -0.2. The second
        // hit changes neither the health nor the number of hit effects.
        health.TakeDamage(60f);
        int effects = Object.FindObjectsByType<SimpleHitEffect>(FindObjectsSortMode.None).Length;
        health.TakeDamage(10f);
        Scene.Run(0.05f);
        Assert.Equal(effects, Object.FindObjectsByType<SimpleHitEffect>(FindObjectsSortMode.None).Length);
        Assert.Equal(-10f / 50f, health.HealthNormalized, 2);
    }
}
