/*
 * Shows a speed overlay image when the player runs, leaps or falls fast, and animates it with
 * shake, shimmer, pulse and colour shifts. Update runs a fixed chain. It samples speed, then eases
 * an intensity and an alpha target derived from the player's state flags. The animation steps then
 * read those two values. currentIntensity sets how strong the animations are. currentAlpha gates
 * them: below 0.01, shake and pulse reset to rest and the group alpha is zeroed. If Initialize
 * cannot find the player or the image, the component stays inert.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedEffectUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private PlayerController playerController;
    [SerializeField] private Image speedEffectImage;

    [Header("=== КОГДА ПОЯВЛЯЕТСЯ ===")]
    [SerializeField] private bool showWhenRunning = true;
    [SerializeField] private bool showWhenFlying = true;
    [SerializeField] private bool showWhenFalling = true;
    [SerializeField] private float minFallSpeed = 8f;

    [Header("=== ПРОЗРАЧНОСТЬ ===")]
    [SerializeField, Range(0f, 1f)] private float runningAlpha = 0.3f;
    [SerializeField, Range(0f, 1f)] private float flyingAlpha = 0.5f;
    [SerializeField, Range(0f, 1f)] private float fallingAlpha = 0.6f;
    [SerializeField] private float alphaSmoothing = 8f;

    [Header("=== ТРЯСКА ===")]
    [SerializeField] private float baseShakeAmount = 5f;
    [SerializeField] private float maxShakeAmount = 25f;
    [SerializeField] private float baseShakeSpeed = 20f;
    [SerializeField] private float maxShakeSpeed = 60f;

    [Header("=== МЕРЦАНИЕ ===")]
    [SerializeField] private float shimmerSpeed = 4f;
    [SerializeField] private float shimmerIntensity = 0.2f;

    [Header("=== ПУЛЬСАЦИЯ ===")]
    [SerializeField] private float pulseSpeed = 3f;
    [SerializeField] private float pulseAmount = 0.04f;

    [Header("=== ЦВЕТА ===")]
    [SerializeField] private Color runColor = new Color(1f, 1f, 1f, 1f);
    [SerializeField] private Color flyColor = new Color(0.85f, 0.92f, 1f, 1f);
    [SerializeField] private Color fallColor = new Color(0.7f, 0.85f, 1f, 1f);

    // Components
    private RectTransform rectTransform;
    /// <summary>
    /// The anchored position captured at initialization; shake offsets are added to it and reset
    /// back to it.
    /// </summary>
    private Vector2 basePosition;
    private CanvasGroup canvasGroup;

    // State
    private float currentAlpha = 0f;
    private float currentIntensity = 0f;
    /// <summary>
    /// The player's position on the previous frame, used to derive speed.
    /// </summary>
    private Vector3 lastPosition;
    private float currentSpeed = 0f;

    // Animation timers
    private float shakeTimer = 0f;
    private float shimmerTimer = 0f;
    private float pulseTimer = 0f;

    // Initialization flag
    private bool isInitialized = false;

    void Start()
    {
        Initialize();
    }

    void Update()
    {
        // Stays inert when Initialize returned early.
        if (!isInitialized) return;

        CalculateSpeed();
        CalculateIntensity();
        UpdateAlpha();
        UpdateShake();
        UpdateShimmer();
        UpdatePulse();
        UpdateColor();
    }

    private void Initialize()
    {
        // Найти PlayerController если не заполнен
        if (playerController == null)
        {
            playerController = FindFirstObjectByType<PlayerController>();
        }

        if (playerController == null)
        {
            Debug.LogError("[SpeedEffectUI] PlayerController не найден!");
            return;
        }

        // Настроить UI компоненты
        if (speedEffectImage == null)
        {
            // Falls back to an Image on this same object.
            speedEffectImage = GetComponent<Image>();
        }

        if (speedEffectImage == null)
        {
            Debug.LogError("[SpeedEffectUI] Image не найден!");
            return;
        }

        rectTransform = speedEffectImage.GetComponent<RectTransform>();
        basePosition = rectTransform.anchoredPosition;

        // The CanvasGroup is created if missing because UpdateShimmer writes the visible alpha
        // through it.
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        // Seeding the position keeps the first frame from reporting the whole distance from the
        // origin as speed.
        lastPosition = playerController.transform.position;
        canvasGroup.alpha = 0f;

        isInitialized = true;
    }

    private void CalculateSpeed()
    {
        // Speed is measured from position change rather than read from the controller; with a
        // zero deltaTime (paused) the last speed is kept.
        if (Time.deltaTime <= 0f) return;
        Vector3 currentPosition = playerController.transform.position;
        Vector3 velocity = (currentPosition - lastPosition) / Time.deltaTime;
        lastPosition = currentPosition;

        currentSpeed = velocity.magnitude;

        // Корректируем скорость при падении, используя VerticalVelocity как дополнительную проверку
        if (!playerController.IsGrounded)
        {
            float verticalFallSpeed = Mathf.Abs(playerController.VerticalVelocity);
            // While airborne, the larger of the measured speed and the absolute vertical velocity
            // is kept.
            currentSpeed = Mathf.Max(currentSpeed, verticalFallSpeed);
        }
    }

    /// <summary>
    /// The target is the largest contribution among running (0.5), leaping (0.8) and falling (0 to
    /// 1 by fall speed). Falling excludes leaping by its own test, and running requires being
    /// grounded.
    /// </summary>
    private void CalculateIntensity()
    {
        // Расчет интенсивности эффекта в зависимости от состояния игрока
        float targetIntensity = 0f;

        // Проверяем бег
        bool isRunning = playerController.IsRunning && playerController.IsGrounded;

        // Проверяем прыжок/полет
        bool isFlying = playerController.IsLeaping;

        // Проверяем падение (вертикальная скорость отрицательная, игрок не в полете)
        bool isFalling = !playerController.IsGrounded &&
                        playerController.VerticalVelocity < -minFallSpeed &&
                        !playerController.IsLeaping;

        // Влияние бега
        if (showWhenRunning && isRunning)
        {
            targetIntensity = Mathf.Max(targetIntensity, 0.5f);
        }

        // Влияние полета
        if (showWhenFlying && isFlying)
        {
            targetIntensity = Mathf.Max(targetIntensity, 0.8f);
        }

        // Влияние падения (зависит от скорости падения)
        if (showWhenFalling && isFalling)
        {
            // With minFallSpeed 8, the factor maps fall speeds 8 to 24 onto 0 to 1. A fall speed
            // of 16 gives 0.5, and 24 or more gives 1.
            float fallFactor = Mathf.InverseLerp(minFallSpeed, minFallSpeed * 3f, Mathf.Abs(playerController.VerticalVelocity));
            targetIntensity = Mathf.Max(targetIntensity, fallFactor);
        }

        // Плавный переход интенсивности
        currentIntensity = Mathf.Lerp(currentIntensity, targetIntensity, 6f * Time.deltaTime);
    }

    /// <summary>
    /// Repeats the state tests of CalculateIntensity but maps them to the configured alphas.
    /// Falling alpha is scaled by fall strength: with minFallSpeed 8, falling at 20 gives strength
    /// 0.75 and alpha 0.6*0.75 = 0.45.
    /// </summary>
    private void UpdateAlpha()
    {
        float targetAlpha = 0f;

        bool isRunning = playerController.IsRunning && playerController.IsGrounded;
        bool isFlying = playerController.IsLeaping;
        bool isFalling = !playerController.IsGrounded && playerController.VerticalVelocity < -minFallSpeed && !playerController.IsLeaping;

        if (showWhenRunning && isRunning)
        {
            targetAlpha = Mathf.Max(targetAlpha, runningAlpha);
        }

        if (showWhenFlying && isFlying)
        {
            targetAlpha = Mathf.Max(targetAlpha, flyingAlpha);
        }

        if (showWhenFalling && isFalling)
        {
            float fallStrength = Mathf.InverseLerp(minFallSpeed, minFallSpeed * 3f, Mathf.Abs(playerController.VerticalVelocity));
            targetAlpha = Mathf.Max(targetAlpha, fallingAlpha * fallStrength);
        }

        // Плавный fade в/из
        currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, alphaSmoothing * Time.deltaTime);
    }

    private void UpdateShake()
    {
        if (currentAlpha < 0.01f)
        {
            rectTransform.anchoredPosition = basePosition;
            return;
        }

        // Динамическая интенсивность тряски
        float dynamicShakeSpeed = Mathf.Lerp(baseShakeSpeed, maxShakeSpeed, currentIntensity);
        float dynamicShakeAmount = Mathf.Lerp(baseShakeAmount, maxShakeAmount, currentIntensity);

        // The timer accumulates speed over time rather than multiplying total time, so a change in
        // speed does not jump the noise phase.
        shakeTimer += Time.deltaTime * dynamicShakeSpeed;

        // Комбинированный шум для более естественной тряски
        float shakeX = 0f;
        float shakeY = 0f;

        // Быстрая тряска
        shakeX += (Mathf.PerlinNoise(shakeTimer * 2f, 0f) - 0.5f) * 2f;
        shakeY += (Mathf.PerlinNoise(0f, shakeTimer * 2f) - 0.5f) * 2f;

        // Медленная тряска
        shakeX += (Mathf.PerlinNoise(shakeTimer, 100f) - 0.5f) * 1.5f;
        shakeY += (Mathf.PerlinNoise(100f, shakeTimer) - 0.5f) * 1.5f;

        // Динамические компоненты
        shakeX += Mathf.Sin(shakeTimer * 0.5f) * 0.5f;
        shakeY += Mathf.Cos(shakeTimer * 0.3f) * 0.3f;

        // The layers sum to a few units at most before scaling, and vertical shake is damped to
        // 60%.
        shakeX *= dynamicShakeAmount;
        shakeY *= dynamicShakeAmount * 0.6f;

        rectTransform.anchoredPosition = basePosition + new Vector2(shakeX, shakeY);
    }

    /// <summary>
    /// This is the only place canvasGroup.alpha changes after initialization, so the fade from
    /// UpdateAlpha becomes visible here.
    /// </summary>
    private void UpdateShimmer()
    {
        if (currentAlpha < 0.01f)
        {
            canvasGroup.alpha = 0f;
            return;
        }

        shimmerTimer += Time.deltaTime * shimmerSpeed * (1 + currentIntensity);

        // Комбинированное мерцание
        float shimmer1 = Mathf.Sin(shimmerTimer) * 0.5f + 0.5f;
        float shimmer2 = Mathf.Sin(shimmerTimer * 1.7f + 1f) * 0.5f + 0.5f;
        float shimmer3 = Mathf.Sin(shimmerTimer * 2.3f + 2f) * 0.5f + 0.5f;

        // Averaging three sines of unrelated frequency and phase gives an irregular value between
        // 0 and 1.
        float combinedShimmer = (shimmer1 + shimmer2 + shimmer3) / 3f;
        // At intensity 1 and shimmerIntensity 0.2, the output ranges from 0.8 to 1 of
        // currentAlpha.
        float shimmerAlpha = 1f - (combinedShimmer * shimmerIntensity * currentIntensity);

        canvasGroup.alpha = currentAlpha * shimmerAlpha;
    }

    /// <summary>
    /// At intensity 1 with pulseAmount 0.04, X scale swings from 0.96 to 1.04. Y swings from 0.98
    /// to 1.02 at 0.7 of the frequency.
    /// </summary>
    private void UpdatePulse()
    {
        if (currentAlpha < 0.01f)
        {
            rectTransform.localScale = Vector3.one;
            return;
        }

        // The pulse rate rises up to 1.5 times at full intensity.
        pulseTimer += Time.deltaTime * pulseSpeed * (1 + currentIntensity * 0.5f);
        float pulseX = 1 + Mathf.Sin(pulseTimer) * pulseAmount * currentIntensity;
        float pulseY = 1 + Mathf.Sin(pulseTimer * 0.7f) * pulseAmount * 0.5f * currentIntensity;

        rectTransform.localScale = new Vector3(pulseX, pulseY, 1f);
    }

    /// <summary>
    /// Leaping takes precedence, falling blends from runColor to fallColor by fall factor, and
    /// every other case uses runColor. While hidden, the colour is left as it was.
    /// </summary>
    private void UpdateColor()
    {
        if (currentAlpha < 0.01f)
        {
            return;
        }

        Color targetColor = runColor;

        bool isFlying = playerController.IsLeaping;
        bool isFalling = !playerController.IsGrounded && playerController.VerticalVelocity < -minFallSpeed && !playerController.IsLeaping;

        if (isFlying)
        {
            targetColor = flyColor;
        }
        else if (isFalling)
        {
            float fallFactor = Mathf.InverseLerp(minFallSpeed, minFallSpeed * 3f, Mathf.Abs(playerController.VerticalVelocity));
            targetColor = Color.Lerp(runColor, fallColor, fallFactor);
        }

        speedEffectImage.color = Color.Lerp(speedEffectImage.color, targetColor, 5f * Time.deltaTime);
    }

    // Публичные свойства для внешнего доступа
    public float CurrentSpeed => currentSpeed;
    public float EffectIntensity => currentIntensity;
    public bool IsActive => currentAlpha > 0.01f;
}
