/*
 * Raises its own hearing level and the sibling AIVision's awareness while the player's noise
 * reaches this object, and lets the hearing level fall otherwise. Each frame Update measures the
 * distance to the player and treats the player's noise times hearingMultiplier as a hearing
 * radius. Both values are kept within 0 to 1.
 */
using UnityEngine;

[RequireComponent(typeof(AIVision))]
public class AIHearing : MonoBehaviour
{
    [Header("=== СЛУХ ===")]
    [SerializeField] private float hearingMultiplier = 1f;
    [SerializeField] private float alertnessBuildUp = 0.8f;
    [SerializeField] private float hearingDecay = 1f;

    private Transform player;
    private PlayerController playerController;
    private AIVision vision;
    private float currentHearingLevel;
    
    public float HearingLevel => currentHearingLevel;

    void Start()
    {
        PlayerController p = FindFirstObjectByType<PlayerController>();
        if (p)
        {
            player = p.transform;
            playerController = p;
        }
        vision = GetComponent<AIVision>();
    }

    void Update()
    {
        if (!player || !vision) return;
        float playerNoise = playerController.CurrentNoiseLevel;
        float dist = Vector3.Distance(transform.position, player.position);

        if (playerNoise > 0.1f && dist < playerNoise * hearingMultiplier)
        {
            // Intensity falls linearly from 1 at the player's position to 0 at the radius edge;
            // with noise 5, multiplier 1 and distance 2 it is 1 - 2/5 = 0.6.
            float intensity = 1f - (dist / (playerNoise * hearingMultiplier));
            currentHearingLevel += intensity * alertnessBuildUp * Time.deltaTime;
            vision.AddAwareness(intensity * alertnessBuildUp * Time.deltaTime);
        }
        else
        {
            // The level fades twice as fast when the player is almost silent than when they are
            // only out of range.
            float decayMod = playerNoise < 0.1f ? 2.0f : 1.0f;
            currentHearingLevel -= hearingDecay * decayMod * Time.deltaTime;
        }
        currentHearingLevel = Mathf.Clamp01(currentHearingLevel);
    }
}
