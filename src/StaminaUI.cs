/*
 * Displays the player's stamina bar and super-leap charge icons. Each frame it eases fill amounts
 * and colours toward the player's values. The stamina bar and outline pulse while the player is
 * exhausted, and the charge that is regenerating pulses too. InitializeUI finds the player, sizes
 * displayedCharges from MaxLeapCharges and hides surplus charge images. Update then runs stamina,
 * charges and pulse in that order, and does nothing without a player. Index i in leapChargeFills,
 * leapChargeOutlines and displayedCharges refers to the same charge slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StaminaUI : MonoBehaviour
{
    [Header("=== ССЫЛКА НА ИГРОКА ===")]
    [SerializeField] private PlayerController player;

    [Header("=== ОСНОВНАЯ СТАМИНА ===")]
    [SerializeField] private Image staminaFillImage;
    [SerializeField] private Image staminaOutlineImage;

    [Header("=== ЦВЕТА СТАМИНЫ ===")]
    [SerializeField] private Color staminaFullColor = new Color(0.2f, 0.7f, 1f, 1f);
    [SerializeField] private Color staminaMidColor = new Color(0.9f, 0.9f, 0.3f, 1f);
    [SerializeField] private Color staminaLowColor = new Color(1f, 0.2f, 0.2f, 1f);

    [Header("=== ЗАРЯДЫ СУПЕР-ПРЫЖКА ===")]
    [SerializeField] private List<Image> leapChargeFills = new List<Image>();
    [SerializeField] private List<Image> leapChargeOutlines = new List<Image>();

    [Header("=== ЦВЕТА ЗАРЯДОВ ===")]
    [SerializeField] private Color chargeFullColor = new Color(0.85f, 0.45f, 0.1f, 1f);
    [SerializeField] private Color chargeEmptyColor = new Color(0.15f, 0.15f, 0.15f, 0.4f);
    [SerializeField] private Color chargeRegenColor = new Color(0.95f, 0.65f, 0.2f, 0.75f);

    [Header("=== АНИМАЦИЯ ===")]
    [SerializeField] private float fillSpeed = 10f;
    [SerializeField] private float colorSpeed = 8f;
    [SerializeField] private float pulseSpeed = 4f;
    [SerializeField] private float pulseIntensity = 0.12f;

    private float displayedStamina = 1f;
    /// <summary>
    /// Holds one eased fill value per charge slot, sized from MaxLeapCharges when InitializeUI runs
    /// and starting full.
    /// </summary>
    private float[] displayedCharges;
    private float pulseTimer = 0f;

    void Start()
    {
        InitializeUI();
    }

    void Update()
    {
        if (player == null) return;

        UpdateStamina();
        UpdateLeapCharges();
        UpdatePulse();
    }

    private void InitializeUI()
    {
        if (player == null)
        {
            player = FindFirstObjectByType<PlayerController>();
        }

        if (player == null)
        {
            Debug.LogError("[StaminaUI] PlayerController не найден!");
            return;
        }

        // Инициализируем массив зарядов
        int maxCharges = player.MaxLeapCharges;
        displayedCharges = new float[maxCharges];
        for (int i = 0; i < displayedCharges.Length; i++)
        {
            displayedCharges[i] = 1f;
        }

        // Отключаем лишние картинки, если зарядов меньше, чем картинок
        for (int i = 0; i < leapChargeFills.Count; i++)
        {
            if (i >= maxCharges && leapChargeFills[i] != null)
            {
                // Отключаем весь контейнер (родительский объект)
                Transform parent = leapChargeFills[i].transform.parent;
                if (parent != null)
                {
                    parent.gameObject.SetActive(false);
                }
            }
        }

        displayedStamina = 1f;
    }

    private void UpdateStamina()
    {
        if (staminaFillImage == null) return;

        float targetStamina = player.StaminaNormalized;
        displayedStamina = Mathf.Lerp(displayedStamina, targetStamina, fillSpeed * Time.deltaTime);

        staminaFillImage.fillAmount = displayedStamina;

        // Цвет стамины: синий -> желтый -> красный
        Color targetColor = GetStaminaColor(displayedStamina);
        staminaFillImage.color = Color.Lerp(staminaFillImage.color, targetColor, colorSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Blends piecewise through the middle colour. At 0.75, t is 0.5 between full and mid. At 0.25,
    /// t is 0.5 between mid and low. Exactly 0.5 takes the else branch with t 0, which gives mid.
    /// Color.Lerp clamps t, so out-of-range input stays at an end colour.
    /// </summary>
    private Color GetStaminaColor(float staminaNormalized)
    {
        if (staminaNormalized > 0.5f)
        {
            // От полного (1) до 50% - интерполируем между полным и средним
            float t = (1f - staminaNormalized) * 2f; // 0..1
            return Color.Lerp(staminaFullColor, staminaMidColor, t);
        }
        else
        {
            // От 50% до пустого (0) - интерполируем между средним и низким
            float t = (0.5f - staminaNormalized) * 2f; // 0..1
            return Color.Lerp(staminaMidColor, staminaLowColor, t);
        }
    }

    /// <summary>
    /// Slots below currentCharges show full, the slot equal to currentCharges shows regen progress,
    /// and later slots show empty. With 3 slots, 1 charge and progress 0.4, the fills are 1, 0.4
    /// and 0. When all charges are full, no slot takes the regen branch.
    /// </summary>
    private void UpdateLeapCharges()
    {
        int currentCharges = player.CurrentLeapCharges;
        int maxCharges = player.MaxLeapCharges;
        float regenProgress = player.LeapChargeRegenProgress;

        // Stops at whichever is shorter, the image list or the charge count.
        for (int i = 0; i < leapChargeFills.Count && i < maxCharges; i++)
        {
            Image fillImage = leapChargeFills[i];
            if (fillImage == null) continue;

            float targetFill;
            Color targetColor;

            if (i < currentCharges)
            {
                // Полный заряд
                targetFill = 1f;
                targetColor = chargeFullColor;
            }
            else if (i == currentCharges)
            {
                // Регенерирующийся заряд (следующий за последним полным)
                targetFill = regenProgress;
                targetColor = chargeRegenColor;
            }
            else
            {
                // Пустой заряд
                targetFill = 0f;
                targetColor = chargeEmptyColor;
            }

            displayedCharges[i] = Mathf.Lerp(displayedCharges[i], targetFill, fillSpeed * Time.deltaTime);
            fillImage.fillAmount = displayedCharges[i];
            fillImage.color = Color.Lerp(fillImage.color, targetColor, colorSpeed * Time.deltaTime);
        }
    }

    private void UpdatePulse()
    {
        pulseTimer += Time.deltaTime * pulseSpeed;

        float pulseValue = 1f + Mathf.Sin(pulseTimer) * pulseIntensity;
        // Runs at twice the frequency of pulseValue; applied as scale to the exhausted stamina bar.
        float fastPulseValue = 1f + Mathf.Sin(pulseTimer * 2f) * pulseIntensity;

        // Пульс стамины
        if (player.IsExhausted)
        {
            ApplyPulse(staminaFillImage, fastPulseValue);
            ApplyPulse(staminaOutlineImage, fastPulseValue);
        }
        else
        {
            ResetPulse(staminaFillImage);
            ResetPulse(staminaOutlineImage);
        }

        // Пульс для восстанавливающегося заряда
        int currentCharges = player.CurrentLeapCharges;
        int maxCharges = player.MaxLeapCharges;

        for (int i = 0; i < maxCharges; i++)
        {
            // Only the next charge to fill pulses, and only while the player has fewer than the
            // maximum.
            bool isRegenerating = (i == currentCharges && currentCharges < maxCharges);

            if (i < leapChargeFills.Count && leapChargeFills[i] != null)
            {
                if (isRegenerating)
                {
                    ApplyPulse(leapChargeFills[i], pulseValue);
                }
                else
                {
                    ResetPulse(leapChargeFills[i]);
                }
            }

            if (i < leapChargeOutlines.Count && leapChargeOutlines[i] != null)
            {
                if (isRegenerating)
                {
                    ApplyPulse(leapChargeOutlines[i], pulseValue);
                }
                else
                {
                    ResetPulse(leapChargeOutlines[i]);
                }
            }
        }
    }

    /// <summary>
    /// Sets the scale directly, so the sine wave shows without lag.
    /// </summary>
    private void ApplyPulse(Image image, float pulseValue)
    {
        if (image == null) return;
        image.transform.localScale = Vector3.one * pulseValue;
    }

    /// <summary>
    /// Eases back toward unit scale at a fixed rate of 10, so a pulse that stops shrinks smoothly
    /// instead of popping.
    /// </summary>
    private void ResetPulse(Image image)
    {
        if (image == null) return;
        image.transform.localScale = Vector3.Lerp(image.transform.localScale, Vector3.one, 10f * Time.deltaTime);
    }
}
