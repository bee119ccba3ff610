/*
 * Decides each frame whether the player is inside a view cone and unblocked, and turns time spent
 * in sight into an awareness value between 0 and 1. Update runs CheckVisibility before
 * UpdateAwareness, so awareness always uses this frame's sight result. Other components steer the
 * cone through SetLookDirection and add to awareness through AddAwareness, as AIHearing does.
 * ResetAwareness clears both the awareness and the reaction timer. Keypad 5 toggles a debug cone
 * drawn along the current look direction.
 */
using UnityEngine;

public class AIVision : MonoBehaviour
{
    [Header("=== ЗРЕНИЕ ===")]
    [SerializeField] private float viewDistance = 20f;
    /// <summary>
    /// This is the full cone width; CheckVisibility compares against half of it, so 110 accepts the
    /// player up to 55 degrees off the look direction.
    /// </summary>
    [SerializeField, Range(0, 360)] private float viewAngle = 110f;
    [SerializeField] private LayerMask obstacleLayer;
    [SerializeField] private Transform eyeTransform;

    [Header("=== СКОРОСТЬ ОБНАРУЖЕНИЯ ===")]
    [Tooltip("Время до полного обнаружения в упор (сек)")]
    [SerializeField] private float alertTimeClose = 2f;
    [Tooltip("Время до полного обнаружения на пределе видимости (сек)")]
    [SerializeField] private float alertTimeFar = 6f;
    [SerializeField] private float forgetSpeed = 0.5f;
    /// <summary>
    /// Seconds of unbroken sight before awareness starts to rise; losing sight resets the timer.
    /// </summary>
    [SerializeField] private float reactionDelay = 0.2f;

    [Header("=== DEBUG (Num 5) ===")]
    [SerializeField] private bool showDebugCone = false;

    private Transform player;
    private float currentAwareness;
    private bool canSeePlayer;
    /// <summary>
    /// Set to transform.forward in Start and changed afterwards only by SetLookDirection, so
    /// turning the object does not turn the cone by itself.
    /// </summary>
    private Vector3 currentLookDir;
    private float reactionTimer;
    
    public float Awareness => currentAwareness;
    public bool CanSeePlayer => canSeePlayer;

    void Start()
    {
        if (eyeTransform == null) eyeTransform = transform;

        PlayerController p = FindFirstObjectByType<PlayerController>();
        if (p) player = p.transform;
        currentLookDir = transform.forward;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Keypad5)) showDebugCone = !showDebugCone;
        if (showDebugCone) DrawDebugCone();

        if (!player) return;
        CheckVisibility();
        UpdateAwareness();
    }

    /// <summary>
    /// Directions with squared length of 0.01 or less are ignored and the previous direction is
    /// kept.
    /// </summary>
    public void SetLookDirection(Vector3 dir) { if (dir.sqrMagnitude > 0.01f) currentLookDir = dir.normalized; }
    public void ResetAwareness() { currentAwareness = 0f; reactionTimer = 0f; canSeePlayer = false; }
    public void AddAwareness(float amount)
    {
        currentAwareness += amount;
        currentAwareness = Mathf.Clamp01(currentAwareness);
    }

    void CheckVisibility()
    {
        canSeePlayer = false;
        Vector3 dirToPlayer = (player.position - eyeTransform.position).normalized;
        // The distance and angle checks return early, leaving canSeePlayer false for this frame.
        if (Vector3.Distance(eyeTransform.position, player.position) > viewDistance) return;
        if (Vector3.Angle(currentLookDir, dirToPlayer) > viewAngle / 2) return;
        // Only colliders on obstacleLayer can block the line of sight.
        if (!Physics.Linecast(eyeTransform.position, player.position, obstacleLayer))
            canSeePlayer = true;
    }

    void UpdateAwareness()
    {
        if (canSeePlayer)
        {
            // While the reaction delay runs, awareness neither rises nor decays.
            if (reactionTimer < reactionDelay) { reactionTimer += Time.deltaTime; return; }
            
            // РАСЧЕТ СКОРОСТИ НАБОРА ВНИМАНИЯ
            float dist = Vector3.Distance(eyeTransform.position, player.position);
            float distanceFactor = Mathf.Clamp01(dist / viewDistance); // 0 (рядом) -> 1 (далеко)
            
            // Интерполяция: чем дальше, тем дольше вычисление
            float currentBuildTime = Mathf.Lerp(alertTimeClose, alertTimeFar, distanceFactor);
            
            // Добавляем внимание (1.0 / время) * время_кадра
            currentAwareness += (Time.deltaTime / currentBuildTime);
        }
        else
        {
            reactionTimer = 0f;
            // With forgetSpeed 0.5, full awareness fades to zero in 2 seconds.
            currentAwareness -= Time.deltaTime * forgetSpeed;
        }
        currentAwareness = Mathf.Clamp01(currentAwareness);
    }

    void DrawDebugCone()
    {
        if (!eyeTransform) return;
        // The cone edges are rotated about the world Y axis only, so the drawn cone is flat.
        Vector3 angle1 = Quaternion.Euler(0, -viewAngle / 2, 0) * currentLookDir * viewDistance;
        Vector3 angle2 = Quaternion.Euler(0, viewAngle / 2, 0) * currentLookDir * viewDistance;
        Color c = canSeePlayer ? Color.red : Color.cyan;
        Debug.DrawRay(eyeTransform.position, angle1, c);
        Debug.DrawRay(eyeTransform.position, angle2, c);
        Debug.DrawLine(eyeTransform.position + angle1, eyeTransform.position + angle2, c);
    }

    private void OnDrawGizmosSelected()
    {
        if (!eyeTransform) return;
        Gizmos.color = canSeePlayer ? Color.red : new Color(0, 1, 1, 0.3f);
        // Outside play mode currentLookDir has not been set by Start, so the transform's forward
        // is used.
        Vector3 dir = Application.isPlaying ? currentLookDir : transform.forward;
        Vector3 angle1 = Quaternion.Euler(0, -viewAngle / 2, 0) * dir * viewDistance;
        Vector3 angle2 = Quaternion.Euler(0, viewAngle / 2, 0) * dir * viewDistance;
        Gizmos.DrawLine(eyeTransform.position, eyeTransform.position + angle1);
        Gizmos.DrawLine(eyeTransform.position, eyeTransform.position + angle2);
        Gizmos.DrawLine(eyeTransform.position + angle1, eyeTransform.position + angle2);
    }
}
