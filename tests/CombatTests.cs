/*
 * Drives whole game scenes through simulated input and time to check the player's melee combat.
 * Each test rebuilds a scene through `Spawn`, toggles combat mode with X, and then taps or holds
 * keys while `Scene.Run` advances time. Afterwards it reads health, stamina, positions and named
 * spawned objects. It covers punch damage and knockback, pushes on rigidbodies, dents and hit
 * effects on walls, the left-right combo finisher, punch cooldown and stamina cost, blocking, the
 * fist and shield HUD, and how long hit effects and dents last.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// Loads a fresh scene with a floor, a player at the origin and the HUD, then runs any extra
    /// setup inside the same load. The player is captured from inside the load callback. Running
    /// 0.6 s lets the player settle before the test acts, and each call replaces the previous
    /// scene.
    /// </summary>
    static PlayerController Spawn(System.Action more = null)
    {
        PlayerController player = null;
        Scene.Load(() => { Level.Floor(); player = Level.Player(Vector3.zero); Level.Hud(); more?.Invoke(); });
        Scene.Run(0.6f);
        return player;
    }

    /// <summary>A fly held still 2 m in front of the camera.</summary>
    static FlyAI HeldFly() => Level.Fly(new Vector3(0, 0.8f, 2), new Vector3(0, -1.2f, 2));

    /// <summary>
    /// Taps a button and then waits 0.45 s, just past the 0.4 s cooldown that
    /// `PunchesWaitForTheCooldownAndNeedStamina` checks, so back-to-back `Punch` calls are each
    /// accepted.
    /// </summary>
    static void Punch(KeyCode button) { Scene.Tap(button); Scene.Run(0.45f); }

    [Fact]
    public void E14_PunchesHurtAndKnockBackAFlyPushBodiesAndHurtOnAWall()
    {
        FlyAI fly = null;
        var player = Spawn(() => fly = HeldFly());
        // Disabling the `FlyAI` stops the fly from moving on its own, so the punch lands where
        // expected and any later movement comes from knockback.
        fly.enabled = false;
        var combat = player.GetComponent<PlayerCombatSystem>();
        var health = fly.GetComponent<EnemyHealth>();
        Scene.Tap(KeyCode.X);
        Assert.True(combat.IsCombatMode);

        Punch(KeyCode.Mouse0);
        // One left punch does 15 damage to a fly with 50 health, leaving 35/50 = 0.70. It also
        // costs 5 stamina, so the player goes from 100 to 95.
        Assert.Equal(35f / 50f, health.HealthNormalized, 2);
        Assert.Equal(95f, player.CurrentStamina, 0);
        Assert.True(fly.transform.position.z > 2.5f, "knocked back");

        Rigidbody crate = null;
        // A fresh scene with a 1 m crate half a metre ahead of the player. Adding a `Rigidbody`
        // makes the crate a body the punch can push.
        player = Spawn(() => { crate = Level.Box("Crate", new Vector3(0, 0.5f, 1.5f), Vector3.one).AddComponent<Rigidbody>(); });
        Scene.Run(12f / 60f, new Vector2(0, -5));                       // look down at the crate
        Scene.Tap(KeyCode.X);
        Punch(KeyCode.Mouse1);
        Assert.True(crate.transform.position.z > 1.7f, "pushed");
        // The dent is parented to the crate, so it travels with the pushed body.
        Assert.Equal(crate.transform, GameObject.Find("Dent(Clone)").transform.parent);
        Assert.Equal(100f, player.CurrentHealth);

        player = Spawn(() => Level.Wall(new Vector3(0, 1.5f, 2), new Vector3(4, 3, 1)));
        Scene.Tap(KeyCode.X);
        Punch(KeyCode.Mouse0);
        // Punching a wall costs the player 5 health, from 100 to 95, and leaves both a dent and a
        // hit effect.
        Assert.Equal(95f, player.CurrentHealth, 0);                      // a wall hurts the fist
        Assert.NotNull(GameObject.Find("Dent(Clone)"));
        Assert.NotNull(GameObject.Find("Hit Effect(Clone)"));
    }

    [Fact]
    public void E14_LRLLIsAFinisherAndTheComboResets()
    {
        FlyAI fly = null;
        var player = Spawn(() => fly = HeldFly());
        fly.enabled = false;
        var combat = player.GetComponent<PlayerCombatSystem>();
        var health = fly.GetComponent<EnemyHealth>();
        var finishers = new List<bool>();
        combat.OnFinisher += finishers.Add;
        // The fly gets 500 health so that four hits cannot kill it before the finisher is counted.
        fly.GetComponent<EnemyHealth>().Set("maxHealth", 500f).Set("currentHealth", 500f);
        Scene.Tap(KeyCode.X);

        // Left, right, left, with the fly moved back to its spot before each punch because
        // knockback pushes it away. Three hits are not yet a finisher.
        foreach (var b in new[] { KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.Mouse0 }) { fly.transform.position = new Vector3(0, 0.8f, 2); Punch(b); }
        Assert.Empty(finishers);
        fly.transform.position = new Vector3(0, 0.8f, 2);
        Punch(KeyCode.Mouse0);
        Assert.Equal(new[] { true }, finishers);
        // Three plain hits of 15 plus a finisher of 37.5, two and a half times a plain hit: 500 -
        // 45 - 37.5 = 417.5 health left.
        Assert.Equal(500f - 3 * 15f - 37.5f, health.HealthNormalized * 500f, 1);

        Scene.Run(1f);                                                    // the finisher's own cooldown
        // Right, left, right, each starting after the previous 0.45 s wait, so these punches stay
        // within the combo window.
        foreach (var b in new[] { KeyCode.Mouse1, KeyCode.Mouse0, KeyCode.Mouse1 }) { fly.transform.position = new Vector3(0, 0.8f, 2); Punch(b); }
        Scene.Run(0.5f);                                                  // past the 0.8 s combo window
        fly.transform.position = new Vector3(0, 0.8f, 2);
        // The gap before this punch is 0.45 + 0.5 = 0.95 s, longer than the 0.8 s window, so the
        // combo has reset and no second finisher fires.
        Punch(KeyCode.Mouse1);
        Assert.Single(finishers);
    }

    [Fact]
    public void PunchesWaitForTheCooldownAndNeedStamina()
    {
        var player = Spawn();
        var combat = player.GetComponent<PlayerCombatSystem>();
        int punches = 0;
        combat.OnPunchLeft += () => punches++;
        Scene.Tap(KeyCode.X);
        Scene.Tap(KeyCode.Mouse0);
        // A second tap in the same instant falls inside the cooldown, so only one punch event is
        // counted.
        Scene.Tap(KeyCode.Mouse0);                                        // within 0.4 s: ignored
        Assert.Equal(1, punches);
        Scene.Run(0.4f);
        Scene.Tap(KeyCode.Mouse0);
        Assert.Equal(2, punches);
        // Two accepted punches at 5 stamina each take the player from 100 to 90.
        Assert.Equal(90f, player.CurrentStamina, 0);

        // Drains stamina down to about 4, below the 5 a punch costs, so the next tap is refused.
        player.ConsumeStamina(player.CurrentStamina - 4f);
        Scene.Run(0.5f);
        Scene.Tap(KeyCode.Mouse0);
        Assert.Equal(2, punches);
    }

    [Fact]
    public void E15_BlockingStopsDamageDrainsBreaksAndRecovers()
    {
        var player = Spawn();
        var combat = player.GetComponent<PlayerCombatSystem>();
        Scene.Tap(KeyCode.X);
        // Holding LeftAlt in combat mode raises the block, and a held block takes the whole 20
        // damage.
        Scene.Run(0.1f, KeyCode.LeftAlt);
        Assert.True(combat.IsBlocking);
        player.TakeDamage(20f);
        Assert.Equal(100f, player.CurrentHealth);

        // Three more seconds of holding drains block energy until the block breaks. A broken block
        // lets the full 20 through, so health falls from 100 to 80.
        Scene.Run(3f, KeyCode.LeftAlt);
        Assert.True(combat.IsBlockBroken);
        player.TakeDamage(20f);
        Assert.Equal(80f, player.CurrentHealth);
        // After 3.1 s with the key released, the break has cleared and block energy has refilled
        // to full.
        Scene.Run(3.1f);
        Assert.False(combat.IsBlockBroken);
        Assert.Equal(1f, combat.BlockEnergyNormalized);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]                                                  // left empty: CombatUI finds it in Start
    public void E16_TheFistsAndShieldFollowCombatPunchesAndTheBlock(bool linked)
    {
        var player = Spawn(() => { if (!linked) Scene.Find<CombatUI>().Set("combatSystem", null); });
        var ui = Scene.Find<CombatUI>();
        var fists = (RectTransform)ui.Get("fistsContainer");
        // The fists' position before combat mode is the hidden position, and the slide-in is
        // measured from it.
        var hidden = fists.anchoredPosition;
        var left = (Image)ui.Get("leftFistImage");
        Scene.Tap(KeyCode.X);
        Scene.Run(1f);
        Assert.True(((CanvasGroup)ui.Get("fistsGroup")).alpha > 0.95f && ((CanvasGroup)ui.Get("shieldGroup")).alpha > 0.95f);
        Assert.Equal(hidden.y + 150f, fists.anchoredPosition.y, 0);      // slid in
        // One frame holding the left button shows the punch sprite. Half a second later the idle
        // sprite is back, and holding LeftAlt switches to the block sprite.
        Scene.Run(1f / 60f, KeyCode.Mouse0);
        Assert.Same(ui.Get("leftPunchSprite"), left.sprite);
        Scene.Run(0.5f);
        Assert.Same(ui.Get("leftIdleSprite"), left.sprite);
        Scene.Run(0.5f, KeyCode.LeftAlt);
        Assert.Same(ui.Get("leftBlockSprite"), left.sprite);
        // The shield fill mirrors the block energy, which half a second of blocking has already
        // pulled below 0.9.
        Assert.Equal(player.GetComponent<PlayerCombatSystem>().BlockEnergyNormalized, ((Image)ui.Get("shieldFill")).fillAmount, 2);
        Assert.True(((Image)ui.Get("shieldFill")).fillAmount < 0.9f);
    }

    [Fact]
    public void E17_AHitEffectDriftsFadesAndGoes()
    {
        // The wall stands 2 m ahead, so one punch hits it and spawns a hit effect and a dent.
        Spawn(() => Level.Wall(new Vector3(0, 1.5f, 2), new Vector3(4, 3, 1)));
        Scene.Tap(KeyCode.X);
        Scene.Tap(KeyCode.Mouse0);
        var effect = GameObject.Find("Hit Effect(Clone)").GetComponent<SpriteRenderer>();
        var start = effect.transform.position;
        Scene.Run(1.2f);
        Assert.True(effect.transform.position.y < start.y - 0.2f);      // drifts down
        Assert.InRange(effect.color.a, 0.2f, 0.7f);                       // fading over its last 0.5 s
        Scene.Run(0.4f);
        // Unity's `==` treats a destroyed object as null, so this checks that the effect was
        // destroyed about 1.5 s after the punch.
        Assert.True(effect == null);
    }

    [Fact]
    public void E18_ADentStaysThenFadesAndGoes()
    {
        Spawn(() => Level.Wall(new Vector3(0, 1.5f, 2), new Vector3(4, 3, 1)));
        Scene.Tap(KeyCode.X);
        Scene.Tap(KeyCode.Mouse0);
        var dent = GameObject.Find("Dent(Clone)").GetComponent<SpriteRenderer>();
        // 1.6 s after the punch the dent is still fully opaque.
        Scene.Run(1.6f);
        Assert.Equal(1f, dent.color.a);
        Scene.Run(20f);
        Assert.Equal(1f, dent.color.a);                                   // full until 22 s
        Scene.Run(2f);
        // At about 23.6 s the dent is part way through its fade, and by about 25.1 s it has been
        // destroyed.
        Assert.InRange(dent.color.a, 0.3f, 0.7f);
        Scene.Run(1.5f);
        Assert.True(dent == null);
    }
}
