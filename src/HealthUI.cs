/*
 * Polls the player's normalized health every frame and compares it with the last frame's value. A
 * rise or a fall starts a scale pulse on this object and a heal- or damage-coloured vignette
 * flash. A stamina-restored event from the player starts a flash without a pulse. The health fill
 * eases toward the current value, and the pulse and vignette alpha decay back to rest each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private PlayerController player;
    
    [Header("=== КОМПОНЕНТЫ ЗДОРОВЬЯ ===")]
    [SerializeField] private Image fillImage;

    [Header("=== УНИВЕРСАЛЬНАЯ ВИНЬЕТКА ===")]
    [SerializeField] private Image vignetteImage; 
    [SerializeField] private float vignetteFadeSpeed = 3f; // Скорость затухания
    /// <summary>
    /// Alpha a flash starts at; it then eases toward zero at vignetteFadeSpeed.
    /// </summary>
    [SerializeField] private float vignetteIntensity = 0.6f; // Начальная яркость вспышки
    [Header("=== ЦВЕТА ЭФФЕКТОВ ===")]
    [SerializeField] private Color healColor = new Color(0f, 1f, 0f, 1f); // Зелёная
    [SerializeField] private Color damageColor = new Color(1f, 0f, 0f, 1f); // Красная
    [SerializeField] private Color staminaColor = new Color(0f, 0.5f, 1f, 1f); // Синяя

    [Header("=== ЦВЕТА HP BAR ===")]
    [SerializeField] private Color healthBarColor = new Color(1f, 0.2f, 0.2f, 1f);

    [Header("=== АНИМАЦИЯ UI ===")]
    [SerializeField] private float fillSpeed = 8f;
    /// <summary>
    /// Peak scale of the whole HUD object on a health change; 1.15 means 15% larger, easing back to
    /// 1.
    /// </summary>
    [SerializeField] private float pulseAmount = 1.15f; 
    [SerializeField] private float pulseSpeed = 15f;

    private float displayedFill;
    private float lastFrameHealth;
    private float currentPulse = 1f;
    private float currentVignetteAlpha = 0f; 
    /// <summary>
    /// Keeps the flash colour between frames; ApplyVignetteColor swaps in the alpha and leaves the
    /// RGB as set by the last trigger.
    /// </summary>
    private Color currentVignetteColor;

    private void Start()
    {
        if (player == null) player = FindFirstObjectByType<PlayerController>();
        
        // Устанавливаем базовые стили из инспектора в рантайме
        if (fillImage)
        {
            fillImage.color = healthBarColor;
            fillImage.fillAmount = 1f;
        }
        if (vignetteImage) 
        {
            currentVignetteColor = healColor;
            // Starts fully transparent, so the image can stay active without showing anything.
            ApplyVignetteColor(0f); 
            vignetteImage.gameObject.SetActive(true); // Объект активен, шейдер скрыт за альфа-каналом
        }
        
        displayedFill = 1f;
        if (player)
        {
            lastFrameHealth = player.HealthNormalized;
            // Subscribed in Start and removed in OnDestroy; if player is still null here, no
            // stamina flashes ever occur.
            player.OnStaminaRestored += TriggerStaminaEffect;
        }
    }

    private void OnDestroy()
    {
        if (player) player.OnStaminaRestored -= TriggerStaminaEffect;
    }

    private void TriggerStaminaEffect()
    {
        currentVignetteColor = staminaColor; 
        currentVignetteAlpha = vignetteIntensity; 
    }

    private void Update()
    {
        if (player == null) return;

        float currentHP = player.HealthNormalized;

        // 1. Проверка урона или лечения
        if (Mathf.Abs(currentHP - lastFrameHealth) > 0.001f)
        {
            if (currentHP > lastFrameHealth)
            {
                currentPulse = pulseAmount; 
                currentVignetteAlpha = vignetteIntensity; 
                currentVignetteColor = healColor; 
            }
            else 
            {
                currentPulse = pulseAmount;
                currentVignetteAlpha = vignetteIntensity;
                currentVignetteColor = damageColor; 
            }
        }
        // Updated on every frame, not only on triggers, so each change flashes once and not again
        // on later frames.
        lastFrameHealth = currentHP;

        // 2. Анимация пульса
        currentPulse = Mathf.Lerp(currentPulse, 1f, pulseSpeed * Time.deltaTime);
        // Scales this component's own transform, so every child element pulses with the bar.
        transform.localScale = Vector3.one * currentPulse;
        
        // 3. Обновление родного FillAmount
        if (fillImage)
        {
            displayedFill = Mathf.Lerp(displayedFill, currentHP, fillSpeed * Time.deltaTime);
            fillImage.fillAmount = displayedFill;
            // Reapplied every frame, so a colour changed in the Inspector at runtime shows at
            // once.
            fillImage.color = healthBarColor;
        }

        // 4. Обновление Универсальной Винетки
        if (vignetteImage)
        {
            currentVignetteAlpha = Mathf.Lerp(currentVignetteAlpha, 0f, vignetteFadeSpeed * Time.deltaTime);
            ApplyVignetteColor(currentVignetteAlpha);
        }
    }
    
    private void ApplyVignetteColor(float alpha)
    {
        if(!vignetteImage) return;
        
        Color c = currentVignetteColor;
        c.a = alpha;
        vignetteImage.color = c;
    }
}
