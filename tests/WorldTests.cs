/*
 * Drives world objects through scripted xUnit scenes and checks their state, sounds and timing.
 * The objects are a screen fader, pressure plates, hinged doors, locks and keys, chests, teleport
 * zones, hint zones and an anti-tunnelling crate. Each test builds a scene in a callback and
 * advances it by given spans of seconds, sometimes while a key is held. It then asserts on
 * positions, colours, recorded audio one-shots and private fields read by name through Get.
 * WorldTests registers and loads a scene through Engine directly, while the other two classes wrap
 * Scene.Load in small helpers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WorldTests
{
    [Fact]
    public void W6_ScreenFaderFadesOutToBlackAndBackIn()
    {
        ScreenFader fader = null;
        Image overlay = null;
        Engine.RegisterScene(0, "Fade", () =>
        {
            var go = new GameObject("Fader", typeof(RectTransform));
            overlay = go.AddComponent<Image>();
            overlay.color = Color.clear;
            // Both fades last 0.5 s. So 0.55 s covers the whole fade-out, and 0.25 s into the
            // fade-in puts alpha near halfway, hence the 0.3–0.7 range. A further 0.3 s (0.55 s in
            // total) passes the end of the fade-in.
            fader = go.AddComponent<ScreenFader>().Set("overlayImage", overlay).Set("fadeOutDuration", 0.5f).Set("fadeInDuration", 0.5f);
        });
        Engine.LoadScene(0);
        // The component added inside the scene callback must have become the singleton by the time
        // the load returns.
        Assert.Same(fader, ScreenFader.Instance);

        fader.FadeOut();
        Engine.Run(0.55f);
        Assert.Equal(new Color(0, 0, 0, 1), overlay.color);

        fader.FadeIn();
        Engine.Run(0.25f);
        Assert.InRange(overlay.color.a, 0.3f, 0.7f);
        Engine.Run(0.3f);
        Assert.Equal(0f, overlay.color.a);
    }
}

public class WorldObjectTests
{
    /// <summary>
    /// Builds a floor and the player at the given point and runs any extra setup in the same load
    /// callback, so all objects belong to one scene. It then runs 0.6 s before handing back the
    /// player captured by the closure.
    /// </summary>
    static PlayerController Spawn(Vector3 at, System.Action more = null)
    {
        PlayerController player = null;
        Scene.Load(() => { Level.Floor(); player = Level.Player(at); more?.Invoke(); });
        Scene.Run(0.6f);
        return player;
    }

    static AudioSource Audio(Component c) => c.GetComponent<AudioSource>();
    /// <summary>
    /// Maps the recorded one-shots to clip names so assertions can compare sounds by name.
    /// </summary>
    static IEnumerable<string> Played(AudioSource a) => a.oneShots.Select(s => s.clip.name);

    [Fact]
    public void W1_ThePlayerOrAHeavyBodyPressesThePlateWhichMovesItsBlock()
    {
        PressurePlateOneScript plate = null;
        GameObject block = null;
        // The player starts 3 units behind the plate, which sits at the origin and is linked to a
        // block resting at y 0.5.
        var player = Spawn(new Vector3(0, 0, -3), () => { block = Level.Block(new Vector3(6, 0.5f, 0)); plate = Level.Plate(Vector3.zero, block.transform); });
        var model = plate.transform.Find("Plate Model");

        Scene.Run(0.6f, KeyCode.W);                                      // onto the plate
        Scene.Run(2f);
        // The block rising from 0.5 to 3.5 means the plate moves its target up by 3.
        Assert.Equal(3.5f, block.transform.position.y, 2);               // moved by its offset
        Assert.Equal(-0.55f, model.localPosition.y, 2);                  // sank 0.1 below its rest at -0.45
        var color = model.GetComponent<Renderer>().material.GetColor("_BaseColor");
        Assert.True(color.g > 0.9f && color.r < 0.1f, $"plate colour {color}");
        Assert.Contains("pressSound", Played(Audio(plate)));

        Scene.Run(1f, KeyCode.W);                                        // off again
        Scene.Run(2f);
        Assert.Equal(0.5f, block.transform.position.y, 2);
        Assert.Contains("releaseSound", Played(Audio(plate)));

        // A 10 kg cube with a half-height of 0.4 is dropped onto the plate. Its centre settling
        // between 0.39 and 0.42 and the block going back to 3.5 show that a body alone, without
        // the player, holds the plate down.
        var weight = Level.Box("Weight", new Vector3(0, 1.5f, 0), Vector3.one * 0.8f);
        weight.AddComponent<Rigidbody>().mass = 10f;
        Scene.Run(2.5f);
        Assert.InRange(weight.transform.position.y, 0.39f, 0.42f);
        Assert.Equal(3.5f, block.transform.position.y, 2);
    }

    [Fact]
    public void W2_TheHingedDoorSwingsWithinItsLimitsCreaksSlamsAndSpringsShut()
    {
        PhysicsDoor door = null;
        var player = Spawn(new Vector3(0.3f, 0, 6), () => door = Level.Door(new Vector3(0, 0, 3)));
        player.transform.rotation = Quaternion.Euler(0, 180, 0);        // facing the door
        var hinge = door.GetComponent<HingeJoint>();
        // The anchor at x -0.5 hinges the door on one edge, and the upper limit lets it swing to
        // 90 degrees.
        Assert.Equal(new Vector3(-0.5f, 0, 0), hinge.anchor);
        Assert.Equal(90f, hinge.limits.max);
        var creak = Audio(door);
        float loudest = 0f, widest = 0f;
        // The callback samples every frame while W is held for 1.5 s. It keeps the peak creak
        // volume, which shows the creak was heard, and the widest angle, which shows the limit was
        // never passed even briefly.
        Scene.Frames(1.5f, () => { loudest = Mathf.Max(loudest, creak.volume); widest = Mathf.Max(widest, hinge.angle); }, KeyCode.W);
        Assert.InRange(hinge.angle, 20f, 90f);
        Assert.True(widest <= 90f);
        Assert.True(loudest > 0.05f, $"creak {loudest}");

        // Moving the player to z 10 takes it well clear of the door at z 3. Over the next 3 s the
        // angle must fall by more than 10 degrees on its own.
        player.transform.position = new Vector3(0, 0, 10);
        float open = hinge.angle;
        Scene.Run(3f);
        Assert.True(hinge.angle < open - 10f, $"spring closed from {open} to {hinge.angle}");

        // A crate launched at -10 along z from z 6 reaches the door at z 3 within the 0.5 s run.
        // The slam is recorded on the child ImpactAudio source, not on the creak source.
        var crate = Level.Box("Crate", new Vector3(0.3f, 1f, 6), Vector3.one * 0.5f).AddComponent<Rigidbody>();
        crate.linearVelocity = new Vector3(0, 0, -10);
        Scene.Run(0.5f);
        Assert.Contains("slamSound", Played(door.transform.Find("ImpactAudio").GetComponent<AudioSource>()));
    }

    [Fact]
    public void W3_TheRightKeyUnlocksDoorAndChestAWrongOneIsRefused()
    {
        PhysicsDoor door = null; TreasureChest chest = null; LockSystem lockSystem = null;
        Spawn(new Vector3(0, 0, -5), () =>
        {
            door = Level.Door(new Vector3(4, 0, 3));
            chest = Level.Chest(new Vector3(-4, 0.4f, 3));
            // The lock sits between the door and the chest and accepts only the red key.
            lockSystem = Level.Lock(new Vector3(0, 1, 3), door, chest, KeyItem.KeyColor.Red);
        });
        // While locked, the door component is disabled and its body is kinematic, and the chest's
        // private isLocked flag is set.
        Assert.False(door.enabled);
        Assert.True(door.GetComponent<Rigidbody>().isKinematic);
        Assert.True((bool)chest.Get("isLocked"));
        int unlocked = 0;
        lockSystem.OnUnlocked.AddListener(() => unlocked++);

        // A blue key dropped onto the lock is refused with failSound, and the door stays
        // kinematic.
        var blue = Level.Key(new Vector3(0, 2, 3), KeyItem.KeyColor.Blue);
        Scene.Run(0.6f);
        Assert.Contains("failSound", Played(Audio(lockSystem)));
        Assert.True(lockSystem != null && door.GetComponent<Rigidbody>().isKinematic);

        var red = Level.Key(new Vector3(0, 2, 3), KeyItem.KeyColor.Red);
        var block = new MaterialPropertyBlock();
        red.GetComponent<Renderer>().GetPropertyBlock(block);
        Scene.Run(0.1f);
        // After 0.1 s on the lock, the red key's renderer carries red in its property block under
        // _Color.
        red.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(Color.red, block.GetColor("_Color"));
        Scene.Run(0.6f);
        // After 0.6 s more, OnUnlocked has fired exactly once and the key is gone. Unity's
        // overloaded == makes a destroyed object compare equal to null.
        Assert.Equal(1, unlocked);
        Assert.True(red == null && lockSystem != null && Audio(lockSystem).isPlaying);   // the lock stays while its success sound plays
        Assert.Equal("successSound", Played(Audio(lockSystem)).Last());
        Scene.Run(0.3f);
        // A further 0.3 s removes the lock once its success sound has finished. The door is then
        // enabled and dynamic, and the chest is unlocked.
        Assert.True(lockSystem == null);
        Assert.True(door.enabled && !door.GetComponent<Rigidbody>().isKinematic);
        Assert.False((bool)chest.Get("isLocked"));
    }

    [Fact]
    public void W4_AnOpenedChestHopsSwapsItsModelSpillsLootAndGoes()
    {
        TreasureChest chest = null;
        Spawn(new Vector3(0, 0, -3), () => chest = Level.Chest(new Vector3(0, 0.4f, 0)));
        // The chest is opened with the player's spawn point as the argument, and openSound plays
        // at once.
        chest.OpenChest(new Vector3(0, 0, -3));
        Assert.Contains("openSound", Played(Audio(chest)));
        Scene.Run(0.1f);
        // The chest starts at y 0.4, so being above 0.45 after 0.1 s shows it has hopped.
        Assert.True(chest.transform.position.y > 0.45f, "it hops");
        Scene.Run(0.1f);
        Assert.NotNull(GameObject.Find("Opened Chest(Clone)"));
        // Exactly one pickup appears, either health or stamina.
        Assert.True(Object.FindObjectsByType<HealthPickup>(FindObjectsSortMode.None).Length + Object.FindObjectsByType<StaminaPickup>(FindObjectsSortMode.None).Length == 1);
        Assert.False(chest.GetComponent<Renderer>().enabled);
        // The hidden original is destroyed within 3 s of opening.
        Scene.Run(3f);
        Assert.True(chest == null);
    }

    [Fact]
    public void W5_ThePlayerIsFadedOutMovedToTheExitAndFadedInAndABodyIsThrownBack()
    {
        TeleportZone zone = null;
        // The zone at (0,1,4) sends the player to (10,0,10), and Level.Hud supplies the overlay
        // found by the name Fader.
        var player = Spawn(Vector3.zero, () => { Level.Hud(); zone = Level.Teleport(new Vector3(0, 1, 4), new Vector3(10, 0, 10)); });
        zone.exitRotation = new Vector3(0, 90, 0);
        var overlay = GameObject.Find("Fader").GetComponent<UnityEngine.UI.Image>();
        // Walking for 0.8 s enters the zone and hands the player to external control. 0.6 s later
        // the overlay is fully dark.
        Scene.Run(0.8f, KeyCode.W);
        Assert.True(player.IsExternalControl);
        Scene.Run(0.6f);
        Assert.Equal(1f, overlay.color.a, 1);                            // dark
        Scene.Run(1f);
        // After 1 more second the player is at the exit, turned to the 90 degree yaw set on
        // exitRotation, and has control again. 0.6 s later the overlay has cleared.
        Assert.True((player.transform.position - new Vector3(10, 0, 10)).magnitude < 0.01f);
        Assert.Equal(90f, player.transform.eulerAngles.y, 0);
        Assert.False(player.IsExternalControl);
        Scene.Run(0.6f);
        Assert.Equal(0f, overlay.color.a, 1);

        // A crate dropped into the zone from y 3 passes if it is still above 2 or moving upward
        // after 0.6 s. The zone also plays rejectSound.
        var crate = Level.Box("Crate", new Vector3(0, 3, 4), Vector3.one * 0.5f).AddComponent<Rigidbody>();
        Scene.Run(0.6f);
        Assert.True(crate.position.y > 2f || crate.linearVelocity.y > 0f, "thrown back up");
        Assert.Contains("rejectSound", Played(Audio(zone)));
    }

    [Fact]
    public void W7_TheHintShowsAfterItsDelayAndIsDismissedOrSkipped()
    {
        HintTriggerZone zone = null;
        Spawn(Vector3.zero, () => { Level.Hud(); zone = Level.Hint(new Vector3(0, 1, 4)); });
        var group = (CanvasGroup)zone.Get("hintCanvasGroup");
        var image = (UnityEngine.UI.Image)zone.Get("hintImage");
        // The close message is set before the hint appears and later shows in closeHintText.
        zone.SetCloseMessage("ENTER - OK");
        Assert.False(image.gameObject.activeInHierarchy);                // hidden with its group
        // Walking 0.5 s reaches the zone, and the following 1.2 s covers the show delay and the
        // fade to full alpha.
        Scene.Run(0.5f, KeyCode.W);
        Scene.Run(1.2f);
        Assert.True(image.gameObject.activeInHierarchy && group.alpha == 1f);
        Assert.Same(zone.Get("hintSprite"), image.sprite);
        Assert.Equal("ENTER - OK", ((TMPro.TextMeshProUGUI)zone.Get("closeHintText")).text);
        Assert.True(((TMPro.TextMeshProUGUI)zone.Get("skipAllHintsText")).gameObject.activeSelf);

        // Return dismisses the hint. With default settings the zone is then destroyed.
        Scene.Tap(KeyCode.Return);
        Scene.Run(0.5f);
        Assert.False(group.gameObject.activeSelf || image.gameObject.activeInHierarchy);
        Assert.True(zone == null);                                       // removed after dismissal

        // Each Spawn loads a fresh scene. The Hints object is found before the skip so its removal
        // can be checked afterwards.
        Spawn(Vector3.zero, () => { Level.Hud(); zone = Level.Hint(new Vector3(0, 1, 4)); });
        var hints = GameObject.Find("Hints");
        zone.ForceShow();
        Scene.Run(1.2f);
        Scene.Tap(KeyCode.Alpha0);
        Assert.True(hints == null);                                      // 0 skips all hints

        Spawn(Vector3.zero, () => { Level.Hud(); zone = Level.Hint(new Vector3(0, 1, 4)); });
        // With hideOnExit on and destroyAfterDismiss off, the zone survives, and walking on
        // through it hides the hint.
        zone.Set("hideOnExit", true).Set("destroyAfterDismiss", false);
        group = (CanvasGroup)zone.Get("hintCanvasGroup");
        Scene.Run(0.5f, KeyCode.W);
        Scene.Run(1f);
        Assert.True(group.gameObject.activeSelf);
        Scene.Run(1.2f, KeyCode.W);                                      // out the far side
        Scene.Run(0.5f);
        Assert.False(group.gameObject.activeSelf);
        var sprite = Level.Art("other");
        // The new sprite and its 200 by 100 size are applied to the image on the next show.
        zone.SetSprite(sprite, new Vector2(200, 100));
        zone.ForceShow();
        Scene.Run(1f);
        Assert.Same(sprite, ((UnityEngine.UI.Image)zone.Get("hintImage")).sprite);
        Assert.Equal(new Vector2(200, 100), ((RectTransform)((UnityEngine.UI.Image)zone.Get("hintImage")).transform).sizeDelta);
        zone.ForceHide();
        Scene.Run(0.5f);
        Assert.False(group.gameObject.activeSelf);
    }

    [Fact]
    public void W8_AFastBodyLosesItsSpeedIntoAWallInsteadOfPassingIt()
    {
        AntiTunneling crate = null;
        // The crate starts at z 0, facing a wall at z 4 that is 0.1 thick, 4 wide and 3 tall.
        Spawn(new Vector3(0, 0, -10), () => { crate = Level.Crate(new Vector3(0, 0.5f, 0)); Level.Wall(new Vector3(0, 1.5f, 4), new Vector3(4, 3, 0.1f)); });
        var rb = crate.GetComponent<Rigidbody>();
        Assert.Equal(RigidbodyConstraints.FreezeRotation, rb.constraints);
        // 40 units per second toward the wall must be capped to at most 25 (0.01 tolerance) within
        // 0.1 s. After 1 s the crate must rest on the ground short of the wall.
        rb.linearVelocity = new Vector3(0, 0, 40);
        Scene.Run(0.1f);
        Assert.True(rb.linearVelocity.magnitude <= 25.01f);               // capped
        Scene.Run(1f);
        Assert.True(crate.transform.position.z < 3.5f, $"stopped at {crate.transform.position}");
        Assert.True(crate.IsGrounded);
        Assert.True(rb.linearVelocity.magnitude < 0.5f);
    }
}

public class WorldRuleTests
{
    /// <summary>
    /// Loads the floor, the player and the extra objects in one scene, then runs 0.6 s. Tests that
    /// need the player fetch it with Scene.Find.
    /// </summary>
    static void Load(System.Action build, Vector3 player)
    {
        Scene.Load(() => { Level.Floor(); Level.Player(player); build(); });
        Scene.Run(0.6f);
    }

    [Fact]
    public void TooLittleMassLeavesThePlateUpAndItReleasesAfterItsDelay()
    {
        PressurePlateOneScript plate = null;
        // The plate has no linked block. A 2 kg body alone leaves it up.
        Load(() => plate = Level.Plate(Vector3.zero), new Vector3(0, 0, -5));
        var light = Level.Box("Light", new Vector3(0, 1, 0), Vector3.one * 0.5f);
        light.AddComponent<Rigidbody>().mass = 2f;
        Scene.Run(1f);
        Assert.False((bool)plate.Get("isPressed"));

        var heavy = Level.Box("Heavy", new Vector3(0.5f, 1, 0.5f), Vector3.one * 0.5f);
        heavy.AddComponent<Rigidbody>().mass = 4f;                        // 2 + 4 kg together pass 5 kg
        Scene.Run(1f);
        Assert.True((bool)plate.Get("isPressed"));
        // Removing the 4 kg body leaves 2 kg. The plate is still pressed 0.1 s later and released
        // by 0.4 s, so its release delay falls between the two.
        Object.Destroy(heavy);
        Scene.Run(0.1f);
        Assert.True((bool)plate.Get("isPressed"));                        // the release delay
        Scene.Run(0.3f);
        Assert.False((bool)plate.Get("isPressed"));
    }

    [Fact]
    public void ALockedChestDoesNotOpenAndAnOpenOneDoesNotOpenTwice()
    {
        TreasureChest chest = null;
        Load(() => chest = Level.Chest(new Vector3(0, 0.4f, 0)), new Vector3(0, 0, -3));
        // A locked chest only plays lockedSound and spawns no opened model.
        chest.SetLocked(true);
        chest.OpenChest(Vector3.zero);
        Scene.Run(0.3f);
        Assert.Equal(new[] { "lockedSound" }, chest.GetComponent<AudioSource>().oneShots.Select(s => s.clip.name));
        Assert.Null(GameObject.Find("Opened Chest(Clone)"));

        chest.SetLocked(false);
        // Two calls in one frame and a third 0.3 s later still yield one opened model and one
        // openSound.
        chest.OpenChest(Vector3.zero);
        chest.OpenChest(Vector3.zero);
        Scene.Run(0.3f);
        chest.OpenChest(Vector3.zero);
        Assert.Single(Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None), r => r.name == "Opened Chest(Clone)");
        Assert.Single(chest.GetComponent<AudioSource>().oneShots, s => s.clip.name == "openSound");
    }

    [Fact]
    public void ASecondEntryWhileTeleportingIsIgnoredAndAKinematicBodyIsNotThrown()
    {
        TeleportZone zone = null;
        Load(() => zone = Level.Teleport(new Vector3(0, 1, 4), new Vector3(10, 0, 10)), Vector3.zero);
        var player = Scene.Find<PlayerController>();
        Scene.Run(0.8f, KeyCode.W);
        // While isTeleporting is set, leaving and re-entering the zone neither restarts the
        // sequence nor plays a second teleportSound.
        Assert.True((bool)zone.Get("isTeleporting"));
        player.transform.position = new Vector3(0, 0, 0);                 // out and straight back in
        Scene.Run(0.2f);
        player.transform.position = new Vector3(0, 0, 4);
        Scene.Run(1.4f);
        Assert.True((player.transform.position - new Vector3(10, 0, 10)).magnitude < 0.01f);
        Assert.Single(zone.GetComponent<AudioSource>().oneShots, s => s.clip.name == "teleportSound");

        // A kinematic body in the zone stays at y 1 to three decimals and triggers no rejectSound.
        var body = Level.Box("Kinematic", new Vector3(0, 1, 4), Vector3.one * 0.5f).AddComponent<Rigidbody>();
        body.isKinematic = true;
        Scene.Run(0.5f);
        Assert.Equal(1f, body.position.y, 3);
        Assert.DoesNotContain(zone.GetComponent<AudioSource>().oneShots, s => s.clip.name == "rejectSound");
    }

    [Fact]
    public void AHintShowsOnceAndOnlyOneHintShowsAtATime()
    {
        HintTriggerZone first = null, second = null;
        // The zones are 20 units apart, so walking forward reaches only the first. The first is
        // kept after dismissal so it can be re-entered.
        Load(() => { Level.Hud(); first = Level.Hint(new Vector3(0, 1, 4)); second = Level.Hint(new Vector3(20, 1, 4)); }, Vector3.zero);
        first.Set("destroyAfterDismiss", false);
        var group = (CanvasGroup)first.Get("hintCanvasGroup");
        Scene.Run(0.5f, KeyCode.W);
        Scene.Run(1f);
        Assert.True((bool)first.Get("isShowing"));
        // Forcing the second hint cuts the first off within 0.1 s.
        second.ForceShow();
        Scene.Run(0.1f);
        Assert.False((bool)first.Get("isShowing"));                      // cut off at once
        second.ForceHide();
        Scene.Run(0.5f);

        // Walking back out and in again does not show the first hint a second time.
        Scene.Run(1f, KeyCode.S);                                        // out and back in
        Scene.Run(1f, KeyCode.W);
        Scene.Run(1f);
        Assert.False((bool)first.Get("isShowing"));
    }
}
