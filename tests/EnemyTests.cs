/*
 * Plays out scenes with one fly drone to check its behaviour end to end: patrol, sight and
 * hearing, the chase and search states, melee and ranged attacks, death, audio barks, the shared
 * alarm, stealth music, and the HUD widgets that report all of these. `Setup` builds the same base
 * scene each time, with the player at the origin facing +z. The tests read private fields by name
 * through `Get`, such as the current state, UI images and sprites, and compare them against the
 * values the game should reach after simulated time and input.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EnemyTests
{
    /// <summary>The player at the origin facing +z, the managers and HUD, and one fly.</summary>
    static FlyAI Setup(Vector3 fly, Vector3[] route, System.Action more = null)
    {
        FlyAI ai = null;
        Scene.Load(() =>
        {
            Level.Floor();
            Level.Player(Vector3.zero);
            Level.Hud();
            Level.Managers();
            ai = Level.Fly(fly, route ?? new[] { fly - Vector3.up * 2f });
            more?.Invoke();
        });
        Scene.Run(1f / 60f);
        return ai;
    }

    /// <summary>
    /// Reads the private `currentState` field and turns it into its name, such as "Patrol" or
    /// "Chase".
    /// </summary>
    static string State(FlyAI fly) => fly.Get("currentState").ToString();
    static PlayerController Player() => Scene.Find<PlayerController>();
    /// <summary>
    /// Returns the names of the clips the fly's Audio_SFX source has played as one-shots, in order.
    /// </summary>
    static List<string> Shots(FlyAI fly) => fly.transform.Find("Audio_SFX").GetComponent<AudioSource>().oneShots.Select(s => s.clip.name).ToList();

    /// <summary>
    /// Distance on the ground plane only, since the fly hovers above its route points.
    /// </summary>
    static float Horizontal(Vector3 a, Vector3 b) { a.y = b.y = 0; return Vector3.Distance(a, b); }

    [Fact]
    public void E1_TheFlyPatrolsItsRouteAndWaitsAtEachPoint()
    {
        var route = new[] { new Vector3(0, 2, 30), new Vector3(8, 2, 30), new Vector3(8, 2, 38) };
        var fly = Setup(route[0] + Vector3.up * 2f, route);
        var visits = new List<int>();
        // Checks every frame for 30 s. A point is recorded when the fly comes within 1 m of it
        // horizontally, but only if it differs from the last recorded point, so waiting at a point
        // records it once.
        Scene.Frames(30f, () =>
        {
            for (int i = 0; i < route.Length; i++)
                if (Horizontal(fly.transform.position, route[i]) < 1f && (visits.Count == 0 || visits[visits.Count - 1] != i)) visits.Add(i);
        });
        Assert.Equal("Patrol", State(fly));
        Assert.True(visits.Count >= 4, $"visited {string.Join(",", visits)}");
        // Each visit must be the point after the previous one, wrapping after the last, as in 0,
        // 1, 2, 0.
        for (int i = 1; i < visits.Count; i++) Assert.Equal((visits[i - 1] + 1) % 3, visits[i]);   // in order, looping
        Assert.InRange(fly.transform.position.y, 2.5f, 5.5f);                                      // two metres above the route
    }

    [Fact]
    public void E2_SightRaisesTheAlarmANoiseIsInvestigatedAndAnAlarmIsSearched()
    {
        var fly = Setup(new Vector3(0, 1.5f, -6), new[] { new Vector3(-12, 1.5f, -6) });   // its point off to the side
        var vision = fly.GetComponent<AIVision>();
        Scene.Run(0.7f);
        // After 0.7 s the fly sees the player but is not yet fully aware.
        Assert.True(vision.CanSeePlayer && vision.Awareness < 0.99f);
        var seenAt = fly.transform.position;
        Scene.Run(0.5f);
        // While its awareness builds, the fly holds its position instead of heading for its route
        // point.
        Assert.True(Vector3.Distance(seenAt, fly.transform.position) < 0.3f, $"moved to {fly.transform.position}");   // held while it looks

        fly = Setup(new Vector3(0, 1.5f, -6), null);                   // facing +z, the player ahead of it
        // Four seconds of full sight are enough to bring the fly to Chase and raise the global
        // alarm.
        Scene.Run(4f);
        Assert.Equal("Chase", State(fly));
        Assert.True(StealthManager.Instance.GlobalAlert);

        // The fly is 5 m ahead and faces away, and a wall stands just behind the player.
        fly = Setup(new Vector3(0, 1.5f, 5), null, () => Level.Wall(new Vector3(0, 1.5f, -1.2f), new Vector3(4, 3, 1)));
        Scene.Run(2f, KeyCode.S, KeyCode.LeftShift);                   // running into a wall behind: noise 30, no sight
        Assert.Equal("Investigate", State(fly));
        Scene.Run(5f, KeyCode.S, KeyCode.LeftShift);
        Assert.Equal("Chase", State(fly));

        // At 25 m the fly is past the 20 m view distance, so only the report drives it into
        // Search.
        fly = Setup(new Vector3(0, 1.5f, 25), null);                  // beyond its sight: a glimpse would hold it looking
        StealthManager.Instance.ReportPlayer(fly.transform.position);
        Scene.Run(0.2f);
        Assert.Equal("Search", State(fly));
        Scene.Run(20f);
        // After 20 s the alarm has ended and the fly has gone back to its patrol.
        Assert.Equal("Patrol", State(fly));
        Assert.False(StealthManager.Instance.GlobalAlert);
    }

    [Fact]
    public void E3_AMeleeFlyWindsUpDashesAndHitsThePlayerForFifteen()
    {
        var fly = Setup(new Vector3(0, 1.5f, 5), null);
        // The enemy type is set before aggro, so the attack the fly picks is melee.
        fly.Set("enemyType", FlyAI.EnemyType.MeleeOnly);
        fly.TriggerAggro();
        var states = new HashSet<string>();
        var hits = new List<float>();
        Player().OnDamageTaken += hits.Add;
        // Records every state the fly passes through in 6 s, since the windup and dash states may
        // each last only a few frames.
        Scene.Frames(6f, () => states.Add(State(fly)));
        Assert.Contains("AttackWindup", states);
        Assert.Contains("AttackDash", states);
        // If no hit was taken, `FirstOrDefault` yields 0 and the check fails.
        Assert.Equal(15f, hits.FirstOrDefault());
    }

    [Fact]
    public void E4_ARangedFlyFiresABurstAtThePlayersHead()
    {
        var fly = Setup(new Vector3(0, 1.5f, 10), null);
        fly.Set("enemyType", FlyAI.EnemyType.RangedOnly);
        fly.TriggerAggro();
        var spit = new List<Rigidbody>();
        var aims = new List<float>();
        Scene.Frames(4f, () =>
        {
            // Each spit projectile is recorded once, in the first frame it exists, together with
            // how well its velocity points at the camera.
            foreach (var rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
                if (rb.name == "Fly Spit(Clone)" && !spit.Contains(rb))
                {
                    spit.Add(rb);
                    aims.Add(Vector3.Dot(rb.linearVelocity.normalized, (Camera.main.transform.position - rb.position).normalized));
                }
        });
        Assert.True(spit.Count >= 3, $"{spit.Count} shots");
        // A dot product above 0.95 means each shot leaves within about 18 degrees of the line to
        // the player's head.
        Assert.All(aims, a => Assert.True(a > 0.95f, $"aim {a}"));
        Assert.Contains(Shots(fly), n => n.StartsWith("attackRangeClips"));
    }

    [Fact]
    public void E5_SightRaisesAwarenessAtItsDistancesPace()
    {
        var fly = Setup(new Vector3(0, 1.5f, -6), null);
        var vision = fly.GetComponent<AIVision>();
        Scene.Run(0.7f);                                                // past the landing noise the fly also hears
        Assert.True(vision.CanSeePlayer);
        // Awareness is measured from 0.7 s on, so the one-second gain covers only sight.
        float a = vision.Awareness;
        Scene.Run(1f);
        Assert.Equal(1f / 3.26f, vision.Awareness - a, 1);              // build time at 6.3 m: Lerp(2, 6, 6.3 / 20)
    }

    [Fact]
    public void E6_ANoiseWithinRangeRaisesHearingAndAwarenessAndSilenceLowersThem()
    {
        var fly = Setup(new Vector3(0, 1.5f, 3), null, () => Level.Wall(new Vector3(0, 1.5f, -1.2f), new Vector3(4, 3, 1)));
        var hearing = fly.GetComponent<AIHearing>();                    // the fly looks away from the player
        var vision = fly.GetComponent<AIVision>();
        Scene.Run(1.1f);
        // Standing still makes no noise, so hearing stays at zero.
        Assert.Equal(0f, hearing.HearingLevel);
        Scene.Run(1f, KeyCode.S, KeyCode.LeftShift);                    // running into a wall: noise 30, range 30 m
        Assert.False(vision.CanSeePlayer);
        Assert.True(hearing.HearingLevel > 0.5f && vision.Awareness > 0.1f, $"hearing {hearing.HearingLevel} awareness {vision.Awareness}");
        float h = hearing.HearingLevel;
        Scene.Run(0.3f);
        // With the running stopped, the hearing level decays.
        Assert.True(hearing.HearingLevel < h);
    }

    [Fact]
    public void E7_HitsAggroTheFlyAndAtZeroItDropsTumblesAndIsRemoved()
    {
        var fly = Setup(new Vector3(0, 3, 20), null);
        var health = fly.GetComponent<EnemyHealth>();
        // Twenty damage leaves the fly alive, but the hit spawns an effect and sends the fly into
        // Chase.
        health.TakeDamage(20f);
        Scene.Run(0.05f);
        Assert.NotNull(GameObject.Find("Hit Effect(Clone)"));
        Assert.Equal("Chase", State(fly));
        // The total of 60 reaches the fly's 50 health, so it dies and its AI is turned off.
        health.TakeDamage(40f);
        Assert.True(health.IsDead && !fly.enabled);
        var rb = fly.GetComponent<Rigidbody>();
        // With gravity on, the dead fly drops.
        Assert.True(rb.useGravity);
        Scene.Run(1f);
        Assert.True(rb.angularVelocity.magnitude > 0.1f && fly.transform.position.y < 3f);
        Scene.Run(1.1f);
        // About two seconds after death the fly's GameObject has been destroyed.
        Assert.True(fly == null);
    }

    [Fact]
    public void E8_TheFlyBuzzesAndBarks()
    {
        var fly = Setup(new Vector3(0, 1.5f, -6), null);
        var buzz = fly.transform.Find("Audio_Buzz").GetComponent<AudioSource>();
        Assert.True(buzz.isPlaying && buzz.loop);
        Scene.Run(4f);                                                  // seen: suspicious, then alert
        Player().transform.position = new Vector3(0, 0, -30);           // gone: awareness drains
        Scene.Run(3f);
        fly.GetComponent<EnemyHealth>().TakeDamage(100f);
        Scene.Run(0.1f);
        // Strips the trailing variant digit and drops attack sounds, which leaves only the barks
        // in the order they were played.
        var shots = Shots(fly).Select(n => n.TrimEnd('1', '2')).Where(n => !n.StartsWith("attack")).ToList();
        Assert.Equal(new[] { "suspiciousClips", "alertClips", "lostClips" }, shots.Take(3));
        Assert.Equal("deathClips", shots.Last());
        Assert.False(buzz.isPlaying);
    }

    [Fact]
    public void E9_AReportStartsTheAlarmThatEndsAndResetsAwareness()
    {
        var fly = Setup(new Vector3(0, 1.5f, 20), null);
        var manager = StealthManager.Instance;
        int spotted = 0, ended = 0;
        manager.OnPlayerSpotted += _ => spotted++;
        manager.OnAlertEnd += () => ended++;
        // Two reports fire the spotted event only once, while the last reported position replaces
        // the earlier one.
        manager.ReportPlayer(new Vector3(1, 0, 1));
        manager.ReportPlayer(new Vector3(2, 0, 2));
        Scene.Run(0.1f);
        Assert.Equal(1, spotted);
        Assert.True(manager.GlobalAlert && manager.IsDetected);
        Assert.Equal(1f, manager.MaxAwareness);
        Assert.Equal(new Vector3(2, 0, 2), manager.LastKnownPlayerPos);
        // With nobody aware, the 15 s alarm runs six times faster and ends in 2.5 s.
        Scene.Run(3f);                                                  // nobody aware: 15 s at six times the pace
        Assert.False(manager.GlobalAlert || manager.IsDetected);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void E10_TheTensionLoopFollowsAwarenessAndTheCombatLoopTheAlarm()
    {
        var fly = Setup(new Vector3(0, 1.5f, -6), null);
        var music = Scene.Find<StealthMusicManager>();
        var tension = music.transform.Find("TensionAudio").GetComponent<AudioSource>();
        var combat = music.transform.Find("CombatAudio").GetComponent<AudioSource>();
        Assert.True(tension.isPlaying && combat.isPlaying);
        Scene.Run(2f);
        float awareness = fly.GetComponent<AIVision>().Awareness;
        // The tension loop's volume is about 0.7 times the fly's awareness, within 0.15.
        Assert.InRange(tension.volume, awareness * 0.7f - 0.15f, awareness * 0.7f + 0.15f);
        Scene.Run(4f);
        Assert.True(StealthManager.Instance.GlobalAlert);
        // Under the alarm the combat loop comes up and the tension loop falls almost silent.
        Assert.True(combat.volume > 0.55f && tension.volume < 0.05f);
    }

    [Fact]
    public void E11_TheEyeShowsHiddenSuspiciousAndDetected()
    {
        var fly = Setup(new Vector3(0, 1.5f, -6), null);
        var stealth = Scene.Find<StealthUI>();
        var icon = (Image)stealth.Get("stealthIcon");
        Assert.Same(stealth.Get("hiddenSprite"), icon.sprite);
        Scene.Run(1.5f);
        Assert.Same(stealth.Get("suspiciousSprite"), icon.sprite);
        Assert.True(icon.color.b < 0.5f && icon.color.g > 0.5f);       // yellow toward orange
        Scene.Run(3f);
        Assert.Same(stealth.Get("detectedSprite"), icon.sprite);
        Scene.Near(Color.red, icon.color, 0.05f);
    }

    [Fact]
    public void E12_TheEarsShowTheHearingAndTheListenersSide()
    {
        var fly = Setup(new Vector3(6, 1.5f, 0), null);                  // on the player's right, out of sight
        // The fly sits 6 m to the player's right and looks further right, away from the player, so
        // it can only hear.
        fly.GetComponent<AIVision>().SetLookDirection(Vector3.right);
        var noise = Scene.Find<NoiseUI>();
        Scene.Run(0.6f);
        // The first 0.6 s lets the landing noise pass, and then a second of walking forward makes
        // footstep noise.
        Scene.Run(1f, KeyCode.W);
        var left = (Image)noise.Get("leftEar");
        var right = (Image)noise.Get("rightEar");
        Assert.Same(noise.Get("rightNoise"), right.sprite);
        // The noise comes from the right, so the right ear is drawn larger than the left.
        Assert.True(right.rectTransform.localScale.x > left.rectTransform.localScale.x);
        Assert.True(((CanvasGroup)noise.Get("group")).alpha > 0.9f);
    }

    [Fact]
    public void E13_AimingAtALiveEnemyShowsItsNameAndHealth()
    {
        var fly = Setup(new Vector3(0, 0.8f, 6), null);
        fly.enabled = false;                                             // held in place
        var ui = Scene.Find<EnemyTargetUI>();
        fly.GetComponent<EnemyHealth>().TakeDamage(25f);
        // Set again after the hit so the fly stays held while the UI is checked.
        fly.enabled = false;
        Scene.Run(1f);
        Assert.True(((CanvasGroup)ui.Get("uiGroup")).alpha > 0.95f);
        Assert.Equal("Fly Drone", ((TMPro.TextMeshProUGUI)ui.Get("nameText")).text);
        // 25 damage from 50 health leaves the health bar at 0.5.
        Assert.Equal(0.5f, ((Image)ui.Get("healthFill")).fillAmount, 1);
        fly.GetComponent<EnemyHealth>().TakeDamage(100f);
        Scene.Run(1f);
        // Once the fly is dead, the target panel fades out even though the player is still aiming
        // at it.
        Assert.True(((CanvasGroup)ui.Get("uiGroup")).alpha < 0.05f);
    }
}
