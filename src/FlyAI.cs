/*
 * Drives a flying enemy as a state machine that floats on a Rigidbody and borrows a NavMeshAgent
 * only for path corners. Each frame, Update runs HandleAI to pick the state from vision, hearing
 * and the shared alert, then sets the sprite and look direction from that state. FixedUpdate turns
 * the state into forces or direct velocity. The attack states (windup, dash, burst) are advanced
 * only by the physics step and by OnCollisionEnter, and HandleAI leaves them alone until they hand
 * control back to Chase. Aggression multipliers, fixed in Awake, scale speeds, cooldowns and
 * reaction delays.
 */
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Awake uses the Rigidbody and NavMeshAgent from GetComponent without null checks, so these
/// attributes are what keep those references present.
/// </summary>
[RequireComponent(typeof(SpriteRenderer), typeof(Rigidbody), typeof(CapsuleCollider))]
[RequireComponent(typeof(NavMeshAgent))]
public class FlyAI : MonoBehaviour
{
    /// <summary>
    /// Read only in Awake through ApplyAggressionSettings, so changing the field later does not
    /// change the multipliers.
    /// </summary>
    public enum AggressionLevel { Low, Medium, High }
    /// <summary>
    /// Decides which attacks HandleAI may start in Chase. For RangedOnly it also widens the
    /// distance at which Chase stops approaching and starts orbiting.
    /// </summary>
    public enum EnemyType { MeleeOnly, RangedOnly, Hybrid }

    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private Transform player;
    /// <summary>
    /// Aim point for attacks, attack distance and the orbit centre; Awake falls back to the main
    /// camera. HandleAI and HandlePhysicsMovement return at once while player or this is missing.
    /// </summary>
    [SerializeField] private Transform playerHead;
    [SerializeField] private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Supplies the patrol points and the pingPong and loop flags read by NextPoint. With no
    /// points, Patrol and Return just hover in place.
    /// </summary>
    [SerializeField] private AIPath pathSource;
    /// <summary>
    /// Ranged attacks start only when this is set, and FireProjectile gives velocity only to a
    /// Rigidbody found on the spawned copy.
    /// </summary>
    [SerializeField] private GameObject projectilePrefab;

    [Header("=== ТИП И АГРЕССИЯ ===")]
    [SerializeField] private EnemyType enemyType = EnemyType.Hybrid;
    [Tooltip("Влияет на скорость и частоту атак")]
    [SerializeField] private AggressionLevel aggressionLevel = AggressionLevel.Medium;

    [Header("=== ВИЗУАЛ ===")]
    [SerializeField] private Sprite frontSprite;
    [SerializeField] private Sprite sideBackSprite;
    [SerializeField] private Sprite attackSprite;
    [SerializeField] private Sprite rangedSprite;

    /// <summary>
    /// acceleration is the base force magnitude. Normal movement uses it times speedMultiplier, the
    /// windup uses about 1.28 times that, hovering uses half of it unscaled, and the patrol-point
    /// hold uses 0.2 times it.
    /// </summary>
    [Header("=== ФИЗИКА ПОЛЕТА ===")]
    [SerializeField] private float acceleration = 25f;
    /// <summary>
    /// Velocity caps applied in MoveToTarget, all times speedMultiplier: maxSpeed for Patrol,
    /// Return and Investigate, chaseSpeed in Chase (12 * 1.3 = 15.6 on High). dashSpeed is assigned
    /// straight to the velocity during the dash.
    /// </summary>
    [SerializeField] private float maxSpeed = 8f;
    [SerializeField] private float chaseSpeed = 12f;
    [SerializeField] private float dashSpeed = 25f;
    
    [SerializeField] private float airDrag = 2f;
    /// <summary>
    /// stopDrag replaces airDrag while waiting, hovering, searching or shooting, so the enemy
    /// settles instead of coasting.
    /// </summary>
    [SerializeField] private float stopDrag = 5f;
    /// <summary>
    /// Arrival radius at a patrol point, measured to the point itself before the wobble offset is
    /// added.
    /// </summary>
    [SerializeField] private float stoppingDistance = 0.8f;

    [Header("=== БОЙ (MELEE) ===")]
    [SerializeField] private float attackDamage = 15f;
    /// <summary>
    /// Distance from this enemy to playerHead within which a melee windup may begin.
    /// </summary>
    [SerializeField] private float meleeRange = 6f;
    /// <summary>
    /// Applied after a dash hits the player or a burst finishes, scaled by cooldownMultiplier. A
    /// wall hit or a dash timeout uses a fixed 1.5 instead.
    /// </summary>
    [SerializeField] private float attackCooldown = 2f;
    /// <summary>
    /// Scaled by reactionMultiplier: 0.5 s on Medium, 0.6 s on Low, 0.25 s on High.
    /// </summary>
    [SerializeField] private float windupTime = 0.5f;
    [SerializeField] private float dashDuration = 1f;
    /// <summary>
    /// Used as a Slerp fraction of fixedDeltaTime * homingStrength per step; with a 0.02 s step, 5
    /// turns the dash 10% of the remaining angle toward the head each step.
    /// </summary>
    [SerializeField] private float homingStrength = 5f;

    [Header("=== БОЙ (RANGED) ===")]
    [SerializeField] private float rangedRange = 15f;
    /// <summary>
    /// Set as the projectile's speed; the slight random aim offset makes the actual speed vary a
    /// little around it.
    /// </summary>
    [SerializeField] private float projectileSpeed = 15f;
    /// <summary>
    /// Probability of starting a burst on a given frame when only shooting is possible.
    /// </summary>
    [SerializeField] private float rangedChance = 0.7f;
    /// <summary>
    /// Shots per burst. burstInterval, times cooldownMultiplier, separates them, and the first shot
    /// fires on the first physics step.
    /// </summary>
    [SerializeField] private int burstCount = 3;
    [SerializeField] private float burstInterval = 0.3f;

    [Header("=== ПОВЕДЕНИЕ (ХАОС) ===")]
    [SerializeField] private float waitTime = 1f;
    /// <summary>
    /// Search lasts this long, counted down by HandleAI, before the enemy returns to its path.
    /// </summary>
    [SerializeField] private float searchDuration = 4f;
    /// <summary>
    /// Radians per second added to searchAngle, which both the vision sweep and the sprite choice
    /// read.
    /// </summary>
    [SerializeField] private float searchRotationSpeed = 5f;
    /// <summary>
    /// Each axis of the wobble is a Perlin sample minus 0.5 times this intensity, so roughly ±1
    /// unit at 2; Chase halves it. drunkSpeed scales how fast the samples change.
    /// </summary>
    [SerializeField] private float drunkIntensity = 2f;
    [SerializeField] private float drunkSpeed = 4f;
    /// <summary>
    /// Radians per second, times speedMultiplier, added to orbitAngle in Chase; orbitRadius is the
    /// mean ring distance before the ±1.5 breathing term.
    /// </summary>
    [SerializeField] private float orbitSpeed = 2.5f;
    [SerializeField] private float orbitRadius = 3.5f;

    [Header("=== СЛУХ (INVESTIGATE) ===")]
    [SerializeField] private float investigateTime = 10f;
    /// <summary>
    /// Seconds of continuous full hearing before Investigate escalates to Chase, times
    /// reactionMultiplier: 5 s on Medium, 2.5 s on High, 6 s on Low.
    /// </summary>
    [SerializeField] private float noiseAggroThreshold = 5f;

    /// <summary>
    /// AttackWindup, AttackDash and RangedAttack are left only by HandlePhysicsMovement or
    /// OnCollisionEnter, because HandleAI returns early in those states.
    /// </summary>
    private enum AIState { Patrol, Chase, Search, Return, AttackWindup, AttackDash, RangedAttack, Investigate }
    
    private Rigidbody rb;
    private NavMeshAgent agent;
    private AIVision vision;
    private AIHearing hearing;
    private StealthManager stealthManager;
    private FlyAudio audioController;

    private AIState currentState;
    private Vector3 chaseTarget;
    /// <summary>
    /// Set toward the head when the dash starts, bent by homing each step, and reversed for the
    /// recoil impulse on a hit.
    /// </summary>
    private Vector3 dashDirection;
    
    /// <summary>
    /// Index into pathSource.points, moved only by NextPoint.
    /// </summary>
    private int currentPointIndex;
    /// <summary>
    /// Shared by the patrol-point pause and the hold on a partial sighting; MoveToTarget counts it
    /// down only at a patrol point.
    /// </summary>
    private float waitTimer;
    /// <summary>
    /// Counts down in Update and may go below zero. Any positive value blocks starting an attack.
    /// </summary>
    private float attackTimer;
    /// <summary>
    /// Holds the windup time left, then is reused for the dash time left; both count down in
    /// FixedUpdate.
    /// </summary>
    private float stateTimer;
    private bool isWaiting;
    /// <summary>
    /// Random per instance so that several enemies sample different parts of the Perlin field and
    /// do not wobble in step.
    /// </summary>
    private float noiseOffsetX, noiseOffsetY, noiseOffsetZ;
    /// <summary>
    /// Last direction of travel, kept while speed is near zero. HandleVisuals uses it to judge
    /// facing.
    /// </summary>
    private Vector3 moveDirection;
    
    /// <summary>
    /// Countdown for both Search and Investigate; only one of those states is active at a time.
    /// </summary>
    private float searchTimer;
    private float searchAngle;
    private float orbitAngle;

    private bool movingForward = true;
    /// <summary>
    /// Orbit time that must pass in Chase before an attack may start; Update runs it down only
    /// while in Chase.
    /// </summary>
    private float circleTimer;
    private int currentBurstShot;
    private float burstTimer;
    /// <summary>
    /// Continuous seconds at full hearing; cleared whenever neither full sight nor full hearing
    /// holds.
    /// </summary>
    private float noiseDurationTimer;
    
    /// <summary>
    /// Any collider on the Default or Wall layers along the line to the head prevents an attack
    /// from starting that frame.
    /// </summary>
    private int cachedLosMask;

    /// <summary>
    /// Defaults match Medium until ApplyAggressionSettings runs.
    /// </summary>
    private float speedMultiplier = 1f;
    private float cooldownMultiplier = 1f;
    private float reactionMultiplier = 1f;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        agent = GetComponent<NavMeshAgent>();
        vision = GetComponent<AIVision>();
        hearing = GetComponent<AIHearing>();
        audioController = GetComponent<FlyAudio>();
        
        // Computed once here so that the per-frame line-of-sight check does not look up layer
        // names.
        cachedLosMask = LayerMask.GetMask("Default", "Wall");

        if (spriteRenderer == null) spriteRenderer = GetComponent<SpriteRenderer>();
        if (pathSource == null) pathSource = GetComponent<AIPath>();

        // Настройка физики
        rb.isKinematic = false;
        // With gravity off the enemy floats and sinks only through applied forces. Frozen rotation
        // keeps collisions from spinning it, since HandleVisuals sets the yaw directly.
        rb.useGravity = false;
        rb.linearDamping = airDrag;
        rb.freezeRotation = true;

        // The agent never moves the transform. Update writes the body's position back into
        // agent.nextPosition so its path corners stay computed from where the enemy really is.
        agent.updatePosition = false;
        agent.updateRotation = false;

        noiseOffsetX = Random.Range(0f, 100f);
        noiseOffsetY = Random.Range(0f, 100f);
        noiseOffsetZ = Random.Range(0f, 100f);
        // Random start on the orbit ring so that enemies circling the same player are spread
        // apart.
        orbitAngle = Random.Range(0f, 360f);

        // Авто-поиск игрока
        if (player == null)
        {
            // If several PlayerController objects exist, whichever one this lookup returns becomes
            // the target.
            PlayerController pController = FindFirstObjectByType<PlayerController>();
            if (pController) player = pController.transform;
        }
        if (playerHead == null && Camera.main) playerHead = Camera.main.transform;

        // Runs last in Awake; the multipliers stay fixed from here on.
        ApplyAggressionSettings();
    }

    private void Start()
    {
        // Taken in Start, after every scene object's Awake, so a singleton set in Awake is
        // available. The null checks elsewhere skip reporting if there is none.
        stealthManager = StealthManager.Instance; 
    }

    #region Main Loop
    void Update()
    {
        // HandleAI runs first so that the sprite and look direction in the same frame reflect the
        // newly chosen state.
        HandleAI();
        HandleVisuals();
        UpdateVisionDirection();

        if (attackTimer > 0) attackTimer -= Time.deltaTime;
        
        if (currentState == AIState.Chase && circleTimer > 0f)
        {
            circleTimer -= Time.deltaTime;
        }
        
        // Keeps the agent on the Rigidbody's position, because updatePosition is off.
        if (agent.enabled) agent.nextPosition = transform.position;
    }

    void FixedUpdate()
    {
        HandlePhysicsMovement();
    }
    #endregion
    
    /// <summary>
    /// Only a collision during the dash matters. A hit on the player deals damage; any other
    /// contact aborts the dash.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (currentState == AIState.AttackDash)
        {
            PlayerController hitPlayer = collision.gameObject.GetComponent<PlayerController>();
            
            if (hitPlayer != null)
            {
                hitPlayer.TakeDamage(attackDamage);
                // Recoil impulse of 15 opposite the dash so the enemy bounces off instead of
                // sticking to the player.
                rb.AddForce(-dashDirection * 15f, ForceMode.Impulse);
                currentState = AIState.Chase;
                // For example 2 s on Medium or 1.2 s on High before another attack, plus the new
                // orbit time.
                attackTimer = attackCooldown * cooldownMultiplier;
                ResetCircleTimer();
            }
            else
            {
                // Столкновение со стеной/телом - прерывание атаки
                currentState = AIState.Chase;
                // Stops dead and waits 1.5 s times cooldownMultiplier, shorter than a hit's
                // cooldown at the defaults.
                attackTimer = 1.5f * cooldownMultiplier;
                rb.linearVelocity = Vector3.zero;
                ResetCircleTimer();
            }
        }
    }
    #region сложность
    /// <summary>
    /// speedMultiplier scales forces and caps, cooldownMultiplier scales cooldowns, burst spacing
    /// and orbit time, and reactionMultiplier scales the windup, hearing threshold and sighting
    /// pause.
    /// </summary>
    private void ApplyAggressionSettings()
    {
        switch (aggressionLevel)
        {
            case AggressionLevel.Low:
                speedMultiplier = 0.8f;    // -20% скорости
                cooldownMultiplier = 1.5f; // +50% кулдаун
                reactionMultiplier = 1.2f; // -20% скорость реакции
                break;
            case AggressionLevel.Medium: 
                // Стандарт
                speedMultiplier = 1f;
                cooldownMultiplier = 1f;
                reactionMultiplier = 1f;
                break;
            case AggressionLevel.High:
                speedMultiplier = 1.3f;
                cooldownMultiplier = 0.6f;
                reactionMultiplier = 0.5f;
                break;
        }
    }
    #endregion
    #region BrainSystem
    /// <summary>
    /// EnemyHealth (при ударе) и TongueGrappleSystem (при отпускании языка) вызывают это, чтобы враг сразу "узнал" игрока.
    /// </summary>
    public void TriggerAggro()
    {
        // Если мы уже в бою или атакуем, не прерываем
        if (currentState == AIState.AttackDash || currentState == AIState.AttackWindup || currentState == AIState.RangedAttack) 
            return;

        // Переключаемся напрямую в погоню
        currentState = AIState.Chase;
        
        // Сбрасываем таймер поиска
        searchTimer = 0f; 

        // Важно: сбросить таймер круга ПРИ ПЕРЕХОДЕ в Chase
        ResetCircleTimer(); 
        
        // Резко поворачиваемся на игрока
        if (vision) vision.SetLookDirection((player.position - transform.position).normalized);
        
        // Дополнительно репортим в менеджер, чтобы позвать друзей
        if (stealthManager) stealthManager.ReportPlayer(transform.position);
    }
    
    /// <summary>
    /// Picks the orbit time uniformly between 1.5 and 3 times cooldownMultiplier: 0.9 to 1.8 s on
    /// High, 2.25 to 4.5 s on Low.
    /// </summary>
    private void ResetCircleTimer()
    {
        float minTime = 1.5f * cooldownMultiplier;
        float maxTime = 3f * cooldownMultiplier;
        circleTimer = Random.Range(minTime, maxTime);
    }    
    #endregion
    #region AIfunctions
    /// <summary>
    /// Priority order each frame: full sight, full hearing, partial sight, global alert, then
    /// falling back. After that come the Search and Return timeouts and, in Chase, the choice of
    /// attack.
    /// </summary>
    private void HandleAI()
    {
        // Without both references the state stays frozen.
        if (!player || !playerHead) return;
        
        // Блокировка логики во время анимации атаки (Windup/Dash)
        if (currentState == AIState.AttackWindup || currentState == AIState.AttackDash || currentState == AIState.RangedAttack)
        {
            return; 
        }

        // Awareness of 0.99 or more counts as full; only then does sight switch to Chase and
        // report the player's position.
        if (vision && vision.CanSeePlayer && vision.Awareness >= 0.99f)
        {
            // Важно: сбросить таймер круга ПРИ ПЕРЕХОДЕ в Chase
            if (currentState != AIState.Chase)
            {
                ResetCircleTimer();
            }
            currentState = AIState.Chase;
            searchTimer = 0f;
            if (stealthManager) stealthManager.ReportPlayer(player.position);
        }
        else if (hearing && hearing.HearingLevel >= 0.99f)
        {
            // Grows by the frame time only while hearing stays at full level.
            noiseDurationTimer += Time.deltaTime; 
            // Здесь threshold тоже применяем, чтобы тугие враги слушали дольше
            if (noiseDurationTimer > noiseAggroThreshold * reactionMultiplier)
            {
                currentState = AIState.Chase;
                if (stealthManager) stealthManager.ReportPlayer(player.position);
            }
            else
            {
                if (currentState != AIState.Chase) 
                {
                    currentState = AIState.Investigate;
                    // Refilled every frame that the noise is still heard, so the Investigate
                    // countdown effectively starts when the noise stops.
                    searchTimer = investigateTime; 
                }
            }
        }
        else
        {
            // Any lapse in hearing restarts the accumulation for the threshold.
            noiseDurationTimer = 0f; 

            // Если мы увидели игрока (Видит), но мы не в Chase
            if (vision && vision.CanSeePlayer && currentState != AIState.Chase)
            {
                // Тормозим и смотрим на игрока
                rb.linearDamping = stopDrag; 
                Vector3 lookDir = (player.position - transform.position).normalized;
                if (vision) vision.SetLookDirection(lookDir);

                // Seeing the player without full awareness stops the enemy and damps it; MoveToTarget
                // holds it while the sighting lasts. At a waypoint the wait left becomes
                // 0.2 * reactionMultiplier seconds, e.g. 0.1 s on High.
                waitTimer = 0.2f * reactionMultiplier; // Реакция на увиденного врага
                isWaiting = true;
            }
            else if (stealthManager && stealthManager.GlobalAlert)
            {
                // An enemy already searching stays in Search until its timer expires, even under a
                // global alert.
                if (currentState != AIState.Chase)
                {
                    // Within 3 units of the last reported position the enemy searches there.
                    // Farther away it switches to Chase, whose movement heads for the player's
                    // head rather than that position.
                    if (Vector3.Distance(transform.position, stealthManager.LastKnownPlayerPos) < 3f && currentState != AIState.Search)
                    {
                        currentState = AIState.Search;
                        searchTimer = searchDuration;
                    }
                    else if (currentState != AIState.Search)
                    {
                        currentState = AIState.Chase;
                    }
                }
            }
            else if (currentState != AIState.Patrol)
            {
                // Мы не видим игрока и не слышим шума. 
                // Проверяем, действительно ли угроза миновала.
                // Враг должен вернуться, ТОЛЬКО ЕСЛИ:
                // 1. GlobalAlert выключен (StealthManager не сообщает о потере цели)
                // ИЛИ
                // 2. Наш личный таймер Investigate закончился.
                
                bool alertCooldownOver = !stealthManager || !stealthManager.GlobalAlert;

                // Investigate counts down only on frames with no full hearing, no sighting and no
                // global alert.
                if (currentState == AIState.Investigate)
                {
                    searchTimer -= Time.deltaTime;
                    if (searchTimer <= 0f)
                    {
                        currentState = AIState.Return; // Наш таймер истек, возвращаемся
                    }
                }
                else if (alertCooldownOver) 
                {
                    // Мы были в Chase или Search, но менеджер сказал, что тревога спала
                    currentState = AIState.Return;
                }
            }
        }
        
        // Runs whatever branch was taken above, so Search always ends after searchDuration.
        if (currentState == AIState.Search)
        {
            searchTimer -= Time.deltaTime;
            if (searchTimer <= 0f)
            {
                currentState = AIState.Return;
            }
        }
        
        if (currentState == AIState.Return)
        {
            if (pathSource && pathSource.points.Count > 0)
            {
                if (Vector3.Distance(transform.position, pathSource.points[currentPointIndex]) < 2f)
                {
                    currentState = AIState.Patrol;
                }
            }
            else
            {
                currentState = AIState.Patrol; 
            }
        }

        if (currentState == AIState.Chase)
        {
            float dist = Vector3.Distance(transform.position, playerHead.position);

            // Both the attack cooldown and the orbit time must have run out.
            if (attackTimer > 0 || circleTimer > 0f) return; 
            
            if (Physics.Linecast(transform.position, playerHead.position, cachedLosMask)) return;
            
            // Out of range for its type, nothing starts and the enemy keeps orbiting.
            if (enemyType == EnemyType.MeleeOnly && dist <= meleeRange)
            {
                StartMeleeAttack();
            }
            else if (enemyType == EnemyType.RangedOnly && dist <= rangedRange)
            {
                if (projectilePrefab != null) StartRangedAttack();
            }
            else if (enemyType == EnemyType.Hybrid)
            {
                bool canMelee = dist <= meleeRange;
                bool canShoot = dist <= rangedRange && projectilePrefab != null;
                
                // Where both ranges overlap, 30% of decisions shoot and the rest dash.
                if (canMelee && canShoot)
                {
                    // В зоне пересечения отдаем приоритет ближнему бою,
                    // но оставляем шанс (30%) выстрелить, чтобы бой не был только рукопашным.
                    if (Random.value < 0.3f) 
                    {
                        StartRangedAttack();
                    }
                    else
                    {
                        StartMeleeAttack();
                    }
                }
                else if (canMelee)
                {
                    StartMeleeAttack();
                }
                else if (canShoot)
                {
                    // Если подошли на дистанцию выстрела, определяем по шансу
                    if (Random.value < rangedChance)
                    {
                        // The roll repeats every frame while in range, so a miss delays the burst
                        // rather than cancelling it.
                        StartRangedAttack();
                    }
                }
            }
        }
    }

    private void StartMeleeAttack()
    {
        currentState = AIState.AttackWindup;
        // The sound check in the physics step compares against this same product, so the two must
        // stay in agreement.
        stateTimer = windupTime * reactionMultiplier;
    }

    private void StartRangedAttack()
    {
        currentState = AIState.RangedAttack;
        currentBurstShot = 0;
        // Zero makes the first shot fire on the next physics step.
        burstTimer = 0f; 
    }

    
    #endregion

    #region Physics Movement

    /// <summary>
    /// Each state returns on its own path. Only Investigate, Chase, Return and Patrol reach
    /// MoveToTarget at the end.
    /// </summary>
    private void HandlePhysicsMovement()
    {
        if (!player || !playerHead) return;

        if (currentState == AIState.RangedAttack)
        {
            rb.linearDamping = stopDrag;
            // A constant upward push of 5 while the enemy hovers and fires.
            rb.AddForce(Vector3.up * 5f); 

            Vector3 dirToPlayer = (playerHead.position - transform.position);
            
            if (vision) vision.SetLookDirection(dirToPlayer);

            burstTimer -= Time.fixedDeltaTime;
            if (burstTimer <= 0f)
            {
                FireProjectile();
                if (audioController) audioController.PlayRangeSound();
                
                // For example 0.3 * 0.6 = 0.18 s between shots on High. After the last shot the
                // enemy goes back to Chase with a full cooldown.
                burstTimer = burstInterval * cooldownMultiplier;
                currentBurstShot++;
                
                if (currentBurstShot >= burstCount)
                {
                    currentState = AIState.Chase;
                    attackTimer = attackCooldown * cooldownMultiplier;
                    ResetCircleTimer();
                }
            }
            return; 
        }

        if (currentState == AIState.AttackWindup)
        {
            // Проверяем: если таймер только начался (тот же кадр или почти тот же)
            if (stateTimer > (windupTime * reactionMultiplier - Time.fixedDeltaTime))
            {
                // Запускаем звук ОДИН раз в начале
                audioController?.PlayDashSound();
            }

            // The sound check passes only before the first decrement: with 0.5 s and a 0.02 s
            // step, 0.5 > 0.48 holds, but afterwards 0.48 > 0.48 fails.
            stateTimer -= Time.fixedDeltaTime;

            Vector3 backDir = (transform.position - playerHead.position).normalized;
            Vector3 liftDir = Vector3.up * 0.8f;
            // Backward unit vector plus 0.8 up, so the enemy pulls away and rises during the
            // windup.
            Vector3 windupForce = backDir + liftDir;
            rb.AddForce(windupForce * acceleration * speedMultiplier);

            Vector3 lookDir = (playerHead.position - transform.position);
            if (vision) vision.SetLookDirection(lookDir);

            if (stateTimer <= 0)
            {
                currentState = AIState.AttackDash;
                Vector3 targetPos = playerHead.position;
                dashDirection = (targetPos - transform.position).normalized;
                // Velocity is assigned rather than accelerated, so the dash reaches full speed at
                // once; stateTimer then counts the dash time.
                rb.linearVelocity = dashDirection * dashSpeed * speedMultiplier;
                stateTimer = dashDuration;
            }
            return; 
        }
        
        else if (currentState == AIState.AttackDash)
        {
            stateTimer -= Time.fixedDeltaTime;
            Vector3 targetDir = (playerHead.position - transform.position).normalized;
            // Homing bends the current heading toward the head each step without ever turning
            // fully.
            dashDirection = Vector3.Slerp(dashDirection, targetDir, Time.fixedDeltaTime * homingStrength);
            rb.linearVelocity = dashDirection * dashSpeed * speedMultiplier;
            // Timeout
            if (stateTimer <= 0)
            {
                currentState = AIState.Chase;
                attackTimer = 1.5f * cooldownMultiplier;
                // On timeout, speed is halved and a 1.5 s cooldown, times cooldownMultiplier,
                // applies.
                rb.linearVelocity *= 0.5f; 
                ResetCircleTimer();
            }
            return; 
        }
        
        else if (currentState == AIState.Search)
        {
             // Search hovers around the enemy's current position while UpdateVisionDirection
             // sweeps the view.
             ApplyHoverForce(transform.position);
             return; 
        }

        Vector3 targetPosition = transform.position;
        float currentSpeedLimit = maxSpeed * speedMultiplier;

        if (currentState == AIState.Investigate)
        {
            // Off the NavMesh the destination cannot be used, so the enemy flies straight toward
            // the player's position.
            if (agent.isOnNavMesh)
            {
                // Ставим цель строго на позицию игрока.
                agent.SetDestination(player.position); 
                
                // Вычисляем, куда двигаться сейчас
                targetPosition = GetFlyPositionFromAgent(); 
            }
            else
            {
                // Если нет сетки, летим прямо на игрока
                targetPosition = player.position;
            }
        }
        else if (currentState == AIState.Chase)
        {
            // В режиме погони игнорируем NavMeshAgent как путь
            // и кружим вокруг игрока.

            orbitAngle += Time.fixedDeltaTime * orbitSpeed * speedMultiplier;

            Vector3 playerPos = playerHead.position;

            // The ring distance breathes between orbitRadius - 1.5 and orbitRadius + 1.5, that is
            // 2 to 5 at the defaults.
            float breathOffset = Mathf.Sin(Time.time * 3f) * 1.5f;
            float currentDistance = orbitRadius + breathOffset;

            float verticalWave = Mathf.Cos(Time.time * 4f) * 2f;

            // The ring point sits 0.5 times its distance above the head, plus a vertical wave of
            // ±2.
            Vector3 offset = new Vector3(
                Mathf.Sin(orbitAngle),
                0.5f,
                Mathf.Cos(orbitAngle)
            ) * currentDistance;
            offset.y += verticalWave;

            float currentDist = Vector3.Distance(transform.position, playerHead.position);
            
            // Beyond this distance the enemy flies at a point 2 units above the head instead of
            // orbiting. The distance is 8 by default, or 12 for RangedOnly at the default range.
            float safetyThreshold = (enemyType == EnemyType.RangedOnly) ? (rangedRange * 0.8f) : 8f;

            if (currentDist > safetyThreshold)
            {
                // Летим к игроку
                targetPosition = playerHead.position + Vector3.up * 2f;
            }
            else
            {
                // Кружим, но цель кольца ставим строго на игрока + смещение
                targetPosition = playerPos + offset;
            }

            currentSpeedLimit = chaseSpeed * speedMultiplier;
        }
        else if (currentState == AIState.Return || currentState == AIState.Patrol)
        {
            // Патруль тоже естественно использует NavMeshAgent, так как ему нужны обходы
            if (pathSource && pathSource.points.Count > 0)
            {
                // With a NavMesh the enemy follows the agent's corners; otherwise it flies
                // straight at the point.
                if (agent.isOnNavMesh)
                {
                    agent.SetDestination(pathSource.points[currentPointIndex]);
                    targetPosition = GetFlyPositionFromAgent();
                }
                else
                {
                    targetPosition = pathSource.points[currentPointIndex];
                }
            }
            else
            {
                ApplyHoverForce(transform.position);
                return;
            }
        }

        MoveToTarget(targetPosition, currentSpeedLimit);
    }

    // Хелпер для более высокого полета над землей при следовании по пути
    private Vector3 GetFlyPositionFromAgent()
    {
        // steeringTarget is the agent's next corner on its path; lifting it 2 units makes the
        // enemy fly above the walkable surface along that path.
        float flyHeight = 2f; 
        return agent.steeringTarget + Vector3.up * flyHeight; 
    }

    private void FireProjectile()
    {
        if (!projectilePrefab) return;

        Vector3 targetPos = playerHead.position;

        // Spawned 0.5 units along transform.forward, which HandleVisuals keeps turned horizontally
        // toward the player.
        GameObject proj = Instantiate(projectilePrefab, transform.position + (transform.forward * 0.5f), Quaternion.identity);
        Rigidbody projectileRb = proj.GetComponent<Rigidbody>();
        
        Vector3 direction = (targetPos - transform.position).normalized;
        // The jitter is not renormalized, so both the aim and the speed vary slightly from shot to
        // shot.
        direction += Random.insideUnitSphere * 0.05f; 

        if (projectileRb)
        {
            projectileRb.linearVelocity = direction * projectileSpeed;
        }
    }

    private void MoveToTarget(Vector3 targetBase, float speedLimit)
    {
        // Half wobble in Chase keeps the orbit readable.
        float currentDrunkIntensity = (currentState == AIState.Chase) ? drunkIntensity * 0.5f : drunkIntensity;

        float time = Time.time * drunkSpeed;
        Vector3 noiseOffset = new Vector3(
            Mathf.PerlinNoise(time, noiseOffsetX) - 0.5f,
            Mathf.PerlinNoise(noiseOffsetY, time) - 0.5f,
            Mathf.PerlinNoise(time, noiseOffsetZ) - 0.5f
        ) * currentDrunkIntensity;

        Vector3 finalTarget = targetBase + noiseOffset;

        // Distance is taken to the target without wobble, so arrival at a patrol point does not
        // flicker.
        float dist = Vector3.Distance(transform.position, targetBase);
        Vector3 directionToTarget = (finalTarget - transform.position).normalized;

        // The first step at a point starts the pause. Later steps count it down while a weak pull
        // holds the enemy near the point, then NextPoint advances.
        if (currentState == AIState.Patrol && dist < stoppingDistance)
        {
            rb.linearDamping = stopDrag;

            if (!isWaiting)
            {
                isWaiting = true;
                waitTimer = waitTime;
            }
            else
            {
                waitTimer -= Time.fixedDeltaTime;
                rb.AddForce(directionToTarget * acceleration * 0.2f);
                if (waitTimer <= 0) NextPoint();
            }
        }
        else if (isWaiting && currentState != AIState.Chase && vision && vision.CanSeePlayer)
        {
            // A sighting without full awareness holds the enemy, damped, while it looks.
            rb.linearDamping = stopDrag;
        }
        else
        {
            // Any movement clears the pause and restores the normal drag before pushing toward the
            // target.
            isWaiting = false;
            rb.linearDamping = airDrag;

            rb.AddForce(directionToTarget * acceleration * speedMultiplier);

            if (rb.linearVelocity.magnitude > speedLimit)
                rb.linearVelocity = rb.linearVelocity.normalized * speedLimit;
        }
        
        // Below a speed of about 0.32 the previous heading is kept, so the sprite does not flip
        // while the enemy nearly stands still.
        if (rb.linearVelocity.sqrMagnitude > 0.1f) 
            moveDirection = rb.linearVelocity.normalized;
    }

    /// <summary>
    /// Same wobble at full intensity but with half force and high drag, so the enemy drifts gently
    /// around the given centre.
    /// </summary>
    private void ApplyHoverForce(Vector3 centerPos)
    {
        float time = Time.time * drunkSpeed;
        Vector3 noiseOffset = new Vector3(
            Mathf.PerlinNoise(time, noiseOffsetX) - 0.5f,
            Mathf.PerlinNoise(noiseOffsetY, time) - 0.5f,
            Mathf.PerlinNoise(time, noiseOffsetZ) - 0.5f
        ) * drunkIntensity;
        
        Vector3 targetPos = centerPos + noiseOffset;
        Vector3 dir = (targetPos - transform.position).normalized;
        rb.AddForce(dir * acceleration * 0.5f);
        rb.linearDamping = stopDrag;
    }

    private void NextPoint()
    {
        // Clearing the flag lets the next MoveToTarget step move again.
        isWaiting = false;
        if (pathSource == null) return;

        if (pathSource.pingPong)
        {
            if (movingForward)
            {
                currentPointIndex++;
                if (currentPointIndex >= pathSource.points.Count)
                {
                    // Ping-pong with 4 points runs 0,1,2,3,2,1,0,1 and so on. Max and Min keep a
                    // single point at index 0.
                    currentPointIndex = Mathf.Max(0, pathSource.points.Count - 2);
                    movingForward = false;
                }
            }
            else
            {
                currentPointIndex--;
                if (currentPointIndex < 0)
                {
                    currentPointIndex = Mathf.Min(1, pathSource.points.Count - 1);
                    movingForward = true;
                }
            }
        }
        else
        {
            currentPointIndex++;
            if (currentPointIndex >= pathSource.points.Count)
            {
                // Without loop the index stays on the last point, so the enemy keeps pausing
                // there.
                if (pathSource.loop) currentPointIndex = 0;
                else currentPointIndex = pathSource.points.Count - 1;
            }
        }
    }
    #endregion
    
    private void HandleVisuals()
    {
        if (!player || !spriteRenderer) return;

        Vector3 dirToPlayer = (player.position - transform.position);
        dirToPlayer.y = 0;
        if (dirToPlayer.sqrMagnitude > 0.01f)
        {
            // Only the yaw follows the player, so the sprite always faces the player horizontally.
            transform.rotation = Quaternion.LookRotation(dirToPlayer);
        }

        if (currentState == AIState.RangedAttack)
        {
            if (rangedSprite) spriteRenderer.sprite = rangedSprite;
            return;
        }

        if (currentState == AIState.AttackWindup || currentState == AIState.AttackDash)
        {
            if (attackSprite) spriteRenderer.sprite = attackSprite;
            return;
        }

        if (currentState == AIState.Chase)
        {
            spriteRenderer.sprite = frontSprite;
            return;
        }

        // While paused the reference is the direction to the player, which always yields the front
        // sprite; otherwise it is the travel heading.
        Vector3 forwardRef = isWaiting ? dirToPlayer.normalized : moveDirection;
        forwardRef.y = 0;
        
        if (currentState == AIState.Search)
        {
             forwardRef = new Vector3(Mathf.Sin(searchAngle), 0, Mathf.Cos(searchAngle));
        }

        Vector3 dirToPlayerNorm = dirToPlayer.normalized;
        dirToPlayerNorm.y = 0;

        float angle = Vector3.SignedAngle(forwardRef, dirToPlayerNorm, Vector3.up);

        // Within 45 degrees of heading toward the player shows the front sprite; any other heading
        // shows the side or back sprite.
        if (Mathf.Abs(angle) < 45f)
        {
            spriteRenderer.sprite = frontSprite;
        }
        else
        {
            spriteRenderer.sprite = sideBackSprite;
        }
    }

    private void UpdateVisionDirection()
    {
        if (!vision) return;

        // Combat states look at the player's position. Otherwise the enemy looks along its
        // velocity above a speed of about 0.71, or sweeps while searching. Other cases leave the
        // look direction unchanged.
        if (currentState == AIState.Chase || 
            currentState == AIState.AttackWindup || 
            currentState == AIState.AttackDash ||
            currentState == AIState.RangedAttack)
        {
             Vector3 lookDir = player.position - transform.position;
             vision.SetLookDirection(lookDir);
        }
        else if (rb.linearVelocity.sqrMagnitude > 0.5f && currentState != AIState.Search) 
        {
            vision.SetLookDirection(rb.linearVelocity);
        }
        else if (currentState == AIState.Search)
        {
            searchAngle += Time.deltaTime * searchRotationSpeed;
            Vector3 lookDir = new Vector3(Mathf.Sin(searchAngle), 0, Mathf.Cos(searchAngle));
            vision.SetLookDirection(lookDir);
        }
    }
}
