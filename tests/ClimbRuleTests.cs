/*
 * Checks climbing and tongue-grapple rules: stamina gates, movement that needs both paws, combat
 * mode ending a climb, and the rope's length limits. Scenes come from ClimbTests.AtWall or
 * Scene.Load, are driven with Scene.Run and Scene.Tap, and are checked on public state plus one
 * private rope field read by name.
 */
using UnityEngine;
using Xunit;

public class ClimbRuleTests
{
    /// <summary>
    /// The extra grapple surface, 8 m up and 6 m ahead, gives the tongue check a target once the
    /// player has detached.
    /// </summary>
    static WallClimbingSystem AtWall() => ClimbTests.AtWall(() => Level.GrappleSurface(new Vector3(0, 8, 6)));

    static PlayerController Player(Component c) => c.GetComponent<PlayerController>();

    [Fact]
    public void NoClimbWhenExhaustedAndExhaustionEndsAClimb()
    {
        var climb = AtWall();
        // 200 exceeds the full 100 implied by C2's bound of 96, so the bar is empty before the
        // click.
        Player(climb).ConsumeStamina(200f);
        Scene.Run(0.1f, KeyCode.Mouse0);
        Assert.False(climb.IsClimbing);

        climb = AtWall();
        Scene.Run(0.1f, KeyCode.Mouse0);
        Assert.True(climb.IsClimbing);
        Player(climb).ConsumeStamina(200f);
        Scene.Run(0.1f, KeyCode.Mouse0);
        Assert.False(climb.IsClimbing);
        Assert.False(Player(climb).IsExternalControl);
    }

    [Fact]
    public void TheBodyMovesOnTheWallOnlyWhileBothPawsGrip()
    {
        var climb = AtWall();
        var player = Player(climb);
        Scene.Run(0.1f, KeyCode.Mouse0);
        float y = player.transform.position.y;
        // Only Mouse0 grips, so W and D must move the body neither up nor sideways.
        Scene.Run(0.5f, KeyCode.Mouse0, KeyCode.W, KeyCode.D);
        Assert.True(player.transform.position.y <= y + 0.001f);
        Assert.Equal(0f, player.transform.position.x, 2);
    }

    [Fact]
    public void CombatModeEndsTheClimb()
    {
        var climb = AtWall();
        Scene.Run(0.1f, KeyCode.Mouse0);
        Scene.Tap(KeyCode.Mouse0, KeyCode.X);
        Assert.False(climb.IsClimbing);
        Assert.False(Player(climb).IsExternalControl);
    }

    [Fact]
    public void NoTongueWhileClimbingOrBelowTenStamina()
    {
        var climb = AtWall();
        var tongue = climb.GetComponent<TongueGrappleSystem>();
        Scene.Run(0.1f, KeyCode.Mouse0);
        Scene.Tap(KeyCode.Mouse0, KeyCode.F);
        Assert.False(tongue.IsGrappling);

        Scene.Run(0.1f, KeyCode.Space);                               // detach
        Scene.Run(1.5f);
        Scene.Run(1f, new Vector2(0, 10));                           // look up at the beam
        // Leaves 9, just under the 10 in the test name; the refused F must not spend any of it.
        Player(climb).ConsumeStamina(Player(climb).CurrentStamina - 9f);
        Scene.Tap(KeyCode.F);
        Assert.False(tongue.IsGrappling);
        Assert.Equal(9f, Player(climb).CurrentStamina, 0);
    }

    [Fact]
    public void TheRopeStaysWithinItsBoundsAndTheSwingEndsOnExhaustion()
    {
        TongueGrappleSystem tongue = null;
        // From the origin the surface is atan(15/12) ≈ 51° up and about 19.2 m away.
        Scene.Load(() => { Level.Floor(); Level.GrappleSurface(new Vector3(0, 15, 12)); tongue = Level.Player(Vector3.zero).GetComponent<TongueGrappleSystem>(); });
        Scene.Run(0.6f);
        Scene.Run(25f / 60f, new Vector2(0, 10));                    // 50 degrees up
        Scene.Tap(KeyCode.F);
        Assert.True(tongue.IsGrappling);
        Scene.Run(2f, KeyCode.Mouse1);
        // Exactly 30 after 2 s of Mouse1, then 2 after 4 s of Mouse0, shows that the length halts
        // at each bound.
        Assert.Equal(30f, (float)tongue.Get("currentRopeLength"));
        Scene.Run(4f, KeyCode.Mouse0);
        Assert.Equal(2f, (float)tongue.Get("currentRopeLength"));

        var player = tongue.GetComponent<PlayerController>();
        player.ConsumeStamina(player.CurrentStamina - 1f);
        Scene.Run(0.5f);
        Assert.True(player.IsExhausted);
        Assert.False(tongue.IsGrappling);
    }
}
