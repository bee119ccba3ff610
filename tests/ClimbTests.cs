/*
 * Acceptance checks C1 to C4 for wall climbing: starting a climb with one paw, gripping, climbing
 * and falling, camera mode, vaulting and pushing off, and the HUD. AtWall, shared with
 * ClimbRuleTests, builds every scene. The tests then hold or tap keys through Scene.Run and
 * Scene.Tap and assert on the climbing system, the player and HUD fields read by name.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ClimbTests
{
    /// <summary>A climbable wall whose face is 2.5 m ahead of the player; the player walks up to it.</summary>
    internal static WallClimbingSystem AtWall(System.Action more = null)
    {
        WallClimbingSystem climb = null;
        // more runs inside the same Load callback, so extra objects such as the HUD or a grapple
        // surface exist when the scene starts.
        Scene.Load(() => { Level.Floor(); Level.ClimbWall(new Vector3(0, 0, 3)); climb = Level.Player(Vector3.zero).GetComponent<WallClimbingSystem>(); more?.Invoke(); });
        Scene.Run(0.6f);
        // After 0.6 s to settle, 0.8 s with W held walks the player from the origin up to the
        // wall.
        Scene.Run(0.8f, KeyCode.W);
        return climb;
    }

    static PlayerController Player(Component c) => c.GetComponent<PlayerController>();

    [Fact]
    public void C1_FacingAClimbableWallAndClickingStartsTheClimbWithThatPaw()
    {
        var climb = AtWall();
        Assert.True(climb.IsNearWall);
        Assert.False(climb.IsClimbing);

        // Mouse1 alone drives the right paw and Mouse0 the left, as the release check in C2 also
        // shows.
        Scene.Run(0.1f, KeyCode.Mouse1);
        Assert.True(climb.IsClimbing);
        Assert.True(climb.RightPawOnWall && !climb.LeftPawOnWall);
        Assert.True(Player(climb).IsExternalControl && Player(climb).IsCameraLocked);
    }

    [Fact]
    public void C2_PawsGripAndReleaseAndBothPawsMoveTheBodyOnTheWall()
    {
        var climb = AtWall();
        var player = Player(climb);
        Scene.Run(0.1f, KeyCode.Mouse0);
        Scene.Run(0.1f, KeyCode.Mouse0, KeyCode.Mouse1);
        Assert.True(climb.BothHandsGripped);
        Assert.True(player.CurrentStamina < 96f);                    // two grips at 2 each, then holding

        float y = player.transform.position.y;
        Scene.Run(0.5f, KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.W);
        Assert.True(player.transform.position.y > y + 0.05f, $"climbed from {y} to {player.transform.position.y}");

        Scene.Run(0.1f, KeyCode.Mouse1);                             // the left paw lets go
        Assert.False(climb.LeftPawOnWall);
        Assert.True(climb.RightPawOnWall);
        Scene.Run(1f);                                               // no paw: the body falls to the floor
        Assert.False(climb.IsClimbing);
        // A height between -0.01 and 0.05 means standing on the floor, not hanging.
        Assert.InRange(player.transform.position.y, -0.01f, 0.05f);
    }

    [Fact]
    public void C3_QTogglesCameraModeSpaceVaultsALedgeOrPushesOff()
    {
        var climb = AtWall();
        var player = Player(climb);
        Scene.Run(0.1f, KeyCode.Mouse0);
        // Mouse0 stays in the tap so the paw keeps its grip while Q switches mode.
        Scene.Tap(KeyCode.Mouse0, KeyCode.Q);
        Assert.True(climb.IsCameraMode);
        Assert.False(player.IsCameraLocked);
        Scene.Tap(KeyCode.Mouse0, KeyCode.Q);
        Assert.False(climb.IsCameraMode);

        player.transform.position = new Vector3(0, 3f, 2.5f);       // high on the wall, chest above the top
        Scene.Run(0.1f, KeyCode.Mouse0);
        Scene.Tap(KeyCode.Mouse0, KeyCode.Q);                        // vaulting from camera mode
        Assert.True(climb.IsCameraMode);
        int stops = 0;
        // The handler is subscribed after the climb started, so the count sees only the vault's
        // stop, which must fire exactly once.
        climb.OnStopClimbing += () => stops++;
        Scene.Run(0.6f, KeyCode.Space);                              // held: a released Space cuts the rise
        Assert.False(climb.IsClimbing);
        Assert.True(stops == 1 && !climb.IsCameraMode);
        Scene.Run(1f);
        // Higher than 3.9 and past z 3, where the wall was placed, so the body ended on top rather
        // than falling back.
        Assert.True(player.transform.position.y > 3.9f && player.transform.position.z > 3f, $"vaulted to {player.transform.position}");

        climb = AtWall();
        player = Player(climb);
        Scene.Run(0.1f, KeyCode.Mouse0);
        player.transform.position = new Vector3(0, 1.2f, 2.3f);      // the wall pulls it in: a real climbing move
        Scene.Run(0.1f, KeyCode.Mouse0);
        Scene.Tap(KeyCode.Space);                                    // no ledge: push off the wall
        Scene.Run(0.3f);
        Assert.False(climb.IsClimbing);
        // Below 1.8 is at least 0.5 m back from the 2.3 where the body was placed.
        Assert.True(player.transform.position.z < 1.8f, $"pushed off to {player.transform.position}");
    }

    [Fact]
    public void C4_TheClimbingHudShowsThePromptPawsModeAndMarkers()
    {
        var climb = AtWall(() => Level.Hud());
        var ui = Scene.Find<WallClimbingUI>();
        CanvasGroup Group(string f) => (CanvasGroup)ui.Get(f);
        Image Img(string f) => (Image)ui.Get(f);
        // 0.3 s near the wall lets the prompt fade in before any grip.
        Scene.Run(0.3f);
        Assert.True(Group("interactionGroup").alpha > 0.95f);
        Assert.Equal("interactionIcon", Img("interactionIcon").sprite.texture.name);   // the wall's own icon
        Assert.True(((RectTransform)ui.Get("pawsContainer")).gameObject.activeSelf);

        Scene.Run(0.3f, KeyCode.Mouse0);
        Assert.True(Group("interactionGroup").alpha < 0.05f);
        Assert.True(Group("modeToggleGroup").alpha > 0.95f);
        Assert.Equal(0.5f, Img("leftPawSprite").color.r, 1);                          // tinted by the grip
        var tracker = (RectTransform)ui.Get("leftPaw3D");
        Assert.True(((RectTransform)ui.Get("trackersContainer")).gameObject.activeSelf);
        var cam = Camera.main;
        var screen = cam.WorldToScreenPoint(climb.LeftPawWorldPos);
        // The tracker's anchored x must match the paw's screen x measured from the screen centre,
        // to the nearest unit.
        Assert.Equal(screen.x - Screen.width / 2f, tracker.anchoredPosition.x, 0);
        // This must be the same instance, not an equal copy: while gripping, the tracker shows the
        // closed-paw sprite itself.
        Assert.Same((Sprite)ui.Get("pawClosedSprite"), Img("leftPaw3DImage").sprite);
    }
}
