/*
 * Each frame, sphere-casts from the main camera along its view direction to find a living enemy. A
 * ray to that enemy's pivot then checks for obstruction. A clear hit makes the enemy the current
 * target and fades the panel in; no hit, a dead enemy or a blocked line fades it out. The panel
 * shows the target's name and a smoothed health bar.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EnemyTargetUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private Camera mainCamera;
    
    [Header("=== UI ЭЛЕМЕНТЫ ===")]
    [SerializeField] private CanvasGroup uiGroup;
    [SerializeField] private Image healthFill;
    [SerializeField] private Image healthOutline; 
    [SerializeField] private TextMeshProUGUI nameText;
    
    [SerializeField] private LayerMask enemyLayer;
    [SerializeField] private LayerMask obstructionLayer;
    [Header("=== НАСТРОЙКИ ===")]
    [SerializeField] private float viewDistance = 20f;
    [SerializeField] private float fadeSpeed = 5f;
    
    private EnemyHealth currentTarget;
    private float targetAlpha = 0f;
    /// <summary>
    /// Shared across targets, so switching enemies animates the bar from the previous enemy's value
    /// to the new one.
    /// </summary>
    private float displayedHealth = 1f;

    private void Start()
    {
        if (mainCamera == null) mainCamera = Camera.main;
        if (uiGroup) uiGroup.alpha = 0f;
    }

    private void Update()
    {
        FindTarget();
        UpdateUI();
    }

    private void FindTarget()
    {
        // The 0.5 radius lets near-misses of the crosshair still count; trigger colliders are
        // skipped.
        if (Physics.SphereCast(mainCamera.transform.position, 0.5f, mainCamera.transform.forward, out RaycastHit hit, viewDistance, enemyLayer, QueryTriggerInteraction.Ignore))
        {
            // Searches up the hierarchy, so a hit on a child collider still finds the enemy's
            // health component.
            EnemyHealth enemy = hit.collider.GetComponentInParent<EnemyHealth>();
            if (enemy != null && !enemy.IsDead)
            {
                Vector3 dirToEnemy = (enemy.transform.position - mainCamera.transform.position);
                float distToEnemy = dirToEnemy.magnitude; 

                // The line-of-sight ray aims at the enemy's transform position, and any
                // obstruction collider in between hides the panel.
                if (Physics.Raycast(mainCamera.transform.position, dirToEnemy, distToEnemy, obstructionLayer))
                {
                    targetAlpha = 0f;
                    return;
                }

                currentTarget = enemy;
                targetAlpha = 1f;
                return;
            }
        }
        
        // currentTarget is not cleared here, so the panel fades out while still showing the last
        // enemy's name and health.
        targetAlpha = 0f;
    }

    private void UpdateUI()
    {
        if (uiGroup == null) return;

        uiGroup.alpha = Mathf.Lerp(uiGroup.alpha, targetAlpha, fadeSpeed * Time.deltaTime);

        if (currentTarget != null)
        {
            if (nameText) nameText.text = currentTarget.EnemyName;

            // Плавное обновление полоски противника (без спрайтов)
            float target = currentTarget.HealthNormalized;
            displayedHealth = Mathf.Lerp(displayedHealth, target, fadeSpeed * Time.deltaTime);
            
            if (healthFill) healthFill.fillAmount = displayedHealth;
        }
    }
}
