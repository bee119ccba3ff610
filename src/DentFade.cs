/*
 * Fades out and removes a sprite mark. At start it can spin the sprite to a random angle. Each
 * frame it adds to its age, lowers alpha over the last fadeDuration seconds, and destroys the
 * GameObject once lifetime is reached.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class DentFade : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ВМЯТИНЫ ===")]
    [SerializeField] 
    [Tooltip("Сколько секунд вмятина существует")]
    private float lifetime = 25f;
    
    [SerializeField] 
    [Tooltip("За сколько секунд до конца начинает исчезать")]
    private float fadeDuration = 3f;
    
    [Header("=== ВАРИАТИВНОСТЬ ===")]
    [SerializeField]
    private bool randomRotation = true;
    
    // Приватные переменные
    private SpriteRenderer spriteRenderer;
    private Color originalColor;
    private float timer;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer)
        {
            // Captured once so the fade changes only alpha and the sprite keeps its own tint.
            originalColor = spriteRenderer.color;
        }

        if (randomRotation)
        {
            float randomAngle = Random.Range(0f, 360f);
            // Rotates about the Z axis, the facing axis of a 2D sprite.
            transform.Rotate(0f, 0f, randomAngle);
        }
    }

    private void Update()
    {
        timer += Time.deltaTime;

        if (timer > (lifetime - fadeDuration))
        {
            // With the defaults 25 and 3, fading starts after 22 s. At 23.5 s the progress is 1.5,
            // so alpha is 1 - 1.5/3 = 0.5.
            float fadeProgress = timer - (lifetime - fadeDuration);
            float alpha = 1f - (fadeProgress / fadeDuration);
            
            if (spriteRenderer)
            {
                Color newColor = originalColor;
                newColor.a = Mathf.Clamp01(alpha);
                spriteRenderer.color = newColor;
            }
        }

        if (timer >= lifetime)
        {
            Destroy(gameObject);
        }
    }
}
