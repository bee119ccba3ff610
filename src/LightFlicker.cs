using UnityEngine;

/// <summary>
/// Flickers the attached Light only while targetPlayer is within activationDistance; with no target
/// found, Update does nothing and the light keeps whatever intensity it has.
/// </summary>
[RequireComponent(typeof(Light))]
public class LightFlicker : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ СВЕТА ===")]
    [SerializeField] private LightType preset = LightType.Torch;
    [SerializeField] private float baseIntensity = 12f;

    [Header("=== ОПТИМИЗАЦИЯ (LOD) ===")]
    // ВАЖНО: Если поле пустое, свет НЕ будет моргать (чтобы сэкономить FPS)
    [SerializeField] private Transform targetPlayer;
    [SerializeField] private float activationDistance = 30f;

    // Выносим управление в инспектор: включать компонент, а не обнулять интенсивность
    [SerializeField] private bool disableLightComponent = false;

    private Light myLight;
    private float randomOffset;
    private bool isActive = true; // Принудительно включаем стартовый флаг

    // Внутренние переменные
    private float minMultiplier;
    private float maxMultiplier;
    private float flickerSpeed;
    private float smoothing;

    public enum LightType { RegularBulb, Torch, Candle }

    private void Awake()
    {
        myLight = GetComponent<Light>();

        // A base intensity of zero or below 0.001 falls back to the Light's own intensity set in
        // the inspector.
        if (baseIntensity <= 0.001f)
        {
            baseIntensity = myLight.intensity;
        }

        // A per-instance offset into the noise field, so lights sharing a preset do not flicker in
        // step.
        randomOffset = Random.Range(0f, 100f);
        ApplyPreset();
    }

    private void Start()
    {
        // Авто-поиск игрока, если не назначен в инспекторе
        if (targetPlayer == null && Camera.main != null)
        {
            targetPlayer = Camera.main.transform;
        }
    }

    private void OnValidate()
    {
        ApplyPreset();
    }

    private void Update()
    {
        if (targetPlayer == null) return;

        // 1. Проверка дистанции
        float distSqr = (targetPlayer.position - transform.position).sqrMagnitude;
        // Squared distances avoid a square root; 30 units compares against 900.
        if (distSqr > activationDistance * activationDistance)
        {
            if (isActive) EnableLight(false); // Отключаем
            return;
        }

        // Если мы здесь, игрок рядом. Включаем свет (если был выключен)
        if (!isActive) EnableLight(true);

        // 2. Оптимизированное мерцание (PerlinNoise)
        float noise = Mathf.PerlinNoise(Time.time * flickerSpeed, randomOffset);
        // Perlin noise lies roughly in 0..1, so a torch swings between 0.85 and 1.25 of base; at
        // 12 that is about 10.2 to 15.
        float targetMultiplier = Mathf.Lerp(minMultiplier, maxMultiplier, noise);
        float targetIntensity = baseIntensity * targetMultiplier;

        // Easing toward the target hides steps between frames; a higher smoothing tracks the noise
        // more tightly.
        myLight.intensity = Mathf.Lerp(myLight.intensity, targetIntensity, Time.deltaTime * smoothing);
    }

    /// <summary>
    /// OnValidate also calls this, so preset changes in the inspector take effect without entering
    /// play mode.
    /// </summary>
    private void ApplyPreset()
    {
        switch (preset)
        {
            case LightType.RegularBulb:
                minMultiplier = 0.9f; maxMultiplier = 1.1f;
                flickerSpeed = 20f; smoothing = 50f;
                break;
            case LightType.Torch:
                minMultiplier = 0.85f; maxMultiplier = 1.25f;
                flickerSpeed = 8f; smoothing = 10f;
                break;
            case LightType.Candle:
                minMultiplier = 0.9f; maxMultiplier = 1.1f;
                flickerSpeed = 3f; smoothing = 5f;
                break;
        }
    }

    /// <summary>
    /// When the light component stays on, deactivation resets intensity to base so a distant light
    /// does not freeze mid-flicker.
    /// </summary>
    private void EnableLight(bool enable)
    {
        isActive = enable;

        // Если включена галочка в инспекторе - полностью выключаем компонент света для FPS
        if (disableLightComponent)
        {
            myLight.enabled = enable;
        }
        else
        {
            // Если свет нельзя отключать полностью (нужны лучи), просто возвращаем базовую яркость
            if (!enable) myLight.intensity = baseIntensity;
        }
    }
}
