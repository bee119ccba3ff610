/*
 * Protects a Rigidbody from passing through geometry at speed, shapes its damping on and off the
 * ground, pushes it out of overlaps and plays a 3D sound on contact. Awake measures the collider
 * and sets up the AudioSource and Rigidbody. Every FixedUpdate then runs one fixed chain: switch
 * collision detection and sweep ahead when fast, blend damping by grounded state, clamp speeds,
 * nudge out of overlaps, and record the last position not inside a wall layer. isFast and
 * wasGrounded carry state between steps, and overlapResults is a scratch buffer shared by both
 * overlap queries.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class AntiTunneling : MonoBehaviour
{
    /// <summary>
    /// Speeds are compared squared against this threshold; above it the body switches to fastMode
    /// and is swept ahead each step.
    /// </summary>
    [Header("=== ЗАЩИТА ОТ ПРОВАЛИВАНИЯ ===")]
    [Tooltip("Скорость, при которой включается точная физика")]
    [SerializeField] private float speedThreshold = 3f;
    
    /// <summary>
    /// Written to the Rigidbody only on the step where speed crosses speedThreshold, not every
    /// step.
    /// </summary>
    [SerializeField] private CollisionDetectionMode fastMode = CollisionDetectionMode.ContinuousDynamic; 
    [SerializeField] private CollisionDetectionMode slowMode = CollisionDetectionMode.Discrete; 
    
    /// <summary>
    /// Enforced in ClampVelocity; the angular cap is also handed to the Rigidbody's own
    /// maxAngularVelocity.
    /// </summary>
    [SerializeField] private float maxVelocity = 25f; 
    [SerializeField] private float maxAngularVelocity = 7f;

    [Header("=== ФИЗИКА ===")]
    // Ground Drag управляет плавностью перехода при ПРИЗЕМЛЕНИИ (импульс сверху ослабнет)
    [SerializeField] private float groundDrag = 4f; 
    
    /// <summary>
    /// Used while airborne and as the starting damping; on the ground damping is eased toward
    /// groundDrag rather than set.
    /// </summary>
    [SerializeField] private float airDrag = 0.1f;
    
    [SerializeField] private float angularDrag = 2f;
    
    [Header("=== АНТИ-ЗАСТРЕВАНИЕ ===")]
    [SerializeField] private bool freezeRotation = true;
    [SerializeField] private bool enableDepenetration = true;
    /// <summary>
    /// Multiplies penetration depth into added velocity, e.g. a 0.05 m overlap at 5 adds 0.25 m/s
    /// along the push direction.
    /// </summary>
    [SerializeField] private float depenetrationForce = 5f;
    /// <summary>
    /// Mask for the ground cast and both overlap queries; the default ~0 includes every layer.
    /// </summary>
    [SerializeField] private LayerMask wallLayers = ~0; 

    [Header("=== ЗВУКИ УДАРА (3D) ===")]
    [SerializeField] private AudioClip impactSound;
    /// <summary>
    /// Compared with collision.relativeVelocity.magnitude, so it is a speed in m/s.
    /// </summary>
    [Tooltip("Минимальная сила удара, чтобы звук вообще сработал")]
    [SerializeField] private float minImpactForce = 0.5f; 
    [Tooltip("Фиксированная громкость звука")]
    [Range(0f, 1f)][SerializeField] private float impactVolume = 1f;
    /// <summary>
    /// Pitch is drawn from 1 ± this value per hit, so 0.1 gives 0.9 to 1.1.
    /// </summary>
    [Tooltip("Случайное изменение тона")]
    [Range(0f, 0.5f)][SerializeField] private float pitchRandomness = 0.1f;

    [Header("=== СТАБИЛЬНОСТЬ ===")]
    [SerializeField] private int solverIterations = 12;
    [SerializeField] private int velocitySolverIterations = 4;
    [SerializeField] private float sleepThreshold = 0.1f;

    private Rigidbody rb;
    private Collider col;
    private AudioSource audioSource;
    
    private Vector3 lastValidPosition;
    /// <summary>
    /// Non-allocating buffer of eight; overlaps beyond eight in one query are not seen.
    /// Depenetration and the stuck check overwrite it in turn.
    /// </summary>
    private Collider[] overlapResults = new Collider[8];
    
    private bool isFast = false;
    /// <summary>
    /// Half height of the world-space bounds, taken as how far below the pivot to probe for ground.
    /// </summary>
    private float distToGround;
    /// <summary>
    /// Largest half-extent, a rough radius that sizes the ground cast and the stuck check.
    /// </summary>
    private float objectRadius;
    private bool wasGrounded = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();
        
        // Настройка AudioSource для ударов
        audioSource = GetComponent<AudioSource>();
        // An existing AudioSource is reused and reconfigured; one is added only when none is
        // present.
        if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.spatialBlend = 1f; // 3D звук
        audioSource.playOnAwake = false;
        audioSource.dopplerLevel = 0f; // Отключаем эффект Доплера
        // Linear rolloff from 1 to 20 units makes impacts silent beyond 20 units.
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.minDistance = 1f;
        audioSource.maxDistance = 20f;

        // Sizes come from the collider's bounds at this moment, so later scale changes are not
        // picked up.
        InitializeColliderBounds();
        ConfigureRigidbody();
        lastValidPosition = transform.position;
    }

    void FixedUpdate()
    {
        // Order matters: the sweep may redirect velocity, damping acts on the result and the clamp
        // runs after both. Depenetration runs after the clamp, so its push can exceed maxVelocity
        // until the next step.
        HandleTunneling(); 
        HandleFriction();       
        ClampVelocity();        

        if (enableDepenetration) HandleDepenetration();
        // The restore point advances only on steps when the core sphere touches nothing on
        // wallLayers.
        if (!IsStuckInWall()) lastValidPosition = transform.position;
    }

    // === ЛОГИКА ЗВУКА УДАРА ===
    void OnCollisionEnter(Collision collision)
    {
        // Проверяем, настроен ли звук в инспекторе
        if (impactSound == null || audioSource == null) return;

        // Считаем силу удара
        float hitForce = collision.relativeVelocity.magnitude;

        // Если удар сильнее порога — играем звук
        if (hitForce > minImpactForce)
        {
            // Случайный тон для разнообразия
            audioSource.pitch = Random.Range(1f - pitchRandomness, 1f + pitchRandomness);
            
            // СТРОГИЙ УРОВЕНЬ: Играем звук строго с настройками из инспектора
            // Никаких множителей громкости
            audioSource.PlayOneShot(impactSound, impactVolume);
        }
    }

    void InitializeColliderBounds()
    {
        if (col != null)
        {
            distToGround = col.bounds.extents.y;
            Vector3 ext = col.bounds.extents;
            objectRadius = Mathf.Max(ext.x, Mathf.Max(ext.y, ext.z));
        }
        else
        {
            distToGround = 0.5f;
            objectRadius = 0.5f;
        }
    }

    void ConfigureRigidbody()
    {
        if (freezeRotation)
            rb.constraints = RigidbodyConstraints.FreezeRotation;
        
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.linearDamping = airDrag;
        rb.angularDamping = angularDrag;
        rb.maxAngularVelocity = maxAngularVelocity;
        rb.solverIterations = solverIterations;
        rb.solverVelocityIterations = velocitySolverIterations;
        rb.sleepThreshold = sleepThreshold;
    }

    void HandleTunneling()
    {
        // Squared magnitudes avoid a square root; the default threshold 3 becomes 9.
        float currentSpeedSq = rb.linearVelocity.sqrMagnitude;
        float thresholdSq = speedThreshold * speedThreshold;

        if (currentSpeedSq > thresholdSq)
        {
            if (!isFast) 
            { 
                rb.collisionDetectionMode = fastMode; 
                isFast = true; 
            }
            // Sweeping runs on every fast step, not only on the switch.
            PerformSweepTest();
        }
        else
        {
            if (isFast) 
            { 
                rb.collisionDetectionMode = slowMode; 
                isFast = false; 
            }
        }
    }

    void PerformSweepTest()
    {
        Vector3 dir = rb.linearVelocity;
        // Looks two physics steps ahead: at 10 m/s with a 0.02 s step the sweep reaches 0.4 m.
        float dist = dir.magnitude * Time.fixedDeltaTime * 2f;
        // Below 1 cm nothing is swept, which also avoids normalizing a near-zero vector.
        if (dist < 0.01f) return;

        if (rb.SweepTest(dir.normalized, out RaycastHit hit, dist, QueryTriggerInteraction.Ignore))
        {
            // Removes the velocity component along the hit normal, so the body slides along the
            // surface ahead instead of entering it.
            Vector3 newVel = Vector3.ProjectOnPlane(dir, hit.normal);
            rb.linearVelocity = newVel;
        }
    }

    // === УМНОЕ ТРЕНИЕ ===
    void HandleFriction()
    {
        bool grounded = CheckGrounded();

        // Damping moves toward groundDrag at 8 per second, so going from 0.1 to 4 takes about half
        // a second of grounded steps; leaving the ground resets it to airDrag at once.
        if (grounded)
        {
            // Если на земле — возвращаем трение, чтобы предотвратить окончательное приземление с большой скоростью
            rb.linearDamping = Mathf.MoveTowards(rb.linearDamping, groundDrag, Time.fixedDeltaTime * 8f);
            
            // Дополнительно тормозим только боковые компоненты удара при касании, 
            // чтобы стопка не расползалась горизонтально, но сохраняла импульс вниз
            if (!wasGrounded && rb.linearVelocity.y < 0)
            {
                // Only on the first grounded step while falling, horizontal speed is cut by 20
                // percent once; vertical speed is untouched.
                Vector3 v = rb.linearVelocity;
                v.x *= 0.8f;
                v.z *= 0.8f;
                rb.linearVelocity = v;
            }
        }
        else
        {
            // В ВОЗДУХЕ: слабое трение, импульс сильнее сохраняется.
            rb.linearDamping = airDrag;
        }

        // Stored last so the next step can tell a fresh landing from continued contact.
        wasGrounded = grounded;
    }

    // Улучшенная проверка земли через SphereCast
    bool CheckGrounded()
    {
        // For a 1 m cube: radius 0.4, dist 0.65, cast length 0.25, so the check reaches 0.15 below
        // the underside.
        float radius = objectRadius * 0.8f;
        float dist = distToGround + 0.15f;
        
        return Physics.SphereCast(transform.position, radius, Vector3.down, out RaycastHit hit, 
            dist - radius, wallLayers, QueryTriggerInteraction.Ignore);
    }

    void ClampVelocity()
    {
        Vector3 v = rb.linearVelocity;
        if (v.sqrMagnitude > maxVelocity * maxVelocity)
            rb.linearVelocity = v.normalized * maxVelocity;

        if (!freezeRotation)
        {
            Vector3 av = rb.angularVelocity;
            if (av.sqrMagnitude > maxAngularVelocity * maxAngularVelocity)
                rb.angularVelocity = av.normalized * maxAngularVelocity;
        }
    }

    void HandleDepenetration()
    {
        if (col == null) return;
        Vector3 boxCenter = col.bounds.center;
        // Shrinking the box to 90 percent of the bounds keeps colliders that only touch the
        // surface from being reported.
        Vector3 boxHalfExtents = col.bounds.extents * 0.9f;
        int count = Physics.OverlapBoxNonAlloc(boxCenter, boxHalfExtents, overlapResults, 
            transform.rotation, wallLayers, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Collider other = overlapResults[i];
            // The query also returns the body's own collider, which is skipped along with
            // triggers.
            if (other == col || other.isTrigger) continue;
            if (Physics.ComputePenetration(col, transform.position, transform.rotation,
                other, other.transform.position, other.transform.rotation,
                out Vector3 direction, out float distance))
            {
                if (distance > 0.001f)
                {
                    // Each overlapping collider adds its own push, so several overlaps add up in
                    // one step.
                    Vector3 push = direction * distance * depenetrationForce;
                    rb.linearVelocity += push;
                }
            }
        }
    }

    bool IsStuckInWall()
    {
        if (col == null) return false;
        Vector3 boxCenter = col.bounds.center;
        // A sphere of half objectRadius at the centre catches only geometry reaching deep into the
        // body, not surface contact.
        float checkRadius = objectRadius * 0.5f;
        int count = Physics.OverlapSphereNonAlloc(boxCenter, checkRadius, overlapResults,
            wallLayers, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            if (overlapResults[i] != col && !overlapResults[i].isTrigger)
                return true;
        }
        return false;
    }

    public void RestoreLastValidPosition()
    {
        // Teleports to the point last recorded in FixedUpdate and zeroes both velocities.
        transform.position = lastValidPosition;
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    public void AddImpulse(Vector3 force, ForceMode mode = ForceMode.Impulse)
    {
        rb.AddForce(force, mode);
    }

    public void ResetVelocity()
    {
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// Each read runs a fresh sphere cast rather than returning a cached result.
    /// </summary>
    public bool IsGrounded { get { return CheckGrounded(); } }
    public float CurrentSpeed { get { return rb.linearVelocity.magnitude; } }

    void OnDrawGizmosSelected()
    {
        if (col == null) return;
        Gizmos.color = CheckGrounded() ? Color.green : Color.red;
        // Green or red shows the ground check; the yellow box is the collider's world-space
        // bounds.
        Gizmos.DrawWireSphere(transform.position + Vector3.down * distToGround, objectRadius * 0.3f);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(col.bounds.center, col.bounds.size);
    }
}
