/*
 * Tracks an enemy's health and reacts to hits, with a two-stage death. TakeDamage subtracts the
 * damage, spawns a hit effect, calls TriggerAggro on the sibling FlyAI and calls Die once health
 * is zero or below. Die switches off the AI and lets the Rigidbody fall and tumble; after
 * deathDelay, FinalizeDeath spawns the corpse prefab and destroys the object, each only if
 * configured.
 */
using UnityEngine;

public class EnemyHealth : MonoBehaviour
{
    [Header("=== ХАРАКТЕРИСТИКИ ===")]
    [SerializeField] private string enemyName = "Fly Drone";
    [SerializeField] private float maxHealth = 50f;
    
    [Tooltip("Нужно ли удалять этот объект после смерти?")]
    [SerializeField] private bool destroyAfterDeath = true;
    
    [Tooltip("Задержка перед удалением/заменой (чтобы упал и прокричал)")]
    [SerializeField] private float deathDelay = 2f;

    [Header("=== СМЕРТЬ ===")]
    [Tooltip("Префаб, который появится после смерти (Труп/Останки)")]
    [SerializeField] private GameObject deadPrefab;
    
    [Header("=== ЭФФЕКТЫ ===")]
    [SerializeField] private GameObject hitEffectPrefab;
    
    private float currentHealth;
    private bool isDead = false;
    private FlyAI ai;
    private Rigidbody rb;

    // Геттеры для UI
    public string EnemyName => enemyName;
    /// <summary>
    /// Health is not clamped, so this drops below 0 on overkill: 50 max after a 60 hit gives -0.2.
    /// </summary>
    public float HealthNormalized => currentHealth / maxHealth;
    public bool IsDead => isDead;

    void Awake()
    {
        currentHealth = maxHealth;
        ai = GetComponent<FlyAI>();
        rb = GetComponent<Rigidbody>();
    }

    public void TakeDamage(float damage)
    {
        // Once dead, further hits spawn no effect and trigger no aggro.
        if (isDead) return;
        currentHealth -= damage;
        
        if (hitEffectPrefab) 
            Instantiate(hitEffectPrefab, transform.position, Quaternion.identity);
        
        if (ai != null) ai.TriggerAggro();

        if (currentHealth <= 0) Die();
    }

    void Die()
    {
        isDead = true;
        
        // 1. Отключаем мозги
        if (ai) ai.enabled = false;

        // 2. Включаем физику (падение)
        if (rb)
        {
            rb.useGravity = true;
            rb.isKinematic = false;
            rb.freezeRotation = false;
            rb.linearDamping = 0.5f; // Торможение в воздухе во время падения
            
            // Кувырок при смерти
            rb.AddTorque(Random.insideUnitSphere * 5f, ForceMode.Impulse);
        }

        // 3. Логика замены или удаления
        if (destroyAfterDeath || deadPrefab != null)
        {
            // Delaying the final step lets the body fall for deathDelay seconds first.
            Invoke(nameof(FinalizeDeath), deathDelay);
        }
        else
        {
            // Если не удаляем и нет трупа - просто выключаем этот скрипт
            this.enabled = false; 
        }
    }

    void FinalizeDeath()
    {
        // Спавн трупа
        if (deadPrefab != null)
        {
            // The corpse takes the body's pose at the end of the delay, so it appears where the
            // body landed.
            Instantiate(deadPrefab, transform.position, transform.rotation);
        }
        
        // Уничтожение объекта врага
        if (destroyAfterDeath)
        {
            // Destroyed after the corpse is spawned, so the corpse takes its place in the scene.
            Destroy(gameObject);
        }
    }
}
