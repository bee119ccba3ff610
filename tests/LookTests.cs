/*
 * Checks the game's presentation in full scenes: the player's sound effects and loops, the HUD
 * bars, vignettes, sway and crosshair, the pause menu, the pooled retro audio manager with its
 * loudness normalisation, ambience, the torch, the billboard, the post-processing preset, and the
 * UVs generated for the door and building meshes. Each test loads a scene through `Spawn`,
 * optionally adding the decor scene, then drives input and time. It inspects audio sources, UI
 * images and private fields read by name. `Clip` builds test clips of a known loudness, so the
 * audio manager's volume choices can be predicted.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

public class LookTests
{
    /// <summary>
    /// Unlike the combat tests, this also loads the managers, which the audio, stealth and pause
    /// checks depend on.
    /// </summary>
    static PlayerController Spawn(System.Action more = null)
    {
        PlayerController player = null;
        Scene.Load(() => { Level.Floor(); player = Level.Player(Vector3.zero); Level.Hud(); Level.Managers(); more?.Invoke(); });
        Scene.Run(0.6f);
        return player;
    }

    /// <summary>
    /// `Pool` returns every audio source under the retro audio manager. `Playing` lists the clips
    /// currently playing, with any trailing variant digit removed so that "jumpClips1" and
    /// "jumpClips2" both read as "jumpClips".
    /// </summary>
    static AudioSource[] Pool() => RetroAudioManager.Instance.GetComponentsInChildren<AudioSource>();
    static IEnumerable<string> Playing() => Pool().Where(s => s.isPlaying && s.clip != null).Select(s => s.clip.name.TrimEnd('1', '2'));

    /// <summary>A clip whose samples are a square wave of the given height.</summary>
    static AudioClip Clip(string name, float amplitude)
    {
        var clip = Level.Clip(name, 1f);
        var data = new float[clip.samples];
        // The sign flips every 50 samples while the peak stays at the given amplitude, so the
        // clip's measured loudness depends only on `amplitude`.
        for (int i = 0; i < data.Length; i++) data[i] = (i / 50) % 2 == 0 ? amplitude : -amplitude;
        clip.SetData(data, 0);
        return clip;
    }

    [Fact]
    public void V1_ThePlayersEventsPlayTheirSoundsAndLoops()
    {
        var player = Spawn();
        Scene.Run(0.2f, KeyCode.W);
        // One frame with Space after 0.2 s of walking makes the player jump.
        Scene.Run(1f / 60f, KeyCode.W, KeyCode.Space);
        Assert.Contains("jumpClips", Playing());
        var heard = new HashSet<string>();
        // Gathers sounds from every frame for a second, since landing and footstep clips may be
        // too short to catch on any single frame.
        Scene.Frames(1f, () => heard.UnionWith(Playing()), KeyCode.W);
        Assert.Contains("landClips", heard);
        Assert.Contains("footstepClips", heard);
        player.TakeDamage(10f);
        Assert.Contains("damageClips", Playing());
        player.Heal(5f);
        Assert.Contains("healClip", Playing());
        Scene.Tap(KeyCode.X);
        Assert.Contains("combatModeEnterClip", Playing());
        Scene.Tap(KeyCode.X);

        // Holding Space for 1.5 s charges a leap, and the charge loop's pitch rises above 1.45.
        Scene.Run(1.5f, KeyCode.Space);
        var charge = player.transform.Find("ChargeAudio").GetComponent<AudioSource>();
        Assert.True(charge.isPlaying && charge.pitch > 1.45f);              // the pitch follows the charge
        // Releasing Space on the next frame launches the leap, which plays its clip and stops the
        // charge loop.
        Scene.Run(1f / 60f);
        Assert.Contains("leapClips", Playing());
        Assert.False(charge.isPlaying);

        player.ApplySlow(1f, 0.5f);
        Assert.True(player.transform.Find("PoisonAudio").GetComponent<AudioSource>().volume > 0f);
        // Waits for the one-second slow to run out before crouching.
        Scene.Run(1.2f);
        Scene.Run(0.1f, KeyCode.C);
        Assert.Contains("crouchDownClip", Playing());
        // 500 damage is more than the player's health, so the player dies.
        player.TakeDamage(500f);
        Assert.Contains("deathClips", Playing());
    }

    [Fact]
    public void V2_TheHealthBarFollowsHealthAndFlashesGreenRedAndBlue()
    {
        var player = Spawn();
        var health = Scene.Find<HealthUI>();
        var fill = (Image)health.Get("fillImage");
        var flash = (Image)health.Get("vignetteImage");
        player.TakeDamage(40f);
        Scene.Run(1f / 60f);
        // The 40 damage takes health from 100 to 60. The vignette flashes red at 0.6 alpha right
        // away, and the bar eases down to 0.6 within a second.
        Scene.Near(new Color(1, 0, 0, 0.6f), flash.color, 0.06f);
        Scene.Run(1f);
        Assert.Equal(0.6f, fill.fillAmount, 2);
        player.Heal(10f);
        Scene.Run(1f / 60f);
        Assert.True(flash.color.g > 0.9f && flash.color.r < 0.1f);          // green on heal
        player.RestoreStamina(1f);
        Scene.Run(1f / 60f);
        Assert.True(flash.color.b > 0.9f && flash.color.g < 0.6f);          // blue on stamina
    }

    [Fact]
    public void V3_TheStaminaBarFollowsStaminaAndThePipsShowTheCharges()
    {
        var player = Spawn();
        var stamina = Scene.Find<StaminaUI>();
        var bar = (Image)stamina.Get("staminaFillImage");
        // Three seconds of sprinting drain stamina, and the bar has to track the normalised value.
        Scene.Run(3f, KeyCode.W, KeyCode.LeftShift);
        Assert.Equal(player.StaminaNormalized, bar.fillAmount, 1);
        Scene.Run(0.5f, KeyCode.Space);
        Scene.Run(1.5f);
        var pips = (List<Image>)stamina.Get("leapChargeFills");
        // After the leap, the pip at index 3 is full while the pip at index 4 has only just begun
        // to refill.
        Assert.Equal(1f, pips[3].fillAmount, 2);
        Assert.True(pips[4].fillAmount < 0.2f);                              // the one filling again
    }

    [Fact]
    public void V4_SpeedLinesShowWhileRunning()
    {
        Spawn();
        var lines = Scene.Find<SpeedEffectUI>().GetComponent<CanvasGroup>();
        Assert.Equal(0f, lines.alpha);
        Scene.Run(1f, KeyCode.W, KeyCode.LeftShift);
        // The speed lines fade in while sprinting and fade out within a second of stopping.
        Assert.True(lines.alpha > 0.2f);
        Scene.Run(1f);
        Assert.True(lines.alpha < 0.01f);
    }

    [Fact]
    public void V5_TheSlimeShowsWhileSlowed()
    {
        var player = Spawn();
        var slime = (Image)Scene.Find<SlowUI>().Get("slimeVignette");
        // A two-second slow shows the slime vignette, which has faded again 4.5 s later.
        player.ApplySlow(2f, 0.5f);
        Scene.Run(1.5f);
        Assert.True(slime.color.a > 0.6f);
        Scene.Run(3f);
        Assert.True(slime.color.a < 0.05f);
    }

    [Fact]
    public void V6_TheHudSwaysAgainstTurnsAndSquashesOnLanding()
    {
        var player = Spawn();
        var sway = (RectTransform)Scene.Find<UIInertia>().transform;
        var health = Scene.Find<HealthUI>().transform;                        // a panel the sway carries
        var rest = health.position;
        // Turning right pushes the HUD left by more than 5 units, and it settles back to within 2
        // units in 3 s.
        Scene.Run(0.2f, new Vector2(20, 0));                                  // turning right
        Assert.True(health.position.x < rest.x - 5f, $"health {health.position}");
        Scene.Run(3f);
        Assert.InRange(health.position.x, rest.x - 2f, rest.x + 2f);
        // Landing from the jump squashes the sway root's vertical scale below 0.95 for a moment.
        Scene.Tap(KeyCode.Space);
        float smallest = 1f;
        Scene.Frames(1.5f, () => smallest = Mathf.Min(smallest, sway.localScale.y));
        Assert.True(smallest < 0.95f, $"squash {smallest}");

        float Sway(float fps)                                                 // the same turn speed at another frame rate
        {
            Spawn();
            // A mouse delta of 1200/fps per frame keeps the turn rate at 1200 per second: 40 a
            // frame at 30 fps and 10 a frame at 120 fps.
            Input.Hold(new KeyCode[0], new Vector2(1200f / fps, 0));
            Engine.Run(0.2f, fps);
            return ((Vector2)Scene.Find<UIInertia>().Get("targetPosition")).x;
        }
        float slow = Sway(30f), fast = Sway(120f);
        // The sway target must come out within 10% at both frame rates.
        Assert.InRange(slow / fast, 0.9f, 1.1f);
    }

    [Fact]
    public void V7_TheCrosshairShowsTheRopeWhileSwingingAndThePickupIcon()
    {
        // The health pickup is made kinematic so it stays 4 m ahead of the player, and a grapple
        // surface is placed above and beyond it.
        var player = Spawn(() => { Level.Pickup<HealthPickup>(new Vector3(0, 0.8f, 4)).GetComponent<Rigidbody>().isKinematic = true; Level.GrappleSurface(new Vector3(0, 8, 6)); });
        var cursor = Scene.Find<CursorSystem>();
        Scene.Run(0.1f);
        Assert.True(cursor.IsHoveringPickup && cursor.IsVisible);
        // Looking up for 25 frames moves the aim off the pickup, and the crosshair hides.
        Scene.Run(25f / 60f, new Vector2(0, 10));
        Assert.False(cursor.IsVisible);
        // F fires the rope at the surface, and the crosshair switches to the rope texture.
        Scene.Tap(KeyCode.F);
        Scene.Run(0.2f);
        Assert.True(cursor.IsOnRope);
        Assert.Same(cursor.Get("ropeTexture"), cursor.Get("activeTexture"));
    }

    [Fact]
    public void V8_EscapePausesAndTheMenuResumesRestartsLeavesAndQuits()
    {
        var player = Spawn();
        var pause = Scene.Find<PauseMenu>();
        var menu = (GameObject)pause.Get("pauseMenuUI");
        Scene.Tap(KeyCode.Escape);
        // Pausing sets the time scale to 0 and frees the cursor, so holding W no longer moves the
        // player.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(menu.activeSelf && Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        var at = player.transform.position;
        Scene.Run(0.5f, KeyCode.W);
        Assert.Equal(at, player.transform.position);

        pause.ResumeGame();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(menu.activeSelf || Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // Restarting reloads the scene, so a new `PlayerController` instance takes the old one's
        // place.
        pause.RestartLevel();
        Scene.Run(1f / 60f);
        Assert.NotSame(player, Scene.Find<PlayerController>());
        var logs = new List<string>();
        // Log output is captured for the main-menu call and restored in `finally`, so later tests
        // print normally even if the call throws.
        Debug.Output = logs.Add;
        try { Scene.Find<PauseMenu>().LoadMainMenu(); }
        finally { Debug.Output = System.Console.WriteLine; }
        // `LoadMainMenu` logs an error that names MainMenu.
        Assert.Contains(logs, l => l.StartsWith("Error:") && l.Contains("MainMenu"));
        Scene.Find<PauseMenu>().QuitGame();
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void V9_RetroAudioPlaysOnThePoolWithNormalisedLoudnessAndRandomPitch()
    {
        Spawn();
        var audio = RetroAudioManager.Instance;
        var loud = Clip("loud", 1f);
        audio.PlayRetro(loud, 0.5f);
        var source = Pool().First(s => s.clip == loud);
        Assert.True(source.isPlaying && source.spatialBlend == 0f);
        Assert.InRange(source.volume, 0.5f * 0.76f - 0.051f, 0.5f * 0.76f + 0.051f);   // gain Lerp(1, 0.7, 0.8)
        // Each play gets a random pitch between 0.85 and 1.15.
        Assert.InRange(source.pitch, 0.85f, 1.15f);

        audio.PlayRetroAtPosition(loud, new Vector3(3, 1, 2), 0.5f);
        // The positional play uses a second pool source, placed at the given point and made fully
        // 3D.
        var placed = Pool().Last(s => s.clip == loud);
        Assert.Equal(new Vector3(3, 1, 2), placed.transform.position);
        Assert.Equal(1f, placed.spatialBlend);

        var a = Clip("a", 0.5f); var b = Clip("b", 0.5f);
        // Pre-caching fills the loudness cache for both clips before either one is played.
        audio.PreCacheClips(new[] { a, b });
        var cache = (System.Collections.IDictionary)audio.Get("normalizedVolumeCache");
        Assert.True(cache.Contains(a) && cache.Contains(b));
        audio.PlayRetroRandom(new[] { a, b });
        Assert.Contains(Pool(), s => s.isPlaying && (s.clip == a || s.clip == b));
    }

    [Fact]
    public void V10_TheAmbienceLoopsWandersAndPlaysOneShots()
    {
        // Adds the decor set, which supplies the ambience, emitter, torch, billboard, door and
        // building used by the tests that follow.
        Spawn(() => Level.Decor(null));
        var ambience = Scene.Find<DynamicAmbience>();
        var bg = ambience.GetComponent<AudioSource>();
        Assert.True(bg.isPlaying && bg.loop);
        var wander = GameObject.Find("Ambience_Wind_3D");
        var start = wander.transform.position;
        Scene.Run(15f);
        // Over 15 s the wandering wind source moves more than half a metre, and the random source
        // plays at least one one-shot.
        Assert.True(Vector3.Distance(start, wander.transform.position) > 0.5f);
        Assert.NotEmpty(GameObject.Find("Ambience_Random_3D").GetComponent<AudioSource>().oneShots);
    }

    [Fact]
    public void V11_TheEmitterLoopsAtItsOffset()
    {
        Spawn(() => Level.Decor(null));
        var emitter = Scene.Find<SimpleAudioEmitter>().transform.Find("Audio_Point").GetComponent<AudioSource>();
        Assert.True(emitter.isPlaying && emitter.loop && emitter.spatialBlend == 1f);
        Assert.Equal("clip", emitter.clip.name);
        Assert.Equal(emitter.transform.parent.position, emitter.transform.position);   // offset zero
    }

    [Fact]
    public void V12_TheTorchFlickersNearAndRestsFar()
    {
        var player = Spawn(() => Level.Decor(null));
        var light = GameObject.Find("Torch").GetComponent<Light>();
        var seen = new HashSet<float>();
        // Rounds the intensity to tenths each frame. More than three distinct values in a second
        // means the torch is flickering.
        Scene.Frames(1f, () => seen.Add(Mathf.Round(light.intensity * 10f)));
        Assert.True(seen.Count > 3);
        Assert.InRange(light.intensity, 12f * 0.85f - 0.5f, 12f * 1.25f + 0.5f);
        // 35 m away the player is too far, and the torch rests at its base intensity of 12.
        player.transform.position = new Vector3(0, 0, -35);
        Scene.Run(0.1f);
        Assert.Equal(12f, light.intensity);                                 // rests at its base
    }

    [Fact]
    public void V13_TheBillboardTurnsToTheCameraAboutYOnly()
    {
        var player = Spawn(() => Level.Decor(null));
        player.transform.position = new Vector3(5, 0, 2);
        Scene.Run(0.1f);
        var billboard = GameObject.Find("Billboard").transform;
        var toCamera = Camera.main.transform.position - billboard.position;
        // Only the horizontal direction to the camera counts, and the billboard must not tilt
        // about x.
        toCamera.y = 0;
        Assert.True(Vector3.Angle(billboard.forward, toCamera) < 1f);
        Assert.Equal(0f, billboard.eulerAngles.x, 2);
    }

    [Fact]
    public void V14_TheAtmosphereVolumeGetsThePresetAndSwitches()
    {
        Spawn();
        var atmosphere = Scene.Find<HorrorAtmosphereURP>();
        var volume = Scene.Find<Volume>();
        Assert.True(volume.isGlobal);
        Assert.True(volume.profile.TryGet(out Vignette vignette));
        Assert.True(volume.profile.TryGet(out ColorAdjustments colour));
        Assert.True(vignette.intensity.overrideState);
        // The default preset sets the vignette to 0.45 and the saturation to -25.
        Assert.Equal(0.45f, vignette.intensity.value);
        Assert.Equal(-25f, colour.saturation.value);
        // Switching to Nightmare changes the vignette and sets the post exposure to -0.8.
        atmosphere.ApplyPreset(HorrorAtmosphereURP.HorrorPreset.Nightmare);
        Assert.NotEqual(0.45f, vignette.intensity.value);
        Assert.Equal(-0.8f, colour.postExposure.value);
    }

    [Fact]
    public void V15_TheDoorMeshGetsUVsFittedToItsFaces()
    {
        Spawn(() => Level.Decor(null));
        var filter = GameObject.Find("Door Mesh").GetComponent<MeshFilter>();
        var door = filter.sharedMesh;
        Assert.Equal("Cube_DoorInstance", door.name);
        var aligner = filter.GetComponent<DoorTextureAligner>();
        aligner.enabled = false;
        aligner.enabled = true;
        // Turning the aligner off and on again keeps the same mesh copy, named
        // "Cube_DoorInstance".
        Assert.Same(door, filter.sharedMesh);                                 // re-enabled: the same copy, not a new one
        var uv = door.uv; var n = door.normals; var v = door.vertices;
        for (int i = 0; i < v.Length; i++)
        {
            Assert.InRange(uv[i].x, 0f, 1f);
            // The cube's vertices span -0.5 to 0.5, so adding 0.5 maps height onto 0 to 1.
            Assert.Equal(v[i].y + 0.5f, uv[i].y, 3);
            if (n[i].z > 0.5f) Assert.Equal(v[i].x + 0.5f, uv[i].x, 3);      // the face: left to right
            if (n[i].z < -0.5f) Assert.Equal(0.5f - v[i].x, uv[i].x, 3);     // the back: mirrored
        }
    }

    [Fact]
    public void V16_TheBuildingGetsWallAndRoofSubmeshesWithWorldScaleTiling()
    {
        Spawn(() => Level.Decor(null));
        var building = GameObject.Find("Building");
        var mesh = building.GetComponent<MeshFilter>().sharedMesh;
        var renderer = building.GetComponent<MeshRenderer>();
        Assert.Equal(renderer.sharedMaterials.Length, mesh.subMeshCount);
        Assert.True(mesh.subMeshCount >= 2);
        // The last submesh holds the roof, and every roof vertex faces up or down.
        var roof = mesh.GetTriangles(mesh.subMeshCount - 1);
        Assert.All(roof, t => Assert.True(Mathf.Abs(mesh.normals[t].y) > 0.5f));
        void Tiled(float scale)
        {
            var uvs = mesh.uv; var verts = mesh.vertices; var normals = mesh.normals;
            for (int i = 0; i < verts.Length; i++)
                if (normals[i].y > 0.5f) Assert.Equal(verts[i].x * 6f * scale, uvs[i].x, 2);   // world-scale tiling
        }
        Tiled(0.5f);
        // After the field is changed, one frame passes so the tiling can be rebuilt at scale 2.
        building.GetComponent<AdvancedBuildingTiling>().Set("globalScale", 2f);   // an inspector edit
        Scene.Run(1f / 60f);
        Tiled(2f);
    }

    [Fact]
    public void NormalisationGainStaysWithinItsBoundsAndIsCachedPerClip()
    {
        Spawn();
        var audio = RetroAudioManager.Instance;
        float Volume(AudioClip c) { audio.PlayRetro(c, 0.2f); return Pool().Last(x => x.clip == c).volume; }
        var quiet = Clip("quiet", 0.01f);
        // A very quiet clip gets its gain capped at 3, and blending gives Lerp(1, 3, 0.8) = 2.6.
        Assert.InRange(Volume(quiet), 0.2f * 2.6f - 0.051f, 0.2f * 2.6f + 0.051f);   // gain capped at 3, blended to 2.6
        var silent = Clip("silent", 0.0005f);
        Assert.InRange(Volume(silent), 0.1f, 0.251f);                                 // below the floor: gain 1
        // The quiet clip is refilled at full amplitude, but the gain measured the first time is
        // reused.
        var data = new float[quiet.samples];
        for (int i = 0; i < data.Length; i++) data[i] = 1f;
        quiet.SetData(data, 0);
        Assert.InRange(Volume(quiet), 0.2f * 2.6f - 0.051f, 0.2f * 2.6f + 0.051f);   // measured once per clip
    }

    [Fact]
    public void ThePoolReusesItsSourcesInTurn()
    {
        Spawn();
        var audio = RetroAudioManager.Instance;
        var pool = Pool();
        // Playing one clip more than the pool holds puts clip i on `pool[(start + i) % length]`,
        // so the last clip lands on the source the first one used.
        int start = (int)audio.Get("currentPoolIndex");
        var clips = Enumerable.Range(0, pool.Length + 1).Select(i => Clip("c" + i, 0.5f)).ToArray();
        foreach (var c in clips) audio.PlayRetro(c);
        Assert.Same(clips[pool.Length], pool[start].clip);                            // the oldest is cut off and reused
        Assert.Same(clips[1], pool[(start + 1) % pool.Length].clip);
    }

    [Fact]
    public void TheStaminaBarStepsFromBlueToYellowToRed()
    {
        var player = Spawn();
        var bar = (Image)Scene.Find<StaminaUI>().Get("staminaFillImage");
        Scene.Run(1f);
        // At full stamina the bar is blue. After spending 50 it turns yellow, and after spending
        // the rest it turns red.
        Scene.Near(new Color(0.2f, 0.7f, 1f, 1f), bar.color, 0.03f);
        player.ConsumeStamina(50f);
        Scene.Run(0.9f);
        Scene.Near(new Color(0.9f, 0.9f, 0.3f, 1f), bar.color, 0.05f);
        player.ConsumeStamina(50f);
        Scene.Run(0.9f);
        Scene.Near(new Color(1f, 0.2f, 0.2f, 1f), bar.color, 0.05f);
    }
}
