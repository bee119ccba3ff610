/*
 * Checks edge-case rules of PlayerController: coyote time and the jump buffer, exhaustion, fall
 * damage, the leap charge cap, a repeated death and the kill zone's filter. Every test builds a
 * fresh floor scene through Spawn, drives it with the Scene helpers over stretches of simulated
 * time, and asserts on the player's public state and events.
 */
using UnityEngine;
using Xunit;

public class PlayerRuleTests
{
    /// <summary>
    /// The extra builder runs inside the same build callback, so ledges and other objects exist
    /// from the scene's first frame, and the 0.6 s run lets the player settle before the caller's
    /// timing starts.
    /// </summary>
    static PlayerController Spawn(Vector3 at, System.Action more = null)
    {
        PlayerController player = null;
        Scene.Load(() => { Level.Floor(); player = Level.Player(at); more?.Invoke(); });
        Scene.Run(0.6f);
        return player;
    }

    [Fact]
    public void CoyoteTimeLetsAJumpOffALedgeAndTheBufferJumpsOnLanding()
    {
        foreach (var (wait, jumps) in new[] { (0.08f, true), (0.3f, false) })
        {
            // The box spans y 0 to 3, so the player starts on its top with the floor 3 m below.
            var player = Spawn(new Vector3(0, 3, 0), () => Level.Box("Ledge", new Vector3(0, 1.5f, 0), new Vector3(2, 3, 2)));
            // Walks toward the edge, then keeps walking one frame at a time while grounded, so the
            // wait starts on the first airborne frame.
            Scene.Frames(1f, () => { }, KeyCode.W);
            while (player.IsGrounded) Scene.Run(1f / 60f, KeyCode.W);
            Scene.Run(wait, KeyCode.W);
            Scene.Run(1f / 60f, KeyCode.W, KeyCode.Space);
            Assert.Equal(jumps, player.VerticalVelocity > 0f);
        }

        var p = Spawn(Vector3.zero);
        Scene.Tap(KeyCode.Space);
        while (p.VerticalVelocity > 0f || p.transform.position.y > 0.5f) Scene.Run(1f / 60f);
        Scene.Tap(KeyCode.Space);                                  // pressed just before touching down
        Scene.Run(0.15f);
        Assert.True(p.transform.position.y > 0.3f, "the buffered press jumps again on landing");
    }

    [Fact]
    public void ExhaustionStartsAtZeroAndLastsUntilFifteen()
    {
        var player = Spawn(Vector3.zero);
        // Running drains 15 a second (100 to 70 in 2 s in PlayerTests), so stamina empties at
        // about 6.7 s, inside these 7 s.
        Scene.Run(7f, KeyCode.W, KeyCode.LeftShift);
        Assert.True(player.IsExhausted);
        Assert.False(player.IsRunning);
        Scene.Run(1.3f);                                           // empty at 6.7 s; 1 s delay, then 10 a second
        // Regeneration starts at 7.7 s, so at 8.3 s it has run 0.6 s and stamina is about 6, still
        // exhausted.
        Assert.True(player.IsExhausted);
        // At 9.3 s, 1.6 s of regeneration gives about 16, past 15, so exhaustion ends, and
        // spending 5 leaves about 11.
        Scene.Run(1f);
        Assert.False(player.IsExhausted);
        player.ConsumeStamina(5f);
        Assert.True(player.CurrentStamina > 10f);
    }

    [Fact]
    public void FallDamageOnlyAboveTheSafeFallSpeed()
    {
        var player = Spawn(new Vector3(0, 3, 0));
        Assert.Equal(100f, player.CurrentHealth);

        player.transform.position = new Vector3(0, 10, 0);         // lands at about 20 m/s
        // With those figures, health drops by about 18.4 to about 81.6, inside the asserted range.
        Scene.Run(1.5f);
        Assert.InRange(player.CurrentHealth, 79f, 84f);            // (20 - 12.65) x 2.5 ~ 18
    }

    [Fact]
    public void LeapChargesStayWithinTheCapAndComeBackOneEveryThirtySeconds()
    {
        var player = Spawn(Vector3.zero);
        int restored = 0;
        player.OnLeapChargeRestored += () => restored++;
        player.RestoreLeapCharges(1);
        // Restoring a charge while all five are present is expected to raise no
        // OnLeapChargeRestored.
        Assert.Equal(0, restored);

        // Each pass charges with Space for 0.5 s, releases into a leap and waits 1.5 s, so two of
        // the five charges are spent.
        for (int i = 0; i < 2; i++) { Scene.Run(0.5f, KeyCode.Space); Scene.Run(1.5f); }
        Assert.Equal(3, player.CurrentLeapCharges);
        Scene.Run(26.7f);                                          // 30 s after the first leap
        Assert.Equal(4, player.CurrentLeapCharges);
        player.RestoreLeapCharges(3);
        // Only one charge was missing, so restoring three stops at the cap of five.
        Assert.Equal(5, player.CurrentLeapCharges);
        Assert.Equal(1f, player.LeapChargeRegenProgress);
    }

    [Fact]
    public void ASecondDeathDuringTheSequenceIsIgnored()
    {
        var player = Spawn(Vector3.zero);
        player.Die();
        // After 1.6 s the slow motion started by Die has already ended.
        Scene.Run(1.6f);
        Assert.Equal(1f, Time.timeScale);
        player.Respawn();
        player.Die();                                              // OnDeath again, mid sequence
        Scene.Run(0.2f);
        // The second Die comes while the rest of the sequence is still running, and the test
        // expects no new slowdown from it.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TheKillZoneIgnoresWhatIsNotThePlayer()
    {
        GameObject crate = null, dummy = null;
        var player = Spawn(Vector3.zero, () =>
        {
            Level.KillZone(new Vector3(6, 0.5f, 0));
            crate = Level.Box("Crate", new Vector3(6, 2, 0), Vector3.one * 0.5f);
            crate.AddComponent<Rigidbody>();
            // The dummy is tagged Player but is not the spawned player, and the zone must leave it
            // alone as well.
            dummy = Level.Box("Dummy", new Vector3(6, 3, 1), Vector3.one * 0.5f, "Player");
            dummy.tag = "Player";
            dummy.AddComponent<Rigidbody>();
        });
        // An unchanged count of clips played at a point means the zone played no sound.
        int sounds = AudioSource.clipsAtPoint.Count;
        Scene.Run(1f);
        Assert.Equal(sounds, AudioSource.clipsAtPoint.Count);
        Assert.True(crate != null && dummy != null && crate.transform.position.y < 1f);
        Assert.Equal(100f, player.CurrentHealth);
    }
}
