using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// The level, built in code as a scene would be: one small builder a kind of object, with the
/// inspector values and references a level designer would set. Art and sounds are blank
/// placeholders. The tests build their scenes from these same methods.
/// </summary>
public static class Level
{
    public static readonly Vector3 PlayerStart = new Vector3(0, 0, 0);

    /// <summary>Registers the whole level as scene 0, which PlayerDeathSystem and PauseMenu reload.</summary>
    public static void Register() => Engine.RegisterScene(0, "Level", Build);

    public static void Build()
    {
        Floor();
        Wall(new Vector3(0, 2, 30), new Vector3(60, 4, 1));
        Wall(new Vector3(12, 1.5f, 4), new Vector3(1, 3, 6));
        ClimbWall(new Vector3(-12, 0, 10));
        GrappleSurface(new Vector3(0, 10, 12));
        var player = Player(PlayerStart);
        Hud();
        Managers();
        Fly(new Vector3(20, 2, 20), new Vector3(20, 2, 20), new Vector3(26, 2, 20), new Vector3(26, 2, 26));
        var block = Block(new Vector3(12, 0.5f, -8));
        Plate(new Vector3(8, 0, -8), block.transform);
        var chest = Chest(new Vector3(-6, 0.4f, -14));
        var door = Door(new Vector3(-10, 0, -10));
        Lock(new Vector3(-8, 1, -12), door, chest, KeyItem.KeyColor.Red);
        Box("Key Pedestal", new Vector3(-8, 0.35f, -4), new Vector3(0.6f, 0.7f, 0.6f));
        Key(new Vector3(-8, 0.8f, -4), KeyItem.KeyColor.Red);
        Pickup<HealthPickup>(new Vector3(4, 0.25f, 3));
        Pickup<StaminaPickup>(new Vector3(5, 0.25f, 3));
        Pickup<LeapPickup>(new Vector3(6, 0.25f, 3));
        Crate(new Vector3(-3, 0.5f, 4));
        KillZone(new Vector3(20, 0.5f, -20));
        Teleport(new Vector3(-20, 1, -20), new Vector3(0, 0, 25));
        Hint(new Vector3(6, 1, 12));
        Decor(player.transform);
    }

    // ---------------- placeholders ----------------

    /// <summary>A silent clip of a short length.</summary>
    public static AudioClip Clip(string name, float seconds = 0.25f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    public static Sprite Art(string name) => Sprite.Create(new Texture2D(32, 32) { name = name }, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));

    /// <summary>
    /// Gives every empty art, sound and UI field of a component a blank placeholder named after the
    /// field: sprites, textures, clips, and child UI objects for images, groups, rects and texts.
    /// </summary>
    public static T Fill<T>(T c, int listSize = 5) where T : Component
    {
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                var v = f.GetValue(c); var ft = f.FieldType;
                if (ft == typeof(AudioClip[]) && (v == null || ((Array)v).Length == 0)) f.SetValue(c, new[] { Clip(f.Name + "1"), Clip(f.Name + "2") });
                else if (ft == typeof(List<Image>) && (v == null || ((List<Image>)v).Count == 0))
                {
                    var list = new List<Image>();
                    for (int i = 0; i < listSize; i++) list.Add(Ui<Image>(c.transform, f.Name + i));
                    f.SetValue(c, list);
                }
                else if (v != null && !(v is UnityEngine.Object o && !o)) continue;
                else if (ft == typeof(AudioClip)) f.SetValue(c, Clip(f.Name));
                else if (ft == typeof(Sprite)) f.SetValue(c, Art(f.Name));
                else if (ft == typeof(Texture2D)) f.SetValue(c, new Texture2D(32, 32) { name = f.Name });
                else if (ft == typeof(Image) || ft == typeof(CanvasGroup) || ft == typeof(TextMeshProUGUI) || ft == typeof(Text))
                    f.SetValue(c, Ui(c.transform, f.Name, ft));
                else if (ft == typeof(RectTransform)) f.SetValue(c, Ui<RectTransform>(c.transform, f.Name));
            }
        return c;
    }

    public static T Ui<T>(Transform parent, string name) where T : Component => (T)Ui(parent, name, typeof(T));

    static Component Ui(Transform parent, string name, Type type)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.layer = LayerMask.NameToLayer("UI");
        go.transform.SetParent(parent, false);
        return type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
    }

    // ---------------- geometry ----------------

    public static GameObject Box(string name, Vector3 center, Vector3 size, string layer = "Default")
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = center;
        go.transform.localScale = size;
        return go;
    }

    public static GameObject Floor() => Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(80, 1, 80));

    public static GameObject Wall(Vector3 center, Vector3 size) => Box("Wall", center, size);

    /// <summary>A climbable wall 6 m wide and 4 m tall whose 2 m deep top is a ledge to vault onto; its face looks to -z.</summary>
    public static ClimbableWall ClimbWall(Vector3 footOfFace)
    {
        var wall = Box("Climbable Wall", footOfFace + new Vector3(0, 2, 1), new Vector3(6, 4, 2), "ClimbableWall");
        return Fill(wall.AddComponent<ClimbableWall>());
    }

    /// <summary>A beam under the sky that the tongue can swing from.</summary>
    public static GameObject GrappleSurface(Vector3 center) => Box("Grapple Beam", center, new Vector3(8, 1, 2), "Grapple");

    // ---------------- player ----------------

    public static PlayerController Player(Vector3 feet)
    {
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        go.transform.position = feet;
        var cc = go.AddComponent<CharacterController>();
        cc.height = 2f; cc.radius = 0.5f; cc.center = new Vector3(0, 1, 0);

        var holder = new GameObject("Camera Holder") { layer = go.layer };
        holder.transform.SetParent(go.transform, false);
        holder.transform.localPosition = new Vector3(0, 0.8f, 0);
        var camGo = new GameObject("Main Camera") { tag = "MainCamera", layer = go.layer };
        camGo.transform.SetParent(holder.transform, false);
        camGo.AddComponent<Camera>();
        camGo.AddComponent<AudioListener>();

        var trajectory = go.AddComponent<JumpTrajectoryPredictor>()
            .Set("collisionLayers", (LayerMask)LayerMask.GetMask("Default", "ClimbableWall", "Wall", "Walls"))
            .Set("groundLayers", (LayerMask)LayerMask.GetMask("Default", "ClimbableWall"));
        var player = go.AddComponent<PlayerController>()
            .Set("cameraHolder", holder.transform).Set("cameraTransform", camGo.transform).Set("trajectorySystem", trajectory);
        go.AddComponent<PlayerCombatSystem>()
            .Set("hitLayer", (LayerMask)LayerMask.GetMask("Default", "ClimbableWall", "Interactable", "Enemy", "Pickup", "Chest", "Wall"))
            .Set("hitEffectPrefab", HitEffectPrefab()).Set("hitDentPrefab", DentPrefab());
        go.AddComponent<WallClimbingSystem>()
            .Set("playerCamera", camGo.transform).Set("wallLayer", (LayerMask)LayerMask.GetMask("ClimbableWall"));
        go.AddComponent<TongueGrappleSystem>()
            .Set("playerCamera", camGo.transform)
            .Set("grappleLayer", (LayerMask)LayerMask.GetMask("Grapple")).Set("pickupLayer", (LayerMask)LayerMask.GetMask("Pickup"))
            .Set("enemyLayer", (LayerMask)LayerMask.GetMask("Enemy")).Set("chestLayer", (LayerMask)LayerMask.GetMask("Chest"))
            .Set("tongueTipPrefab", TongueTipPrefab());
        Fill(go.AddComponent<PlayerEffects>());
        go.AddComponent<PlayerPush>();
        go.AddComponent<PlayerDeathSystem>();
        return player;
    }

    // ---------------- HUD ----------------

    public static Canvas Hud()
    {
        var hud = new GameObject("HUD", typeof(RectTransform));
        hud.layer = LayerMask.NameToLayer("UI");
        var canvas = hud.AddComponent<Canvas>();
        // An overlay canvas covers the screen, its pivot at the screen's centre.
        ((RectTransform)hud.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        hud.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        var t = hud.transform;
        // The sway carries the health and stamina panels.
        var sway = Fill(Ui<UIInertia>(t, "Sway")).transform;
        Fill(Ui<HealthUI>(sway, "Health"));
        Fill(Ui<StaminaUI>(sway, "Stamina"));
        Fill(Ui<SpeedEffectUI>(t, "Speed Lines"));
        Fill(Ui<SlowUI>(t, "Slime"));
        Fill(Ui<CombatUI>(t, "Combat")).Set("combatSystem", UnityEngine.Object.FindFirstObjectByType<PlayerCombatSystem>());
        Fill(Ui<StealthUI>(t, "Stealth"));
        Fill(Ui<NoiseUI>(t, "Noise"));
        Fill(Ui<EnemyTargetUI>(t, "Enemy Target"))
            .Set("enemyLayer", (LayerMask)LayerMask.GetMask("Enemy")).Set("obstructionLayer", (LayerMask)LayerMask.GetMask("Default", "Wall"));
        Fill(Ui<WallClimbingUI>(t, "Climbing"));
        Fill(Ui<TongueGrappleUI>(t, "Tongue"))
            .Set("grappleLayer", (LayerMask)LayerMask.GetMask("Grapple")).Set("pickupLayer", (LayerMask)LayerMask.GetMask("Pickup"))
            .Set("enemyLayer", (LayerMask)LayerMask.GetMask("Enemy")).Set("chestLayer", (LayerMask)LayerMask.GetMask("Chest"));
        Fill(Ui<CursorSystem>(t, "Cursor")).Set("pickupLayer", (LayerMask)LayerMask.GetMask("Pickup"));
        var menu = Ui<CanvasGroup>(t, "Pause Menu").gameObject;
        Fill(Ui<PauseMenu>(t, "Pause")).Set("pauseMenuUI", menu);
        var death = Ui<CanvasGroup>(t, "Death Screen");
        death.gameObject.AddComponent<Image>().color = Color.black;
        Ui<Image>(t, "HealingEffect").color = Color.clear;
        var fade = Ui<Image>(t, "Fader");
        fade.color = Color.clear;
        fade.gameObject.AddComponent<ScreenFader>().Set("overlayImage", fade);
        var player = UnityEngine.Object.FindFirstObjectByType<PlayerDeathSystem>();
        player?.Set("deathScreenCanvasGroup", death);
        return canvas;
    }

    // ---------------- managers ----------------

    public static void Managers()
    {
        new GameObject("Stealth Manager", typeof(StealthManager));
        Fill(new GameObject("Stealth Music").AddComponent<StealthMusicManager>());
        new GameObject("Retro Audio", typeof(RetroAudioManager));
        Fill(new GameObject("Ambience").AddComponent<DynamicAmbience>());
        new GameObject("Atmosphere", typeof(HorrorAtmosphereURP));
    }

    // ---------------- enemies ----------------

    public static FlyAI Fly(Vector3 position, params Vector3[] route)
    {
        var go = new GameObject("Fly") { layer = LayerMask.NameToLayer("Enemy") };
        go.transform.position = position;
        var col = go.AddComponent<CapsuleCollider>();
        col.radius = 0.4f; col.height = 0.8f;
        go.AddComponent<Rigidbody>().mass = 2f;
        go.AddComponent<AIVision>().Set("obstacleLayer", (LayerMask)LayerMask.GetMask("Default", "Wall", "ClimbableWall"));
        go.AddComponent<AIHearing>();
        go.AddComponent<AIPath>().points = new List<Vector3>(route);
        go.AddComponent<EnemyHealth>().Set("hitEffectPrefab", HitEffectPrefab());
        var projectile = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        projectile.name = "Fly Spit";
        projectile.transform.localScale = Vector3.one * 0.2f;
        projectile.AddComponent<Rigidbody>().useGravity = false;
        var ai = Fill(go.AddComponent<FlyAI>()).Set("projectilePrefab", Prefab(projectile));
        Fill(go.AddComponent<FlyAudio>());
        return ai;
    }

    // ---------------- world objects ----------------

    public static GameObject Block(Vector3 center)
    {
        var block = Box("Gate Block", center, Vector3.one);
        block.AddComponent<Rigidbody>();
        return block;
    }

    /// <summary>A plate 2 x 2 m whose trigger box sits on the floor; its model sinks when pressed.</summary>
    public static PressurePlateOneScript Plate(Vector3 feet, params Transform[] linked)
    {
        var go = new GameObject("Pressure Plate");
        go.transform.position = feet + new Vector3(0, 0.5f, 0);
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(2, 1, 2);
        var model = Box("Plate Model", feet + new Vector3(0, 0.05f, 0), new Vector3(2, 0.1f, 2));
        model.transform.SetParent(go.transform, true);
        UnityEngine.Object.DestroyImmediate(model.GetComponent<BoxCollider>());
        var objects = new List<PressurePlateOneScript.ControlledObject>();
        foreach (var l in linked) objects.Add(new PressurePlateOneScript.ControlledObject { targetTransform = l, moveOffset = new Vector3(0, 3, 0) });
        return Fill(go.AddComponent<PressurePlateOneScript>()).Set("plateModel", model.transform).Set("objectsToControl", objects);
    }

    /// <summary>A door 1.2 m wide and 2.2 m tall, hinged on its left edge.</summary>
    public static PhysicsDoor Door(Vector3 feet)
    {
        var go = Box("Door", feet + new Vector3(0, 1.1f, 0), new Vector3(1.2f, 2.2f, 0.1f), "Interactable");
        return Fill(go.AddComponent<PhysicsDoor>());
    }

    public static LockSystem Lock(Vector3 center, PhysicsDoor door, TreasureChest chest, KeyItem.KeyColor color)
    {
        var go = Box("Lock", center, new Vector3(0.6f, 0.6f, 0.6f));
        return Fill(go.AddComponent<LockSystem>())
            .Set("requiredColor", color).Set("targetDoor", door).Set("targetChest", chest).Set("lockRenderer", go.GetComponent<Renderer>());
    }

    public static KeyItem Key(Vector3 center, KeyItem.KeyColor color)
    {
        var go = Box("Key", center, new Vector3(0.3f, 0.2f, 0.2f), "Pickup");
        go.AddComponent<Rigidbody>().mass = 0.2f;
        var key = go.AddComponent<KeyItem>();
        key.keyColor = color;
        return key;
    }

    public static TreasureChest Chest(Vector3 center)
    {
        var go = Box("Chest", center, new Vector3(1, 0.8f, 0.7f), "Chest");
        go.AddComponent<Rigidbody>().mass = 10f;
        var opened = Prefab(Box("Opened Chest", Vector3.zero, new Vector3(1, 0.8f, 0.7f)));
        opened.AddComponent<Rigidbody>().mass = 10f;
        var loot = new List<GameObject> { Prefab(Pickup<HealthPickup>(Vector3.zero).gameObject), Prefab(Pickup<StaminaPickup>(Vector3.zero).gameObject) };
        return Fill(go.AddComponent<TreasureChest>()).Set("lootPrefabs", loot).Set("openedModelPrefab", opened);
    }

    public static T Pickup<T>(Vector3 center) where T : Component
    {
        var go = Box(typeof(T).Name, center, Vector3.one * 0.5f, "Pickup");
        go.AddComponent<Rigidbody>().mass = 0.5f;
        return go.AddComponent<T>();
    }

    public static AntiTunneling Crate(Vector3 center)
    {
        var go = Box("Crate", center, Vector3.one);
        go.AddComponent<Rigidbody>().mass = 10f;
        return Fill(go.AddComponent<AntiTunneling>());
    }

    public static KillZone KillZone(Vector3 center)
    {
        var go = new GameObject("Kill Zone");
        go.transform.position = center;
        go.AddComponent<BoxCollider>().size = new Vector3(4, 1, 4);
        return Fill(go.AddComponent<KillZone>());
    }

    public static TeleportZone Teleport(Vector3 center, Vector3 exit)
    {
        var go = new GameObject("Teleport");
        go.transform.position = center;
        go.AddComponent<BoxCollider>().size = new Vector3(3, 2, 3);
        var zone = Fill(go.AddComponent<TeleportZone>());
        zone.useLocalCoordinates = false;
        zone.exitPosition = exit;
        return zone;
    }

    public static HintTriggerZone Hint(Vector3 center)
    {
        var go = new GameObject("Hint Zone");
        go.transform.position = center;
        var ui = UnityEngine.Object.FindFirstObjectByType<Canvas>();
        var parent = Ui<RectTransform>(ui != null ? ui.transform : null, "Hints");
        var zone = Fill(go.AddComponent<HintTriggerZone>()).Set("allHintsParent", parent.gameObject);
        // The image and prompts sit under the canvas group that the zone fades and switches off.
        var group = ((Component)zone.Get("hintCanvasGroup")).transform;
        group.SetParent(parent, false);
        foreach (var f in new[] { "hintImage", "closeHintText", "skipAllHintsText" })
            ((Component)zone.Get(f)).transform.SetParent(group, false);
        return zone;
    }

    /// <summary>Looks and sound: a flickering torch, a billboard sprite, a door mesh, a building mesh and an emitter.</summary>
    public static void Decor(Transform player)
    {
        var torch = new GameObject("Torch");
        torch.transform.position = new Vector3(-2, 2.5f, 8);
        torch.AddComponent<Light>();
        torch.AddComponent<LightFlicker>().Set("targetPlayer", player);
        var billboard = new GameObject("Billboard");
        billboard.transform.position = new Vector3(2, 1, 8);
        billboard.AddComponent<SpriteRenderer>().sprite = Art("billboard");
        billboard.AddComponent<DoomBillboard>();
        var doorMesh = Box("Door Mesh", new Vector3(-14, 1.1f, -10), new Vector3(1.2f, 2.2f, 0.1f));
        doorMesh.AddComponent<DoorTextureAligner>();
        var building = Box("Building", new Vector3(25, 3, 0), new Vector3(6, 6, 6));
        building.AddComponent<AdvancedBuildingTiling>();
        Fill(new GameObject("Drip Emitter").AddComponent<SimpleAudioEmitter>()).transform.position = new Vector3(0, 1, 8);
    }

    // ---------------- prefabs ----------------

    public static GameObject Prefab(GameObject go) => Engine.MakePrefab(go);

    public static GameObject TongueTipPrefab()
    {
        var tip = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        tip.name = "Tongue Tip";
        tip.transform.localScale = Vector3.one * 0.1f;
        UnityEngine.Object.DestroyImmediate(tip.GetComponent<Collider>());
        return Prefab(tip);
    }

    public static GameObject HitEffectPrefab()
    {
        var go = new GameObject("Hit Effect");
        go.AddComponent<SpriteRenderer>().sprite = Art("hit");
        go.AddComponent<SimpleHitEffect>();
        return Prefab(go);
    }

    public static GameObject DentPrefab()
    {
        var go = new GameObject("Dent");
        go.AddComponent<SpriteRenderer>().sprite = Art("dent");
        go.AddComponent<DentFade>();
        return Prefab(go);
    }
}
