/*
 * Shoots a tongue from a camera-relative point and acts on whatever the view ray hits first.
 * Depending on that object's layer, it swings the player on a rope from a wall, reels a pickup or
 * enemy toward a point ahead of the camera, or opens a chest. F starts or stops it. StartGrapple
 * picks the mode, a Start* method fills the shared state (isGrappling, the pull flags,
 * grapplePoint, currentRopeLength, the caught bodies), and Update routes each frame to the
 * matching physics step. Every mode ends through StopGrapple, which restores the caught body,
 * frees the player controller and raises OnGrappleStop. UpdateVisuals draws the line each frame,
 * animating the shot before it settles on grapplePoint.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(LineRenderer))]
public class TongueGrappleSystem : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ЯЗЫКА ===")]
    [SerializeField] private float maxTongueLength = 25f;
    /// <summary>
    /// Value 1 is the mask bit for layer 0. Together with grappleLayer it forms the blocking set
    /// that keeps held items and enemies out of walls.
    /// </summary>
    [SerializeField] private LayerMask obstacleLayer = 1;
    [SerializeField] private float tongueShootSpeed = 80f;
    [SerializeField] private float textureTiling = 2f;
    /// <summary>
    /// Offset in camera space. GetTongueOrigin turns it into a world point every frame, so the
    /// tongue leaves from slightly right of, below and ahead of the view.
    /// </summary>
    [SerializeField] private Vector3 tongueOriginOffset = new Vector3(0.2f, -0.3f, 0.5f);
    [SerializeField] private float tipOffset = 0.05f;

    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private Transform playerCamera;
    [SerializeField] private PlayerCombatSystem combatSystem;
    [SerializeField] private WallClimbingSystem climbingSystem;
    [SerializeField] private LayerMask grappleLayer;
    [SerializeField] private LayerMask pickupLayer;
    
    [Header("=== ВИЗУАЛ ===")]
    [SerializeField] private GameObject tongueTipPrefab;

    [Header("=== РЕЖИМ 1: РАСКАЧКА (Стены) ===")]
    [SerializeField] private float climbSpeed = 10f;
    [SerializeField] private float minRopeLength = 2f;
    [SerializeField] private float maxRopeLength = 30f;
    [SerializeField] private float gravity = 25f;
    [SerializeField] private float swingSpeed = 20f;
    [SerializeField] private float friction = 1.5f;
    [SerializeField] private float launchBoost = 1.3f;
    [SerializeField] private float upwardBoost = 6f;

    [Header("=== РЕЖИМ 2: ПРЕДМЕТЫ (Pickup) ===")]
    [SerializeField] private float itemPushPullSpeed = 10f;
    /// <summary>
    /// Lower clamp of the held item's distance in manual mode only; consumables ignore it and reel
    /// down to 0.1.
    /// </summary>
    [SerializeField] private float itemHoldMinDist = 2f;
    [SerializeField] private float itemCorrectionForce = 15f;
    [SerializeField] private float minThrowForce = 10f;
    [SerializeField] private float maxThrowForce = 40f;
    /// <summary>
    /// Damping put on a caught body while it is held; the previous value goes to originalItemDrag
    /// and is restored in StopGrapple.
    /// </summary>
    [SerializeField] private float itemDrag = 5f;

    [Header("=== РЕЖИМ 3: ВРАГИ (Enemy) ===")]
    [SerializeField] private LayerMask enemyLayer;
    [SerializeField] private float enemyPullSpeed = 40f;
    [SerializeField] private float enemyPullMinDist = 2f;
    [SerializeField] private float enemyCorrectionForce = 50f;

    [Header("=== РЕЖИМ 4: СУНДУКИ (Chest) ===")]
    [SerializeField] private LayerMask chestLayer;

    [Header("=== СТАМИНА ===")]
    [SerializeField] private float staminaCostShoot = 10f;
    /// <summary>
    /// Stamina per second, drained only while swinging.
    /// </summary>
    [SerializeField] private float staminaDrainHang = 5f;

    private PlayerController playerController;
    private CharacterController characterController;
    private LineRenderer lineRenderer;
    
    // Состояния
    private bool isGrappling = false;
    /// <summary>
    /// The mode is encoded by these flags plus currentChest: both flags false with a null chest
    /// means swing mode, and a set chest means chest mode.
    /// </summary>
    private bool isPullingItem = false; 
    private bool isPullingEnemy = false; 
    
    private Vector3 grapplePoint;
    private Vector3 velocity;
    private float currentRopeLength;
    
    // Физика матаний
    private Rigidbody caughtItemRb = null; 
    /// <summary>
    /// Shared by item and enemy modes; only one of them is active at a time, so a single slot holds
    /// the old damping.
    /// </summary>
    private float originalItemDrag;
    private Rigidbody caughtEnemyRb = null; 
    private FlyAI caughtEnemyAI = null;
    private TreasureChest currentChest = null;
    private HealthPickup currentHealthConsumable = null;
    private StaminaPickup currentStaminaConsumable = null;
    private ChargePickup currentChargeConsumable = null;
    
    // Визуал
    private GameObject currentTipObject;
    /// <summary>
    /// True while the drawn tip travels from the origin toward grapplePoint; the mode's physics
    /// already run during this animation.
    /// </summary>
    private bool isAnimatingShot = false;
    private Vector3 currentTipPos;
    private Vector3 currentOriginPos;

    // Events for audio/visual sync
    public event Action OnGrappleShoot;
    public event Action OnGrappleHitWall;
    public event Action OnGrappleHitItem;
    public event Action OnGrappleStop;

    public bool IsGrappling => isGrappling;
    public bool IsPullingItem => isPullingItem;
    public bool IsPullingEnemy => isPullingEnemy; 

    private void Awake()
    {
        playerController = GetComponent<PlayerController>();
        characterController = GetComponent<CharacterController>();
        lineRenderer = GetComponent<LineRenderer>();
        
        SetupLineRenderer();
    }

    private void Start()
    {
        // Missing references fall back to the main camera and sibling components; without a
        // camera, StartGrapple returns at once.
        if (playerCamera == null && Camera.main) playerCamera = Camera.main.transform;
        if (combatSystem == null) combatSystem = GetComponent<PlayerCombatSystem>();
        if (climbingSystem == null) climbingSystem = GetComponent<WallClimbingSystem>();
    }

    private void Update()
    {
        // Input runs first, so a stop this frame skips the physics below. Chest mode runs no
        // physics and only waits for its timed stop.
        HandleInput();
        UpdateVisuals();

        if (isGrappling)
        {
            if (isPullingEnemy)
            {
                UpdateEnemyPullPhysics();
            }
            else if (isPullingItem)
            {
                UpdateItemPullPhysics();
            }
            else if (currentChest == null)
            {
                UpdatePendulumPhysics();
                // The hang drain applies only in swing mode; exhaustion ends the grapple from
                // inside HandleStamina.
                HandleStamina();
            }
        }
    }

    private void SetupLineRenderer()
    {
        lineRenderer.enabled = false;
        lineRenderer.useWorldSpace = true;
        lineRenderer.startWidth = 0.15f;
        lineRenderer.endWidth = 0.15f;
        
        Gradient gradient = new Gradient();
        // Alpha rises from 0 at the mouth end to full opacity at 30% of the length, so the tongue
        // fades in near the camera.
        gradient.SetKeys(
            new GradientColorKey[] { 
                new GradientColorKey(Color.red, 0f), 
                new GradientColorKey(Color.red, 1f) 
            },
            new GradientAlphaKey[] { 
                new GradientAlphaKey(0f, 0f),
                new GradientAlphaKey(0.2f, 0.1f), 
                new GradientAlphaKey(1f, 0.3f) 
            }
        );
        lineRenderer.colorGradient = gradient;
        // UpdateVisuals changes mainTextureScale on this runtime material each frame.
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
    }

    private void HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.F))
        {
            if (isGrappling) StopGrapple();
            else StartGrapple();
        }

        // Space is the mode's release: it throws in item mode, drops in enemy or chest mode, and
        // launches in swing mode.
        if (isGrappling && Input.GetKeyDown(KeyCode.Space))
        {
            if (isPullingItem) ThrowItem();
            else if (isPullingEnemy) StopGrapple();
            else if (currentChest != null) StopGrapple(); 
            else LaunchPlayer();
        }
    }

    private void StartGrapple()
    {
        if (!playerCamera) return;
        
        // Нельзя выстрелить язык, если мы сейчас в режиме лазания по стене
        if (climbingSystem != null && climbingSystem.IsClimbing) return;
        
        if (playerController != null)
        {
            // Stamina is only checked here. Each Start* method spends staminaCostShoot after a
            // mode is chosen, so a hit on an unmatched layer costs nothing.
            if (playerController.IsExhausted || playerController.CurrentStamina < staminaCostShoot)
                return;
        }

        RaycastHit hit;
        // The ray has no layer mask, so the first collider of any layer ends it; only hits on the
        // four mode layers do anything.
        if (Physics.Raycast(playerCamera.position, playerCamera.forward, out hit, maxTongueLength))
        {
            // Shifting 1 by the layer index gives that layer's bit in a mask. The masks are tested
            // in order, so a layer in several masks gets the first mode that matches.
            int hitLayerBit = 1 << hit.collider.gameObject.layer;
            
            if ((hitLayerBit & grappleLayer) != 0) 
            {
                OnGrappleShoot?.Invoke(); // Trigger SFX
                StartSwingMode(hit);
            }
            else if ((hitLayerBit & enemyLayer) != 0) 
            {
                // Enemy and pickup modes need a Rigidbody on the very collider that was hit, while
                // the chest is looked up on a parent.
                Rigidbody rb = hit.collider.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    OnGrappleShoot?.Invoke(); // Trigger SFX
                    StartEnemyPullMode(hit, rb);
                }
            }
            else if ((hitLayerBit & pickupLayer) != 0) 
            {
                Rigidbody rb = hit.collider.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    OnGrappleShoot?.Invoke(); // Trigger SFX
                    StartPullMode(hit, rb);
                }
            }
            else if ((hitLayerBit & chestLayer) != 0)
            {
                TreasureChest chest = hit.collider.GetComponentInParent<TreasureChest>();
                if (chest != null)
                {
                    OnGrappleShoot?.Invoke(); // Trigger SFX
                    InteractWithChest(hit, chest);
                }
            }
        }
    }

    private void StartSwingMode(RaycastHit hit)
    {
        if(playerController) playerController.ConsumeStamina(staminaCostShoot);

        isGrappling = true;
        isPullingItem = false;
        isPullingEnemy = false;
        currentChest = null;
        grapplePoint = hit.point;
        // The rope starts at the current distance to the hit, so the length limit in
        // UpdatePendulumPhysics is not exceeded on the first frame.
        currentRopeLength = Vector3.Distance(transform.position, grapplePoint);
        // Swing velocity starts from the controller's vertical speed, plus 8 units/s along the
        // player's facing if moving.
        velocity = playerController.VerticalVelocity * Vector3.up;
        if (playerController.IsMoving) velocity += transform.forward * 8f;

        OnGrappleHitWall?.Invoke(); // Trigger SFX
        StartVisuals(hit.point, hit.normal);
        
        if(playerController) 
        {
            playerController.IsExternalControl = true;
        }
    }

    private void StartPullMode(RaycastHit hit, Rigidbody targetRb)
    {
        if(playerController) playerController.ConsumeStamina(staminaCostShoot);

        isGrappling = true;
        isPullingItem = true;
        isPullingEnemy = false;
        currentChest = null;
        grapplePoint = hit.point;
        // In pull modes this length is the distance ahead of the camera at which the body is held,
        // not a rope to an anchor.
        currentRopeLength = Vector3.Distance(transform.position, grapplePoint);
        
        caughtItemRb = targetRb;
        // A consumable component marks the item for automatic reel-in and use in
        // UpdateItemPullPhysics.
        currentHealthConsumable = targetRb.GetComponent<HealthPickup>();
        currentStaminaConsumable = targetRb.GetComponent<StaminaPickup>();
        currentChargeConsumable = targetRb.GetComponent<ChargePickup>();

        originalItemDrag = caughtItemRb.linearDamping;
        // With gravity off and damping raised, the item follows its target point without sagging.
        caughtItemRb.useGravity = false; 
        caughtItemRb.linearDamping = itemDrag;

        OnGrappleHitItem?.Invoke(); // Trigger SFX
        StartVisuals(hit.point, hit.normal);
        
        // Parenting the tip to the body lets grapplePoint track the body while it is held.
        if (currentTipObject) currentTipObject.transform.SetParent(caughtItemRb.transform);
    }

    private void StartEnemyPullMode(RaycastHit hit, Rigidbody targetRb)
    {
        if(playerController) playerController.ConsumeStamina(staminaCostShoot);

        isGrappling = true;
        isPullingEnemy = true;
        isPullingItem = false;
        currentChest = null;
        grapplePoint = hit.point;
        currentRopeLength = Vector3.Distance(transform.position, grapplePoint);
        
        caughtEnemyRb = targetRb;
        // The FlyAI is optional; when present it gets TriggerAggro on release.
        caughtEnemyAI = targetRb.GetComponent<FlyAI>();

        originalItemDrag = caughtEnemyRb.linearDamping;
        // Add drag to smooth out pull instead of disabling gravity
        caughtEnemyRb.linearDamping = itemDrag; 

        OnGrappleHitItem?.Invoke(); // Trigger SFX
        StartVisuals(hit.point, hit.normal);
        
        if (currentTipObject) currentTipObject.transform.SetParent(caughtEnemyRb.transform);
    }

    private void InteractWithChest(RaycastHit hit, TreasureChest chest)
    {
        if(playerController) playerController.ConsumeStamina(staminaCostShoot);

        isGrappling = true;
        isPullingItem = false;
        isPullingEnemy = false;
        currentChest = chest; 
        grapplePoint = hit.point;
        currentRopeLength = Vector3.Distance(transform.position, grapplePoint);
        StartVisuals(hit.point, hit.normal);
        // OpenChest receives the player's position. Chest mode has no physics step and stays
        // active until the timed stop below.
        chest.OpenChest(transform.position);
        // String-based Invoke; renaming StopGrapple breaks this silently. A manual stop within 0.5
        // s cancels this pending call in StopGrapple.
        Invoke("StopGrapple", 0.5f);
    }

    private void StartVisuals(Vector3 point, Vector3 normal)
    {
        // The drawn tip restarts from the origin on each shot, while the prefab tip is placed at
        // the hit right away, offset along the surface normal and facing out of it.
        isAnimatingShot = true; 
        currentOriginPos = GetTongueOrigin();
        currentTipPos = currentOriginPos; 
        lineRenderer.enabled = true; 
        
        if (tongueTipPrefab)
        {
            currentTipObject = Instantiate(tongueTipPrefab, 
                point + normal * tipOffset, 
                Quaternion.LookRotation(normal));
        }
    }

    /// <summary>
    /// Entry point for other components; the guard keeps OnGrappleStop from firing when no grapple
    /// is active.
    /// </summary>
    public void ForceStopGrapple()
    {
        if (isGrappling) StopGrapple();
    }

    private void StopGrapple()
    {
        // Clears a pending chest timeout so it cannot stop a later grapple.
        CancelInvoke("StopGrapple");
        isGrappling = false;
        isAnimatingShot = false;
        lineRenderer.enabled = false;
        
        currentHealthConsumable = null;
        currentStaminaConsumable = null;
        currentChargeConsumable = null;
        currentChest = null;
        
        // Only the body of the active mode is restored, read from the flags before they are
        // cleared below.
        if (isPullingItem && caughtItemRb != null)
        {
            caughtItemRb.useGravity = true; 
            caughtItemRb.linearDamping = originalItemDrag;
            caughtItemRb = null;
        }

        if (isPullingEnemy && caughtEnemyRb != null)
        {
            caughtEnemyRb.linearDamping = originalItemDrag;
            
            // Trigger enemy aggro if FlyAI exists
            if (caughtEnemyAI != null)
            {
                caughtEnemyAI.TriggerAggro();
            }

            caughtEnemyRb = null;
            caughtEnemyAI = null;
        }
        
        isPullingItem = false;
        isPullingEnemy = false;
        
        if (currentTipObject) Destroy(currentTipObject);
        if (playerController) playerController.IsExternalControl = false;

        OnGrappleStop?.Invoke(); // Trigger SFX
    }

    private void LaunchPlayer()
    {
        // Only swing mode launches.
        if (isPullingItem || isPullingEnemy || currentChest != null) return;

        // Momentum is taken from velocity before StopGrapple. A swing of (10,0,0) with launchBoost
        // 1.3 and upwardBoost 6 gives (13,6,0).
        Vector3 momentum = velocity * launchBoost;
        momentum.y += upwardBoost;
        StopGrapple();
        
        if (playerController != null)
        {
            playerController.SetMomentum(momentum);
        }
    }

    /// <summary>
    /// Integrates a free velocity each frame, then enforces the rope as a maximum distance. The
    /// player may move closer to the anchor freely; only when the predicted position lies past
    /// currentRopeLength is the player put back on the rope sphere and the outward part of velocity
    /// removed.
    /// </summary>
    private void UpdatePendulumPhysics()
    {
        float dt = Time.deltaTime;
        
        if (combatSystem != null && combatSystem.IsCombatMode)
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // In combat mode the wheel replaces the buttons and changes length 20 times faster per
            // frame: with climbSpeed 10 and dt 0.016, a wheel step moves 3.2 units, against 0.16
            // per frame for a held button.
            if (scroll > 0f) currentRopeLength -= climbSpeed * dt * 20f; 
            else if (scroll < 0f) currentRopeLength += climbSpeed * dt * 20f; 
        }
        else
        {
            if (Input.GetMouseButton(0)) currentRopeLength -= climbSpeed * dt;
            else if (Input.GetMouseButton(1)) currentRopeLength += climbSpeed * dt;
        }
        currentRopeLength = Mathf.Clamp(currentRopeLength, minRopeLength, maxRopeLength);

        // Гравитация
        velocity += Vector3.down * gravity * dt;

        Vector3 inputDir = Vector3.zero;
        if (playerCamera)
        {
            float vert = Input.GetAxis("Vertical");
            float horiz = Input.GetAxis("Horizontal");
            Vector3 fwd = playerCamera.forward; fwd.y = 0; fwd.Normalize();
            Vector3 right = playerCamera.right; right.y = 0; right.Normalize();
            // Input is flattened onto the ground plane, so looking up or down does not tilt the
            // push.
            inputDir = (fwd * vert + right * horiz).normalized;
        }

        if (inputDir.sqrMagnitude > 0.01f)
        {
            velocity += inputDir * swingSpeed * dt;
        }
        // Each frame removes friction*dt of the velocity; at 1.5 and dt 0.02, 3% is lost per
        // frame.
        velocity -= velocity * friction * dt;

        Vector3 nextPos = transform.position + velocity * dt;
        Vector3 fromAnchor = nextPos - grapplePoint;

        if (fromAnchor.magnitude > currentRopeLength)
        {
            // Moves the player straight to the rope sphere along the direction of the predicted
            // position. With rope 10 and a prediction 11 from the anchor, the player lands 10 from
            // the anchor on that line.
            Vector3 correction = grapplePoint + fromAnchor.normalized * currentRopeLength - transform.position;
            characterController.Move(correction);

            Vector3 normal = (transform.position - grapplePoint).normalized;
            // Only the outward part of velocity is cancelled; the tangential part stays, which
            // produces the swing.
            float dot = Vector3.Dot(velocity, normal);
            if (dot > 0) 
            {
                velocity -= normal * dot;
            }
        }
        else 
        {
            characterController.Move(velocity * dt);
        }
    }

    private void HandleStamina()
    {
        if (playerController != null)
        {
            playerController.ConsumeStamina(staminaDrainHang * Time.deltaTime);
            if (playerController.IsExhausted) 
            {
               StopGrapple(); 
            }
        }
    }

    /// <summary>
    /// Holds the item at currentRopeLength along the camera view by steering its velocity toward
    /// that point rather than by adding forces.
    /// </summary>
    private void UpdateItemPullPhysics()
    {
        if (caughtItemRb == null) { StopGrapple(); return; }

        float dt = Time.deltaTime;
        Vector3 handPos = GetTongueOrigin();

        bool isCombatMode = combatSystem != null && combatSystem.IsCombatMode;

        // --- БЛОК АВТОМАТИЧЕСКОГО ПРИТЯГИВАНИЯ КОНСУМАБЛОВ ---
        if (currentHealthConsumable != null || currentStaminaConsumable != null || currentChargeConsumable != null)
        {
            // Consumables reel in at twice itemPushPullSpeed, 20 units/s by default, down to 0.1,
            // and are used once they come within 0.8 of the tongue origin.
            currentRopeLength -= itemPushPullSpeed * 2f * dt;
            if (currentRopeLength < 0.1f) currentRopeLength = 0.1f;

            if (Vector3.Distance(caughtItemRb.position, handPos) < 0.8f)
            {
                // Подобрали! Пьем и выключаемся.
                if (currentHealthConsumable) currentHealthConsumable.Consume(playerController);
                if (currentStaminaConsumable) currentStaminaConsumable.Consume(playerController);
                if (currentChargeConsumable) currentChargeConsumable.Consume(playerController);
                
                StopGrapple();
                return;
            }
        }
        // ----------------------------------------------------
        else
        {
            if (isCombatMode)
            {
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                if (scroll > 0f) currentRopeLength += itemPushPullSpeed * dt * 20f; 
                else if (scroll < 0f) currentRopeLength -= itemPushPullSpeed * dt * 20f; 
            }
            else
            {
                // In item mode the left button pushes the item away and the right one pulls it in,
                // the reverse of swing mode.
                if (Input.GetMouseButton(0)) currentRopeLength += itemPushPullSpeed * dt;
                else if (Input.GetMouseButton(1)) currentRopeLength -= itemPushPullSpeed * dt;
            }

            currentRopeLength = Mathf.Clamp(currentRopeLength, itemHoldMinDist, maxTongueLength);
        }

        Vector3 targetPos = handPos + playerCamera.forward * currentRopeLength;

        RaycastHit wallHit;
        // If something on the blocking layers lies between origin and target, the target is moved
        // to 0.5 units short of that hit, toward the player; a hit on the item's own collider is
        // ignored.
        if (Physics.Linecast(handPos, targetPos, out wallHit, grappleLayer | obstacleLayer))
        {
            if (wallHit.collider != caughtItemRb.GetComponent<Collider>())
            {
                targetPos = wallHit.point - (targetPos - handPos).normalized * 0.5f;
            }
        }

        Vector3 direction = targetPos - caughtItemRb.position;
        // The target velocity is proportional to the offset. With gain 15, an item 2 units off
        // aims at 30 units/s and one 3 units off at 45, capped at 40 below; consumables use double
        // gain.
        float correctionMultiplier = (currentHealthConsumable != null || currentStaminaConsumable != null || currentChargeConsumable != null) ? itemCorrectionForce * 2f : itemCorrectionForce;
        Vector3 forceVector = direction * correctionMultiplier;

        forceVector = Vector3.ClampMagnitude(forceVector, 40f); 

        // Blends the current velocity toward the target rather than setting it, about 13% of the
        // way per frame at dt 0.016; spin is damped toward zero.
        caughtItemRb.linearVelocity = Vector3.Lerp(caughtItemRb.linearVelocity, forceVector, dt * 8f);
        caughtItemRb.angularVelocity = Vector3.Lerp(caughtItemRb.angularVelocity, Vector3.zero, dt * 2f);
        // grapplePoint follows the tip, or the body without a tip, so the drawn line stays
        // attached.
        grapplePoint = (currentTipObject != null) ? currentTipObject.transform.position : caughtItemRb.position;
    }

    private void ThrowItem()
    {
        if (caughtItemRb != null)
        {
            Rigidbody rbToThrow = caughtItemRb; 
            
            // Рассчитываем силу броска
            float distanceFactor = 1f - Mathf.InverseLerp(itemHoldMinDist, maxTongueLength, currentRopeLength);
            float throwForce = Mathf.Lerp(minThrowForce, maxThrowForce, distanceFactor);

            // Stopping first restores gravity and damping before the impulse; the body is kept in
            // a local because StopGrapple clears the field.
            StopGrapple();
            rbToThrow.AddForce(playerCamera.forward * throwForce, ForceMode.Impulse);
        }
    }

    private void UpdateEnemyPullPhysics()
    {
        if (caughtEnemyRb == null) { StopGrapple(); return; }

        float dt = Time.deltaTime;
        Vector3 handPos = GetTongueOrigin();

        // Reel in the rope smoothly
        currentRopeLength -= enemyPullSpeed * dt;
        currentRopeLength = Mathf.Max(currentRopeLength, 0.1f);

        Vector3 targetPos = handPos + playerCamera.forward * currentRopeLength;

        RaycastHit wallHit;
        if (Physics.Linecast(handPos, targetPos, out wallHit, grappleLayer | obstacleLayer))
        {
            if (wallHit.collider != caughtEnemyRb.GetComponent<Collider>())
            {
                targetPos = wallHit.point - (targetPos - handPos).normalized * 0.5f;
            }
        }

        Vector3 direction = targetPos - caughtEnemyRb.position;
        // Gain 50 and cap 60 make the enemy pull stiffer than the item pull; gravity stays on and
        // the blend rate is dt*10.
        Vector3 forceVector = direction * enemyCorrectionForce;
        forceVector = Vector3.ClampMagnitude(forceVector, 60f);

        // Smoothly move the enemy directly
        caughtEnemyRb.linearVelocity = Vector3.Lerp(caughtEnemyRb.linearVelocity, forceVector, dt * 10f);
        caughtEnemyRb.angularVelocity = Vector3.Lerp(caughtEnemyRb.angularVelocity, Vector3.zero, dt * 5f);
        grapplePoint = (currentTipObject != null) ? currentTipObject.transform.position : caughtEnemyRb.position;

        // If he's close enough
        if (Vector3.Distance(caughtEnemyRb.position, handPos) <= enemyPullMinDist)
        {
            StopGrapple();
        }
    }

    private Vector3 GetTongueOrigin()
    {
        // Without a camera the origin falls back to the player's position.
        return playerCamera ? playerCamera.TransformPoint(tongueOriginOffset) : transform.position;
    }

    private void UpdateVisuals()
    {
        if (!lineRenderer.enabled) return;

        currentOriginPos = GetTongueOrigin();
        lineRenderer.SetPosition(0, currentOriginPos);

        if (isAnimatingShot)
        {
            // The tip advances at tongueShootSpeed, so a 20-unit shot takes 0.25 s; in pull modes
            // it chases a moving grapplePoint.
            currentTipPos = Vector3.MoveTowards(currentTipPos, grapplePoint, tongueShootSpeed * Time.deltaTime);
            lineRenderer.SetPosition(1, currentTipPos);
            
            if (Vector3.Distance(currentTipPos, grapplePoint) < 0.1f)
            {
                isAnimatingShot = false; 
            }
        }
        else
        {
            lineRenderer.SetPosition(1, grapplePoint);
            float totalLength = Vector3.Distance(currentOriginPos, grapplePoint);
            // Texture repeats scale with length, so a 10-unit tongue at tiling 2 repeats 20 times
            // and the texel size stays constant.
            lineRenderer.material.mainTextureScale = new Vector2(totalLength * textureTiling, 1f);
        }
    }
}
