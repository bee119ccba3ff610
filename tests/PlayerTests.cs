/*
 * Checks PlayerController end to end: gait speeds, mouse look, jumping, charged leaps, stamina,
 * health and death, noise, calls from other components, pushing bodies, the HUD death sequence,
 * kill zones, pickups and the trajectory preview. Most tests build a floor scene with OnFloor,
 * hold input through the Scene helpers at 60 frames a second, and read the player's public state,
 * events and its Camera Holder child. Expected distances and amounts follow from elapsed simulated
 * time, so a change to a speed or rate in the player moves the numbers here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// The extra builder runs inside the same build callback, so walls, boxes and pickups exist
    /// from the scene's first frame.
    /// </summary>
    static PlayerController OnFloor(System.Action more = null)
    {
        PlayerController player = null;
        Scene.Load(() => { Level.Floor(); player = Level.Player(Vector3.zero); more?.Invoke(); });
        Scene.Run(0.6f);                                           // settles on the floor; the landing noise passes
        return player;
    }

    /// <summary>
    /// The local position and rotation of this child show the crouch, the charge squat, the pitch
    /// and the death pose.
    /// </summary>
    static Transform Holder(PlayerController p) => p.transform.Find("Camera Holder");

    [Fact]
    public void P1_WalksOnTheFloorAndAWallStopsIt()
    {
        var player = OnFloor(() => Level.Wall(new Vector3(0, 1.5f, 4), new Vector3(4, 3, 1)));

        // Walking 0.4 s at 5 m/s covers 2 m, and the player stays on the floor.
        Scene.Run(0.4f, KeyCode.W);
        Assert.InRange(player.transform.position.z, 1.9f, 2.1f);   // 5 m/s
        Assert.InRange(player.transform.position.y, -0.01f, 0.05f);
        Assert.True(player.IsGrounded);

        // Another second at 5 m/s would reach about z 7, so ending near z 3 shows that the wall
        // stopped the player.
        Scene.Run(1f, KeyCode.W);
        Assert.InRange(player.transform.position.z, 2.9f, 3.01f);  // wall face at 3.5, radius 0.5
    }

    [Fact]
    public void P1_RunningBackwardStrafingAndCrouchingChangeTheSpeed()
    {
        var player = OnFloor();
        // Measures the straight-line distance over half a second and divides by 0.5 to get metres
        // a second. The 1 passed to Assert.Equal is the number of decimal places compared.
        float Speed(params KeyCode[] keys) { var a = player.transform.position; Scene.Run(0.5f, keys); return (player.transform.position - a).magnitude / 0.5f; }

        Assert.Equal(8.5f, Speed(KeyCode.W, KeyCode.LeftShift), 1);
        Assert.Equal(3f, Speed(KeyCode.S), 1);
        Assert.Equal(4f, Speed(KeyCode.D), 1);
        // C is held alone first so the crouch transition has finished before the speed is
        // measured.
        Scene.Run(0.3f, KeyCode.C);
        Assert.Equal(2.5f, Speed(KeyCode.W, KeyCode.C), 1);
        Assert.Equal(1.2f, player.GetComponent<CharacterController>().height, 1);
        Assert.True(Holder(player).localPosition.y < 0.5f);
    }

    [Fact]
    public void P2_MouseTurnsTheBodyAndPitchesTheCameraWithinTheClamp()
    {
        var player = OnFloor();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Scene.Run(0.5f, new Vector2(10, 0));                      // 10 x 0.1 x sensitivity 2 = 2 degrees a frame
        // Half a second is 30 frames of 2 degrees, so the body yaws to 60.
        Assert.Equal(60f, player.transform.eulerAngles.y, 0);
        Scene.Run(1f, new Vector2(0, 100));
        // A full second of 100 units up asks for far more pitch than the clamp allows. DeltaAngle
        // turns the stored 0 to 360 angle into a signed one, so the clamp reads as -85.
        Assert.Equal(-85f, Mathf.DeltaAngle(0, Holder(player).localEulerAngles.x), 0);

        Scene.Tap(KeyCode.Escape);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void P3_SpaceWhileMovingJumpsOneAndAHalfMetresAndLands()
    {
        var player = OnFloor();
        int landings = 0;
        player.OnLand += () => landings++;
        Scene.Run(0.2f, KeyCode.W);
        float top = 0f, stamina = 100f;
        // Tracks the highest y and the lowest stamina on each frame while W and Space stay held
        // for 1.2 s, which is long enough for one jump and its landing.
        Scene.Frames(1.2f, () => { top = Mathf.Max(top, player.transform.position.y); stamina = Mathf.Min(stamina, player.CurrentStamina); }, KeyCode.W, KeyCode.Space);

        Assert.InRange(top, 1.45f, 1.6f);
        // One jump costs 8 stamina, taking it from 100 to 92, and the per-frame minimum catches
        // that value before regeneration adds any back.
        Assert.Equal(92f, stamina);
        Assert.Equal(1, landings);
        Assert.True(player.IsGrounded);
    }

    [Fact]
    public void P4_HoldingSpaceStillChargesAndReleaseLeapsSpendingACharge()
    {
        var player = OnFloor();
        int restored = 0;
        player.OnLeapChargeRestored += () => restored++;

        // Holding Space for 1.5 s without moving fills the charge to 1.
        Scene.Run(1.5f, KeyCode.Space);
        Assert.True(player.IsCharging);
        Assert.Equal(1f, player.ChargeProgress);
        Assert.True(Holder(player).localPosition.y < 0.7f);        // the camera squats

        float top = 0f;
        // Frames holds no keys, so Space is released at once and the leap starts and lands within
        // these 2 s.
        Scene.Frames(2f, () => top = Mathf.Max(top, player.transform.position.y));
        Assert.Equal(4, player.CurrentLeapCharges);
        Assert.True(top > 1.5f, $"leap top {top}");
        Assert.True(player.IsGrounded);

        // 30 s after the leap the spent charge returns, and OnLeapChargeRestored fires once.
        Scene.Run(30f);
        Assert.Equal(5, player.CurrentLeapCharges);
        Assert.Equal(1, restored);
    }

    [Fact]
    public void P5_RunningDrainsStaminaWhichComesBackAfterADelay()
    {
        var player = OnFloor();
        // Two seconds of running drain 30, which is 15 a second.
        Scene.Run(2f, KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(70f, player.CurrentStamina, 0);
        // Stamina holds at 70 for the first second after stopping, and the next second adds 10.
        Scene.Run(1f);
        Assert.Equal(70f, player.CurrentStamina, 0);
        Scene.Run(1f);
        Assert.Equal(80f, player.CurrentStamina, 0);
    }

    [Fact]
    public void P6_DamageHealRegenerationAndDeath()
    {
        var player = OnFloor();
        var hits = new List<float>();
        bool died = false;
        player.OnDamageTaken += hits.Add;
        player.OnDeath += () => died = true;

        // 100 - 30 + 10 = 80. The following 3 s bring no regeneration, and by 5 s about 1 point
        // has come back.
        player.TakeDamage(30f);
        player.Heal(10f);
        Assert.Equal(80f, player.CurrentHealth);
        Scene.Run(3f);
        Assert.Equal(80f, player.CurrentHealth, 1);
        Scene.Run(2f);
        Assert.Equal(81f, player.CurrentHealth, 0);

        // OnDamageTaken reports the full 500, not the 80 that was left, after the earlier 30.
        player.TakeDamage(500f);
        Assert.True(died && player.IsDead);
        Assert.Equal(new[] { 30f, 500f }, hits);
        var start = player.transform.position;
        // Holding W for 3 s after death must not move the player, while the camera holder drops to
        // between 0.14 and 0.2 and rolls 40 to 45 degrees.
        Scene.Run(3f, KeyCode.W);
        Assert.Equal(start, player.transform.position);
        Assert.InRange(Holder(player).localPosition.y, 0.14f, 0.2f);
        Assert.InRange(Holder(player).localEulerAngles.z, 40f, 45f);
    }

    [Fact]
    public void P7_NoiseFollowsTheGaitAndImpulses()
    {
        var player = OnFloor();
        // Each gait is held for 0.3 s before the reading: crouch-walking is silent, walking gives
        // 15 and running gives 30.
        Scene.Run(0.3f, KeyCode.W, KeyCode.C);
        Assert.Equal(0f, player.CurrentNoiseLevel);
        Scene.Run(0.3f, KeyCode.W);
        Assert.Equal(15f, player.CurrentNoiseLevel);
        Scene.Run(0.3f, KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(30f, player.CurrentNoiseLevel);
        Scene.Run(0.6f);
        Assert.Equal(0f, player.CurrentNoiseLevel);
        Scene.Tap(KeyCode.Space);                                  // a short tap standing still jumps
        Assert.Equal(15f, player.CurrentNoiseLevel);
        float landNoise = 0f;
        // Captures the noise level at the moment OnLand fires.
        player.OnLand += () => landNoise = player.CurrentNoiseLevel;
        Scene.Run(1.5f);
        Assert.Equal(20f, landNoise);
    }

    [Fact]
    public void P8_ControlCallsFromOtherParts()
    {
        var player = OnFloor();
        var slowStates = new List<bool>();
        player.OnSlowStateChanged += slowStates.Add;

        player.ConsumeStamina(30f);
        player.RestoreStamina(10f);
        Assert.Equal(80f, player.CurrentStamina);

        // Walking at 5 m/s for 0.5 s covers 2.5 m, so 1.25 m means a speed factor of 0.5.
        // OnSlowStateChanged then reports true and then false once the slow has ended within the
        // next 0.6 s.
        player.ApplySlow(1f, 0.5f);
        var a = player.transform.position;
        Scene.Run(0.5f, KeyCode.W);
        Assert.Equal(1.25f, (player.transform.position - a).magnitude, 1);
        Scene.Run(0.6f);
        Assert.Equal(new[] { true, false }, slowStates);

        // With both flags set, a held W and 20 units of mouse x must change neither the position
        // nor the yaw.
        player.IsExternalControl = true;
        player.IsCameraLocked = true;
        var yaw = player.transform.eulerAngles.y;
        a = player.transform.position;
        Scene.Run(0.5f, new Vector2(20, 0), KeyCode.W);
        Assert.Equal(a, player.transform.position);
        Assert.Equal(yaw, player.transform.eulerAngles.y);
        player.IsExternalControl = false;
        player.IsCameraLocked = false;

        // Momentum of 4 sideways and 5 up carries the player more than 0.8 m along x and above 0.5
        // m within 0.3 s.
        player.SetMomentum(new Vector3(4, 5, 0));
        Scene.Run(0.3f);
        Assert.True(player.transform.position.x > a.x + 0.8f && player.transform.position.y > 0.5f);

        // One second to land, 1.5 s of charging, then 0.2 s after the release so the leap is still
        // in flight.
        Scene.Run(1f);
        Scene.Run(1.5f, KeyCode.Space);
        Scene.Run(0.2f);                                           // mid-flight of a charged leap
        Assert.True(player.IsLeaping);
        // Shaking, dying and respawning mid-leap must end the flight: the player then drops with z
        // nearly unchanged, alive, at full health and full stamina.
        player.TriggerDamageShake(0.5f);
        player.Die();
        player.Respawn();
        a = player.transform.position;
        Scene.Run(0.3f);
        Assert.True(player.transform.position.y < a.y && Mathf.Abs(player.transform.position.z - a.z) < 0.05f, $"{a} to {player.transform.position}");   // falls straight: the flight ended
        Assert.False(player.IsDead);
        Assert.Equal(100f, player.CurrentHealth);
        Assert.Equal(100f, player.CurrentStamina);
    }

    [Fact]
    public void P9_WalkingIntoALooseBodyPushesItButNotAHeavyOne()
    {
        Rigidbody light = null, heavy = null;
        var player = OnFloor(() =>
        {
            // The light box has mass 10 and sits 2 m straight ahead. The heavy box at x 4 has mass
            // 60.
            light = Level.Box("Light", new Vector3(0, 0.5f, 2), Vector3.one).AddComponent<Rigidbody>();
            light.mass = 10f;
            heavy = Level.Box("Heavy", new Vector3(4, 0.5f, 2), Vector3.one).AddComponent<Rigidbody>();
            heavy.mass = 60f;
        });
        Scene.Run(1f, KeyCode.W);
        Assert.True(light.transform.position.z > 3f, $"light box at {light.transform.position}");

        // Once the player is moved in line with the heavy box, the same 1 s walk leaves that box
        // at z 2.
        player.transform.position = new Vector3(4, 0, 0);
        Scene.Run(1f, KeyCode.W);
        Assert.Equal(2f, heavy.transform.position.z, 2);
    }

    [Fact]
    public void P10_DeathSlowsTimeFadesTheScreenAndReloadsTheScene()
    {
        // Built without OnFloor so that Level.Hud can add the HUD, whose Death Screen starts
        // inactive.
        Scene.Load(() => { Level.Floor(); Level.Player(Vector3.zero); Level.Hud(); });
        var player = Scene.Find<PlayerController>();
        Scene.Run(0.1f);
        var screen = GameObject.Find("HUD").transform.Find("Death Screen").GetComponent<CanvasGroup>();
        Assert.False(screen.gameObject.activeSelf);

        // Times after the hit: timeScale is 0.3 at 0.5 s and back to 1 at 1.7 s, the screen is
        // fully shown at 3.9 s, and a reloaded scene holds a new PlayerController at 7.1 s.
        player.TakeDamage(1000f);
        Scene.Run(0.5f);
        Assert.Equal(0.3f, Time.timeScale);
        Scene.Run(1.2f);
        Assert.Equal(1f, Time.timeScale);
        Scene.Run(2.2f);
        Assert.True(screen.gameObject.activeSelf);
        Assert.Equal(1f, screen.alpha);
        Scene.Run(3.2f);
        var reloaded = Scene.Find<PlayerController>();
        Assert.NotSame(player, reloaded);
        Assert.False(reloaded.IsDead);
    }

    [Fact]
    public void P11_WalkingIntoAKillZoneKillsThePlayer()
    {
        var player = OnFloor(() => Level.KillZone(new Vector3(0, 0.5f, 4)));

        Scene.Run(1f, KeyCode.W);

        Assert.True(player.IsDead);
        Assert.Equal(0f, player.CurrentHealth);
        Assert.Contains(AudioSource.clipsAtPoint, c => c.clip.name == "deathSound");
    }

    [Fact]
    public void P12_PickupsHealRestoreAndTintTheHealingEffect()
    {
        HealthPickup health = null; StaminaPickup stamina = null; ChargePickup charge = null;
        var player = OnFloor(() =>
        {
            Level.Hud();
            // The pickups stand beside the player and are used through Consume, not by touching
            // them.
            health = Level.Pickup<HealthPickup>(new Vector3(3, 0.25f, 0));
            stamina = Level.Pickup<StaminaPickup>(new Vector3(4, 0.25f, 0));
            charge = Level.Pickup<LeapPickup>(new Vector3(5, 0.25f, 0));    // the component its file names
        });
        var effect = GameObject.Find("HealingEffect").GetComponent<Image>();
        Scene.Run(0.6f);
        Scene.Run(0.5f, KeyCode.Space);                             // a short charge and leap spends a charge
        Scene.Run(1.5f);
        // Health is left at 50, so the health pickup's 25 shows as 75.
        player.TakeDamage(50f);
        player.ConsumeStamina(60f);

        // Each Consume retints the healing effect: green at half alpha for health, blue at half
        // alpha for stamina.
        health.Consume(player);
        Assert.Equal(75f, player.CurrentHealth);
        Assert.Equal(new Color(0, 1, 0, 0.5f), effect.color);
        stamina.Consume(player);
        Assert.Equal(80f, player.CurrentStamina);
        Assert.Equal(new Color(0, 0.5f, 1, 0.5f), effect.color);
        // The earlier short leap spent one charge, so the charge pickup brings the count back to
        // five.
        Assert.Equal(4, player.CurrentLeapCharges);
        charge.Consume(player);
        Assert.Equal(5, player.CurrentLeapCharges);

        // One frame later each consumed pickup has been destroyed, and Unity's == operator reports
        // a destroyed object as null.
        Scene.Run(0.05f);
        Assert.True(health == null && stamina == null && charge == null);
    }

    [Fact]
    public void P13_TheTrajectoryShowsWhileChargingColouredByLanding()
    {
        var player = OnFloor();
        var predictor = player.GetComponent<JumpTrajectoryPredictor>();
        var line = player.transform.Find("Trajectory_Line").GetComponent<LineRenderer>();
        var marker = player.transform.Find("Landing_Marker");
        Assert.False(line.enabled);

        Scene.Run(0.5f, KeyCode.Space);
        // Half a second of held Space shows the line and the marker, and the predictor reports
        // that it is ready.
        Assert.True(line.enabled && marker.gameObject.activeSelf && predictor.IsReady);
        Assert.Equal(new Color(0.2f, 1f, 0.3f, 0.9f), marker.GetComponent<Renderer>().material.color);   // safe floor
        Input.Hold(new[] { KeyCode.Space }, default, 0.1f);
        Engine.Step(1f / 60f);
        Assert.Equal(5.2f, predictor.CurrentStandHeight, 2);

        // 0.2 s with no keys releases the charge into the leap, and the next 2 s let it land.
        Scene.Run(0.2f);                                           // release: the leap
        Scene.Run(2f);
        player.transform.position = new Vector3(0, 0, 38);          // at the floor's far edge, facing the void
        Scene.Run(1f, KeyCode.Space, KeyCode.C);
        Assert.Equal(new Color(1f, 0.3f, 0.2f, 0.9f), marker.GetComponent<Renderer>().material.color);  // no ground: danger
    }
}
