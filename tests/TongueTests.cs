/*
 * Checks the tongue ability on the spawned player: grappling a surface and swinging, holding,
 * pushing and throwing a rigidbody, reeling in a pickup, a fly and a chest, and the crosshair of
 * TongueGrappleUI. Private fields such as currentRopeLength, currentState and iconFill are read by
 * name through Get. The surface tests start from UnderBeam, which tilts the view up toward the
 * beam so F has a target.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TongueTests
{
    /// <summary>
    /// Returns the player's TongueGrappleSystem. The extra builder runs inside the same build
    /// callback, and the 0.6 s run lets the player settle.
    /// </summary>
    static TongueGrappleSystem Load(System.Action more)
    {
        TongueGrappleSystem tongue = null;
        Scene.Load(() => { Level.Floor(); tongue = Level.Player(Vector3.zero).GetComponent<TongueGrappleSystem>(); more(); });
        Scene.Run(0.6f);
        return tongue;
    }

    /// <summary>A beam 7.5 m up ahead; the player looks 50 degrees up at it.</summary>
    static TongueGrappleSystem UnderBeam(System.Action more = null)
    {
        var tongue = Load(() => { Level.GrappleSurface(new Vector3(0, 8, 6)); more?.Invoke(); });
        // 25 frames at 2 degrees a frame, the same mouse scale that PlayerTests uses, give that
        // angle.
        Scene.Run(25f / 60f, new Vector2(0, 10));
        return tongue;
    }

    static PlayerController Player(Component c) => c.GetComponent<PlayerController>();
    /// <summary>
    /// The field is read by name and unboxed to float.
    /// </summary>
    static float Rope(TongueGrappleSystem t) => (float)t.Get("currentRopeLength");

    [Fact]
    public void C5_TheTongueSwingsThePlayerOnTheRopeAndSpaceLaunches()
    {
        var tongue = UnderBeam();
        var player = Player(tongue);
        // The grapple hands movement over to the tongue and costs about 10 stamina.
        Scene.Tap(KeyCode.F);
        Assert.True(tongue.IsGrappling);
        Assert.True(player.IsExternalControl);
        Assert.InRange(player.CurrentStamina, 89.5f, 90f);
        float rope = Rope(tongue);

        // The rope changes at 10 m a second: Mouse0 takes off 5 in 0.5 s, then Mouse1 puts back
        // 2.5 in 0.25 s.
        Scene.Run(0.5f, KeyCode.Mouse0);                             // shorten: the player is lifted
        Assert.Equal(rope - 5f, Rope(tongue), 1);
        Assert.True(player.transform.position.y > 1f);
        Scene.Run(0.25f, KeyCode.Mouse1);
        Assert.Equal(rope - 2.5f, Rope(tongue), 1);
        // About 90, minus 5 a second over the 0.75 s of reeling, gives about 86.25.
        Assert.InRange(player.CurrentStamina, 86f, 86.5f);          // 5 a second while hanging

        // W swings the player forward for 0.3 s, then one Space tap ends the grapple, returns
        // control and launches the player forward.
        Scene.Run(0.3f, KeyCode.W);
        Scene.Tap(KeyCode.Space);
        Assert.False(tongue.IsGrappling);
        Assert.False(player.IsExternalControl);
        var z = player.transform.position.z;
        Scene.Run(0.3f);
        Assert.True(player.transform.position.z > z + 0.5f, "launched forward");

        Scene.Run(2f);
        Scene.Tap(KeyCode.F);
        Scene.Tap(KeyCode.F);                                        // F again stops
        Assert.False(tongue.IsGrappling);
    }

    [Fact]
    public void C6_TheTongueHoldsPushesPullsAndThrowsAnItemAndReelsInAPickup()
    {
        Rigidbody crate = null;
        var tongue = Load(() =>
        {
            crate = Level.Box("Crate", new Vector3(0, 0.5f, 5), Vector3.one, "Pickup").AddComponent<Rigidbody>();
        });
        Scene.Tap(KeyCode.F);
        Assert.True(tongue.IsPullingItem);
        Assert.False(crate.useGravity);
        Scene.Run(1f);
        var hand = Camera.main.transform.TransformPoint(new Vector3(0.2f, -0.3f, 0.5f));
        // The crate is expected one rope length further along z than the hand point, a fixed
        // offset in camera space.
        Assert.Equal(hand.z + Rope(tongue), crate.position.z, 0);    // held in front of the mouth
        float z = crate.position.z;
        Scene.Run(0.3f, KeyCode.Mouse0);
        Scene.Run(0.5f);
        Assert.True(crate.position.z > z + 2f, "pushed away");
        Scene.Run(0.3f, KeyCode.Mouse1);
        Scene.Run(0.5f);
        Assert.Equal(z, crate.position.z, 0);
        // Space lets go of the crate: gravity comes back and the crate flies forward at more than
        // 10 m/s.
        Scene.Tap(KeyCode.Space);
        Assert.False(tongue.IsGrappling);
        Assert.True(crate.useGravity);
        Assert.True(crate.linearVelocity.z > 10f, $"thrown at {crate.linearVelocity}");

        HealthPickup pickup = null;
        tongue = Load(() => { Level.Box("Pedestal", new Vector3(0, 0.3f, 5), new Vector3(1, 0.6f, 1)); pickup = Level.Pickup<HealthPickup>(new Vector3(0, 0.85f, 5)); });
        // 30 damage leaves 70. Reeling in the pickup destroys it and heals 25 to reach 95, the
        // same amount that P12 sees.
        Player(tongue).TakeDamage(30f);
        Scene.Tap(KeyCode.F);
        Scene.Run(1f);
        Assert.False(tongue.IsGrappling);
        Assert.True(pickup == null);
        Assert.Equal(95f, Player(tongue).CurrentHealth, 0);
    }

    [Fact]
    public void C7_TheTongueReelsInAFlyAndMakesItAggressiveAndOpensAChest()
    {
        FlyAI fly = null;
        TongueGrappleSystem tongue = null;
        Scene.Load(() => { Level.Floor(); tongue = Level.Player(Vector3.zero).GetComponent<TongueGrappleSystem>(); Level.Managers(); fly = Level.Fly(new Vector3(0, 0.8f, 6), new Vector3(0, 0.8f, 6)); });
        Scene.Run(1f / 60f);                                         // before it drifts out of the line of sight
        Assert.NotEqual("Chase", fly.Get("currentState").ToString());
        Scene.Tap(KeyCode.F);
        Assert.True(tongue.IsPullingEnemy);
        Scene.Run(1f);
        Assert.False(tongue.IsGrappling);
        // Once the fly is reeled to within 3 m, it switches to Chase and the global alert is
        // raised.
        Assert.True(Vector3.Distance(fly.transform.position, tongue.transform.position) < 3f);
        Assert.Equal("Chase", fly.Get("currentState").ToString());
        Assert.True(StealthManager.Instance.GlobalAlert);

        TreasureChest chest = null;
        tongue = Load(() => chest = Level.Chest(new Vector3(0, 0.4f, 4)));
        // Five frames of mouse y -5, at 1 degree a frame, tilt the view 5 degrees down.
        Scene.Run(5f / 60f, new Vector2(0, -5));                     // look a little down at the chest
        Scene.Tap(KeyCode.F);
        Assert.True(tongue.IsGrappling);
        Assert.True((bool)chest.Get("isOpen"));
        Scene.Run(0.5f);
        Assert.False(tongue.IsGrappling);
        Assert.NotNull(GameObject.Find("Opened Chest(Clone)"));
    }

    [Fact]
    public void C8_TheCrosshairShowsTargetGrapplingExhaustedAndTheHints()
    {
        var tongue = UnderBeam(() => Level.Hud());
        var ui = Scene.Find<TongueGrappleUI>();
        Image Icon() => (Image)ui.Get("iconFill");
        Scene.Run(0.5f);
        Scene.Near(Color.white, Icon().color);                       // a target in reach
        Scene.Tap(KeyCode.F);
        Scene.Run(0.5f);
        Scene.Near(new Color(1f, 0.5f, 0.5f, 1f), Icon().color);
        Assert.True(((CanvasGroup)ui.Get("mouseHintsGroup")).alpha > 0.95f && ((CanvasGroup)ui.Get("spaceHintGroup")).alpha > 0.95f);
        Scene.Tap(KeyCode.F);
        // F ends the grapple, and looking down finds no target, so the icon eases to grey at half
        // alpha.
        Scene.Run(0.5f, new Vector2(0, -20));                         // look down the level: nothing to grab
        Scene.Near(new Color(0.5f, 0.5f, 0.5f, 0.5f), Icon().color);
        // Draining all the stamina turns the icon red at half alpha.
        Player(tongue).ConsumeStamina(200f);
        Scene.Run(0.5f);
        Scene.Near(new Color(1f, 0f, 0f, 0.5f), Icon().color);
    }
}
