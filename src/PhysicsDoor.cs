/*
 * Builds a hinged physics door from inspector values and gives it sound. Awake caches the
 * components, starts a silent creak loop, adds an ImpactAudio child source and turns off
 * collisions with nearby colliders on ignoreLayers. Start, and OnValidate in the editor, then
 * write the mass, damping, hinge anchor, limits and closing spring. Each frame the creak volume
 * and pitch follow the rigidbody's angular speed, and collisions play a slam scaled by impact
 * speed.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(HingeJoint))]
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(AudioSource))]
public class PhysicsDoor : MonoBehaviour
{
    [Header("=== ИГНОРИРОВАНИЕ КОЛЛИЗИЙ (ВАЖНО!) ===")]
    [Tooltip("Слои, с которыми дверь НЕ должна сталкиваться (Стены, Пол)")]
    [SerializeField] private LayerMask ignoreLayers;

    [Header("=== ПИВОТ (ОСЬ ВРАЩЕНИЯ) ===")]
    [SerializeField] private Vector3 pivotOffset = Vector3.zero;
    [SerializeField] private DoorSide hingeSide = DoorSide.Left;

    [Header("=== ФИЗИКА ===")]
    [SerializeField] private float doorMass = 5f;
    [SerializeField] private float doorDrag = 0.5f;

    [Header("=== УГЛЫ ОТКРЫТИЯ ===")]
    [SerializeField] private bool openBothWays = false;
    [SerializeField] [Range(-180f, 180f)] private float minAngle = 0f;
    [SerializeField] [Range(0f, 180f)] private float maxAngle = 90f;

    [Header("=== АВТО-ЗАКРЫТИЕ ===")]
    [SerializeField] private bool autoClose = true;
    [SerializeField] private float closeSpringForce = 2f;
    [SerializeField] private float closeDamping = 1f;

    [Header("=== АУДИО (СКРИП) ===")]
    [SerializeField] private AudioClip creakLoop;
    [SerializeField] [Range(0f, 1f)] private float maxCreakVolume = 0.8f;
    [SerializeField] private float minVelocityForSound = 0.1f;
    [SerializeField] private float maxVelocityForPitch = 5f;
    [SerializeField] private float pitchMin = 0.8f;
    [SerializeField] private float pitchMax = 1.2f;

    [Header("=== АУДИО (УДАР) ===")]
    [SerializeField] private AudioClip slamSound;
    [SerializeField] [Range(0f, 1f)] private float impactVolume = 1f;
    [SerializeField] [Range(0f, 0.5f)] private float impactPitchRandomness = 0.1f;

    private HingeJoint hinge;
    private Rigidbody rb;
    private BoxCollider boxCollider;
    private AudioSource audioSource;
    private AudioSource impactSource;

    public enum DoorSide { Left, Right }

    private void Awake()
    {
        InitializeComponents();
        SetupAudio();
        IgnoreCollisionWithLayers();
    }

    private void Start()
    {
        UpdateHingeSettings();
    }

    private void Update()
    {
        HandleCreakSound();
    }

    private void OnValidate()
    {
        InitializeComponents();
        UpdateHingeSettings();
    }

    private void InitializeComponents()
    {
        if (!hinge) hinge = GetComponent<HingeJoint>();
        if (!rb) rb = GetComponent<Rigidbody>();
        if (!boxCollider) boxCollider = GetComponent<BoxCollider>();
        if (!audioSource) audioSource = GetComponent<AudioSource>();
    }

    private void IgnoreCollisionWithLayers()
    {
        // A zero mask means no layers were chosen, so nothing is ignored.
        if (ignoreLayers == 0) return;

        Collider myCol = GetComponent<Collider>();
        if (!myCol) return;

        // Only colliders overlapping a 5-unit sphere around the door's position at Awake are
        // paired off. Colliders farther away or spawned later still collide with the door.
        Collider[] hits = Physics.OverlapSphere(transform.position, 5f, ignoreLayers);

        foreach (var col in hits)
        {
            if (col != myCol)
            {
                Physics.IgnoreCollision(myCol, col, true);
            }
        }
    }

    private void SetupAudio()
    {
        audioSource.loop = true;
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f;
        audioSource.clip = creakLoop;
        audioSource.volume = 0f;

        // The loop runs from the start at zero volume, and HandleCreakSound only raises and lowers
        // its volume and pitch.
        if (creakLoop) audioSource.Play();

        // Any earlier ImpactAudio child is removed first so only one exists. A separate source
        // keeps slam one-shots from taking on the creak loop's pitch and volume.
        Transform existing = transform.Find("ImpactAudio");
        if (existing) DestroyImmediate(existing.gameObject);

        GameObject impactObj = new GameObject("ImpactAudio");
        impactObj.transform.SetParent(transform);
        impactObj.transform.localPosition = Vector3.zero;

        impactSource = impactObj.AddComponent<AudioSource>();
        impactSource.spatialBlend = 1f;
        impactSource.playOnAwake = false;
    }

    private void HandleCreakSound()
    {
        if (!creakLoop) return;

        float vel = rb.angularVelocity.magnitude;

        if (vel > minVelocityForSound)
        {
            // Angular speed is mapped to 0..1 between the two thresholds. With the defaults, 2.55
            // rad/s gives t = 0.5, so the target volume is 0.4 and the target pitch is 1.0.
            // Lerping by deltaTime eases toward the target instead of jumping.
            float t = Mathf.InverseLerp(minVelocityForSound, maxVelocityForPitch, vel);
            float targetVol = Mathf.Lerp(0f, maxCreakVolume, t);
            float targetPitch = Mathf.Lerp(pitchMin, pitchMax, t);

            audioSource.volume = Mathf.Lerp(audioSource.volume, targetVol, 10f * Time.deltaTime);
            audioSource.pitch = Mathf.Lerp(audioSource.pitch, targetPitch, 5f * Time.deltaTime);
        }
        else
        {
            // Below the threshold only the volume fades, and the pitch keeps its last value.
            audioSource.volume = Mathf.Lerp(audioSource.volume, 0f, 5f * Time.deltaTime);
        }
    }

    private void UpdateHingeSettings()
    {
        // OnValidate can call this before the components are found, so it returns until all three
        // are present.
        if (!hinge || !rb || !boxCollider) return;

        rb.mass = doorMass;
        rb.linearDamping = doorDrag;
        rb.angularDamping = doorDrag;
        rb.useGravity = true;

        hinge.axis = Vector3.up;
        hinge.useLimits = true;

        // The anchor sits on the box collider's left or right face along local X, at the
        // collider's center height and depth. For example, center.x 0 and size.x 1 put a left
        // hinge at x = -0.5, before pivotOffset is added.
        float centerX = boxCollider.center.x;
        float halfSize = boxCollider.size.x / 2f;
        float edgeX = (hingeSide == DoorSide.Left) ? (centerX - halfSize) : (centerX + halfSize);

        Vector3 edgePos = new Vector3(edgeX, boxCollider.center.y, boxCollider.center.z);
        hinge.anchor = edgePos + pivotOffset;

        JointLimits limits = hinge.limits;
        // With openBothWays the range is symmetric, from -maxAngle to maxAngle, and minAngle is
        // not used.
        if (openBothWays)
        {
            limits.min = -maxAngle;
            limits.max = maxAngle;
        }
        else
        {
            limits.min = minAngle;
            limits.max = maxAngle;
        }
        limits.bounciness = 0f;
        hinge.limits = limits;

        // The spring aims at angle 0, the hinge's rest angle, so an autoClose door is pulled back
        // shut with the given force and damping.
        hinge.useSpring = autoClose;
        if (autoClose)
        {
            JointSpring spring = hinge.spring;
            spring.spring = closeSpringForce;
            spring.damper = closeDamping;
            spring.targetPosition = 0f;
            hinge.spring = spring;
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (!hinge) hinge = GetComponent<HingeJoint>();
        if (hinge != null)
        {
            // The gizmo marks the anchor in world space and draws 2 units along the door's up
            // direction, which is the hinge axis.
            Vector3 pos = transform.TransformPoint(hinge.anchor);
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(pos, 0.1f);
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(pos, pos + transform.up * 2f);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (slamSound != null)
        {
            // Contacts slower than 1 unit/s make no sound. Above that, volume grows linearly to
            // full at 5, so a relative speed of 2.5 plays at half of impactVolume.
            if (collision.relativeVelocity.magnitude > 1f)
            {
                float volMod = Mathf.Clamp01(collision.relativeVelocity.magnitude / 5f);
                if (!impactSource.isPlaying)
                {
                    // Pitch is drawn around 1 within plus or minus impactPitchRandomness, and a
                    // new slam starts only when the impact source does not report playing.
                    impactSource.pitch = Random.Range(1f - impactPitchRandomness, 1f + impactPitchRandomness);
                    impactSource.PlayOneShot(slamSound, impactVolume * volMod);
                }
            }
        }
    }
}
