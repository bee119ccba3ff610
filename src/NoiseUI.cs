/*
 * Drives two ear icons and their shared canvas group from a StealthManager's hearing level and the
 * position of its nearest listener. Each frame, Update turns the listener's horizontal direction
 * relative to the camera into a left and right intensity. UpdateEar then picks a sprite and colour
 * tier from the hearing level and eases each ear's colour and scale toward those targets. The
 * group alpha fades between idleAlpha and activeAlpha. Update does nothing while the manager or
 * either ear is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoiseUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private Camera mainCamera;

    [Header("=== УШИ UI ===")]
    [SerializeField] private Image leftEar;
    [SerializeField] private Image rightEar;
    [SerializeField] private CanvasGroup group;

    [Header("=== СПРАЙТЫ (ЛЕВОЕ УХО) ===")]
    [SerializeField] private Sprite leftQuiet;
    [SerializeField] private Sprite leftNoise;
    [SerializeField] private Sprite leftDetected;

    [Header("=== СПРАЙТЫ (ПРАВОЕ УХО) ===")]
    [SerializeField] private Sprite rightQuiet;
    [SerializeField] private Sprite rightNoise;
    [SerializeField] private Sprite rightDetected;

    [Header("=== ЦВЕТА ===")]
    [SerializeField] private Color quietColor = new Color(1, 1, 1, 1);
    [SerializeField] private Color hearingColor = new Color(1, 1, 0.5f);
    [SerializeField] private Color detectedColor = new Color(1, 0, 0);

    [Header("=== ПРОЗРАЧНОСТЬ ===")]
    [SerializeField] private float idleAlpha = 0.3f;
    [SerializeField] private float activeAlpha = 1.0f;

    [Header("=== АНИМАЦИЯ ===")]
    [SerializeField] private float colorSpeed = 5f;
    [SerializeField] private float fadeSpeed = 5f;
    [SerializeField] private float scalePunch = 1.3f;

    private StealthManager manager;

    void Start()
    {
        manager = StealthManager.Instance;
        // Falls back to a scene search when StealthManager.Instance is not set at the time this
        // Start runs.
        if (!manager) manager = FindFirstObjectByType<StealthManager>();

        if (!mainCamera) mainCamera = Camera.main;
        if (group) group.alpha = idleAlpha;
    }

    void Update()
    {
        if (!manager || !leftEar || !rightEar) return;

        float hearing = manager.MaxHearing;

        // --- 3D ROTATION ACCOUNT ---
        Vector3 dirToSound = (manager.NearestListenerPos - mainCamera.transform.position).normalized;
        dirToSound.y = 0; // Ignore height for ear balance
        // Normalizing again is needed because the flattened vector is shorter than 1. If the
        // listener is straight above or below, the vector becomes zero and balance comes out as 0.
        dirToSound.Normalize();

        Vector3 camRight = mainCamera.transform.right;
        camRight.y = 0;
        camRight.Normalize();

        // The value is the cosine of the horizontal angle: +1 means the listener is fully to the
        // camera's right, -1 fully left, and 0 straight ahead or behind.
        float balance = Vector3.Dot(camRight, dirToSound);

        // Power for ear intensity
        float leftIntensity = 0f;
        float rightIntensity = 0f;

        // Below 0.01 hearing, both intensities stay 0, so the ears ease back to unit scale.
        if (hearing > 0.01f)
        {
            // For balance 0.5, right is 1.0 and left 0.0, and doubling keeps them. For balance 0,
            // both are 0.5 and double to 1, so both ears are full for sound ahead or behind. For
            // balance -0.2, right becomes 0.6 and left 1.
            rightIntensity = Mathf.Clamp01(balance + 0.5f);
            leftIntensity = Mathf.Clamp01(-balance + 0.5f);

            // Boost intensity
            rightIntensity = Mathf.Clamp01(rightIntensity * 2f);
            leftIntensity = Mathf.Clamp01(leftIntensity * 2f);
        }

        UpdateEar(leftEar, hearing, leftIntensity, leftQuiet, leftNoise, leftDetected);
        UpdateEar(rightEar, hearing, rightIntensity, rightQuiet, rightNoise, rightDetected);

        // --- ОБЩАЯ ПРОЗРАЧНОСТЬ ---
        float targetGroupAlpha = (hearing > 0.05f) ? activeAlpha : idleAlpha;
        if (group) group.alpha = Mathf.Lerp(group.alpha, targetGroupAlpha, fadeSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Chooses one of three tiers. Detected needs at least 0.99, noise needs more than 0.05, and
    /// anything lower is quiet. The sprite switches at once, while colour and scale are eased.
    /// </summary>
    private void UpdateEar(Image ear, float hearingLevel, float intensity, Sprite sQuiet, Sprite sNoise, Sprite sDetected)
    {
        Color targetColor;
        Sprite targetSprite;

        // ЛОГИКА СПРАЙТОВ И ЦВЕТОВ
        if (hearingLevel >= 0.99f)
        {
            targetSprite = sDetected;
            targetColor = detectedColor;
        }
        else if (hearingLevel > 0.05f)
        {
            targetSprite = sNoise;
            // The colour moves from hearingColor toward orange as hearing rises; at 0.5 it sits
            // halfway.
            targetColor = Color.Lerp(hearingColor, new Color(1f, 0.5f, 0f), hearingLevel);
        }
        else
        {
            targetSprite = sQuiet;
            targetColor = quietColor;
        }

        // Мгновенная смена картинки (чтобы не было каши)
        if (targetSprite != null) ear.sprite = targetSprite;

        // APPLY SCALE Based on Intensity
        float punch = 1f + (scalePunch - 1f) * intensity;
        Vector3 targetScale = Vector3.one * punch;

        // Apply Transparency based on Intensity
        if (intensity < 0.2f && hearingLevel > 0.05f)
        {
            targetColor.a = 0.3f;
        }
        else
        {
            targetColor.a = 1.0f;
        }

        // Uses exponential easing that depends on frame rate. Color.Lerp clamps t, so once
        // colorSpeed*deltaTime reaches 1 the colour snaps to the target.
        ear.color = Color.Lerp(ear.color, targetColor, colorSpeed * Time.deltaTime);
        ear.rectTransform.localScale = Vector3.Lerp(ear.rectTransform.localScale, targetScale, fadeSpeed * Time.deltaTime);
    }
}
