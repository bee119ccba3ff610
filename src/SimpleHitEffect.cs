/*
 * A short-lived sprite effect that drifts at a constant velocity, spins around its Z axis, and
 * fades out over the last part of its lifetime before it destroys itself.
 */
using UnityEngine;

public class SimpleHitEffect : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ПЫЛИ ===")]
    [SerializeField] private float lifetime = 1.5f; 
    [SerializeField] private Vector3 velocity = new Vector3(0, -0.2f, 0); 
    [SerializeField] private float rotationSpeed = 30f; 
    [SerializeField] private bool randomRotationStart = true; 

    [Header("=== FADE OUT ===")]
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private float fadeDuration = 0.5f; 
    [Tooltip("Начальная прозрачность (0..1)")]
    [Range(0f, 1f)] [SerializeField] private float startAlpha = 1f;

    private float timer;
    private Color startColor;

    void Start() 
    {
        if (spriteRenderer == null) spriteRenderer = GetComponent<SpriteRenderer>();

        if (spriteRenderer)
        {

            startColor = spriteRenderer.color;
            startColor.a = startAlpha;
            spriteRenderer.color = startColor;
        }

        if (randomRotationStart)
        {
            // Uses the integer overload of Random.Range, so the start angle is a whole degree from
            // 0 to 359.
            transform.Rotate(0, 0, Random.Range(0, 360));
        }
        
        // Each instance spins at 80 to 120% of the set speed.
        rotationSpeed *= Random.Range(0.8f, 1.2f);
    }

    void Update()
    {
        
        transform.position += velocity * Time.deltaTime;
        transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
        
        timer += Time.deltaTime;
        if (timer > lifetime - fadeDuration && spriteRenderer)
        {
            // Falls from 1 to 0 over the final fadeDuration, e.g. lifetime 1.5, fade 0.5 and timer
            // 1.25 give 0.5, which halves the start alpha.
            float fadeProgress = 1f - ((timer - (lifetime - fadeDuration)) / fadeDuration);
            
            Color c = startColor;
            c.a = startAlpha * Mathf.Clamp01(fadeProgress);
            
            spriteRenderer.color = c;
        }

        if (timer >= lifetime)
        {
            Destroy(gameObject);
        }
    }
}
