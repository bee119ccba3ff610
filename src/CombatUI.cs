/*
 * Drives the player's combat HUD from a PlayerCombatSystem: a mode icon, a pair of fist images
 * that slide in and out, and a shield meter. Start caches rest positions and scales, and finds the
 * combat system if it is unset. Each Update first picks targets from IsCombatMode, then eases
 * every element toward them. Punch and finisher events start a short coroutine that knocks one
 * fist out of its rest pose and then restores it. While that coroutine runs, a per-side flag stops
 * UpdateBlockSprites from overwriting the punch sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CombatUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private PlayerCombatSystem combatSystem;
    
    [Header("=== ИКОНКА РЕЖИМА (X) ===")]
    [SerializeField] private CanvasGroup uiGroup;
    [SerializeField] private Image iconFill;
    [SerializeField] private Image iconOutline;
    
    [Header("=== КУЛАКИ (UI) ===")]
    [SerializeField] private CanvasGroup fistsGroup;
    [SerializeField] private RectTransform fistsContainer;

    [Header("=== СПРАЙТЫ КУЛАКОВ ===")]
    [SerializeField] private Image leftFistImage;
    [SerializeField] private Image rightFistImage;

    [Space(5)] 
    [SerializeField] private Sprite leftIdleSprite;  
    [SerializeField] private Sprite leftBlockSprite; 
    [SerializeField] private Sprite leftPunchSprite; 

    [Space(5)]
    [SerializeField] private Sprite rightIdleSprite;
    [SerializeField] private Sprite rightBlockSprite; 
    [SerializeField] private Sprite rightPunchSprite; 

    [Header("=== АНИМАЦИЯ УДАРА ===")]
    [SerializeField] private float punchDuration = 0.15f; 
    [SerializeField] private float punchScalePunch = 1.3f; 
    [Tooltip("Разброс позиции при ударе (сила импакта UI)")]
    [SerializeField] private float punchRandomOffset = 75f; 
    [Tooltip("Случайный наклон кулака при ударе")]
    [SerializeField] private float punchRotationRandom = 15f; 

    [Header("=== ИКОНКА ЩИТА (БЛОК) ===")]
    [SerializeField] private CanvasGroup shieldGroup;
    [SerializeField] private Image shieldFill;
    [SerializeField] private Image shieldOutline;
    [Header("=== НАСТРОЙКИ ЩИТА ===")]
    [SerializeField] private Color shieldFullColor = Color.white;
    [SerializeField] private Color shieldLowColor = Color.red;

    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color combatColor = new Color(1f, 0.3f, 0.3f, 1f);
    /// <summary>
    /// One rate for every eased value here: at 60 fps, 8 * (1/60) ≈ 0.13, so each frame covers
    /// about 13% of the remaining gap, and the Lerp clamps this at 1 on very long frames.
    /// </summary>
    [SerializeField] private float fadeSpeed = 8f;
    /// <summary>
    /// Multiplies the cached icon scale in combat mode, so 0.85 shrinks the icon to 85% of its rest
    /// size.
    /// </summary>
    [SerializeField] private float combatScaleMultiplier = 0.85f;
    [SerializeField] private float fistsSlideDistance = 150f;
    
    /// <summary>
    /// Written each frame by CheckStatus and read by UpdateMainIcon, so CheckStatus must run first.
    /// </summary>
    private Color targetFillColor;
    private float targetScale = 1f;
    
    private Vector2 activeFistsPos;
    private Vector2 hiddenFistsPos;

    private Vector3 originalIconScale;
    /// <summary>
    /// Until Start captures the real values, the resets in OnDisable write a scale of one.
    /// </summary>
    private Vector3 leftFistOriginalScale = Vector3.one;
    private Vector3 rightFistOriginalScale = Vector3.one;
    private Vector3 originalShieldScale = Vector3.one;

    private Vector2 leftFistOriginalPos;
    private Vector2 rightFistOriginalPos;

    /// <summary>
    /// True while PunchRoutine owns that fist's sprite and transform; UpdateBlockSprites leaves
    /// that side alone.
    /// </summary>
    private bool isPunchingLeft = false;
    private bool isPunchingRight = false;

    private void Start()
    {
        // OnEnable ran first with no reference, so the events are hooked here to the one found.
        if (combatSystem == null)
        {
            // If no instance exists, the OnEnable call below subscribes nothing and the null
            // checks keep every later method idle.
            combatSystem = FindFirstObjectByType<PlayerCombatSystem>();
            OnEnable();
        }

        if (uiGroup) uiGroup.alpha = 1f;

        if (iconFill)
        {
            originalIconScale = iconFill.rectTransform.localScale;
        }

        if (fistsContainer)
        {
            activeFistsPos = fistsContainer.anchoredPosition;
            // The hidden slot is straight below the editor position: an active (0, 0) with 150
            // gives a hidden (0, -150), where the fists start.
            hiddenFistsPos = activeFistsPos - new Vector2(0, fistsSlideDistance);
            fistsContainer.anchoredPosition = hiddenFistsPos;
        }
        if (fistsGroup) fistsGroup.alpha = 0f;

        if (shieldGroup) 
        {
            shieldGroup.alpha = 0f;
            originalShieldScale = shieldGroup.transform.localScale;
        }

        if (leftFistImage) 
        {
            leftFistOriginalScale = leftFistImage.rectTransform.localScale;
            leftFistOriginalPos = leftFistImage.rectTransform.anchoredPosition;
            leftFistImage.sprite = leftIdleSprite;
        }
        if (rightFistImage) 
        {
            rightFistOriginalScale = rightFistImage.rectTransform.localScale;
            rightFistOriginalPos = rightFistImage.rectTransform.anchoredPosition;
            rightFistImage.sprite = rightIdleSprite;
        }
    }

    private void OnEnable()
    {
        if (combatSystem)
        {
            combatSystem.OnPunchLeft += AnimateLeftPunch;
            combatSystem.OnPunchRight += AnimateRightPunch;
            combatSystem.OnFinisher += AnimateFinisher;
        }
    }

    private void OnDisable()
    {
        if (combatSystem)
        {
            combatSystem.OnPunchLeft -= AnimateLeftPunch;
            combatSystem.OnPunchRight -= AnimateRightPunch;
            combatSystem.OnFinisher -= AnimateFinisher;
        }
        
        // Interrupted punch routines never reach their own restore code, so their flags and
        // transforms are reset by hand below.
        StopAllCoroutines();
        isPunchingLeft = false;
        isPunchingRight = false;
        
        if (leftFistImage)
        {
            leftFistImage.rectTransform.localScale = leftFistOriginalScale;
            leftFistImage.rectTransform.anchoredPosition = leftFistOriginalPos;
            leftFistImage.rectTransform.localRotation = Quaternion.identity;
        }
        if (rightFistImage)
        {
            rightFistImage.rectTransform.localScale = rightFistOriginalScale;
            rightFistImage.rectTransform.anchoredPosition = rightFistOriginalPos;
            rightFistImage.rectTransform.localRotation = Quaternion.identity;
        }
        // With both flags now false, this sets idle or block sprites to match the current blocking
        // state.
        UpdateBlockSprites(); 
    }

    private void Update()
    {
        // Targets are computed before any element eases toward them, so all elements react on the
        // same frame.
        CheckStatus();
        UpdateMainIcon();
        UpdateFists();
        UpdateShield();
        UpdateBlockSprites(); 
    }

    private void CheckStatus()
    {
        if (combatSystem == null) return;

        if (combatSystem.IsCombatMode)
        {
            targetFillColor = combatColor;
            targetScale = combatScaleMultiplier;
        }
        else 
        {
            targetFillColor = normalColor;
            targetScale = 1f;
        }
    }

    private void UpdateMainIcon()
    {
        if (iconFill == null) return;

        // Colour and scale both ease toward the target, and the scale target is the cached rest
        // scale times targetScale, never the current scale.
        iconFill.color = Color.Lerp(iconFill.color, targetFillColor, fadeSpeed * Time.deltaTime);
        Vector3 targetVec = originalIconScale * targetScale;
        iconFill.rectTransform.localScale = Vector3.Lerp(iconFill.rectTransform.localScale, targetVec, fadeSpeed * Time.deltaTime);
        
        if (iconOutline) 
        {
            // The outline always eases back to normalColor and takes no combat tint.
            iconOutline.color = Color.Lerp(iconOutline.color, normalColor, fadeSpeed * Time.deltaTime);
        }
    }

    private void UpdateFists()
    {
        if (combatSystem == null) return;
        
        bool active = combatSystem.IsCombatMode;
        
        float targetAlpha = active ? 1f : 0f;
        Vector2 targetPos = active ? activeFistsPos : hiddenFistsPos;

        if (fistsGroup)
            fistsGroup.alpha = Mathf.Lerp(fistsGroup.alpha, targetAlpha, fadeSpeed * Time.deltaTime);

        if (fistsContainer)
            fistsContainer.anchoredPosition = Vector2.Lerp(fistsContainer.anchoredPosition, targetPos, fadeSpeed * Time.deltaTime);
    }

    private void UpdateShield()
    {
        if (combatSystem == null || shieldGroup == null) return;

        bool active = combatSystem.IsCombatMode;
        // The shield fades in and out with combat mode, at the same rate as the fists.
        shieldGroup.alpha = Mathf.Lerp(shieldGroup.alpha, active ? 1f : 0f, fadeSpeed * Time.deltaTime);

        if (shieldFill)
        {
            float energy = combatSystem.BlockEnergyNormalized;
            // The fill follows block energy exactly, with no easing; only its colour is smoothed.
            shieldFill.fillAmount = energy;

            Color targetC;
            // A broken block shows the low colour at any energy; otherwise 0.5 energy gives the
            // colour halfway between low and full.
            if (combatSystem.IsBlockBroken)
                targetC = shieldLowColor; 
            else
                targetC = Color.Lerp(shieldLowColor, shieldFullColor, energy); 

            shieldFill.color = Color.Lerp(shieldFill.color, targetC, fadeSpeed * Time.deltaTime);
        }
    }
    
    private void UpdateBlockSprites()
    {
        if (combatSystem == null) return;
        
        bool isBlocking = combatSystem.IsBlocking;

        // Blocking swaps to block sprites each frame, but a fist that is mid-punch keeps its punch
        // sprite until its routine ends.
        if (!isPunchingLeft && leftFistImage)
        {
            leftFistImage.sprite = isBlocking ? leftBlockSprite : leftIdleSprite;
        }
        if (!isPunchingRight && rightFistImage)
        {
            rightFistImage.sprite = isBlocking ? rightBlockSprite : rightIdleSprite;
        }
    }

    private void AnimateLeftPunch()
    {
        // StartCoroutine cannot run on an inactive object, so events that arrive while the HUD is
        // hidden are dropped.
        if (leftFistImage && gameObject.activeInHierarchy)
            StartCoroutine(PunchRoutine(leftFistImage, leftPunchSprite, leftFistOriginalScale, leftFistOriginalPos, true));
    }

    private void AnimateRightPunch()
    {
        if (rightFistImage && gameObject.activeInHierarchy)
            StartCoroutine(PunchRoutine(rightFistImage, rightPunchSprite, rightFistOriginalScale, rightFistOriginalPos, false));
    }

    private void AnimateFinisher(bool isLeft)
    {
        if (!gameObject.activeInHierarchy) return;
        
        if (isLeft && leftFistImage)
        {
            // A finisher reuses the same knock animation, but shows the block sprite instead of
            // the punch sprite.
            StartCoroutine(PunchRoutine(leftFistImage, leftBlockSprite, leftFistOriginalScale, leftFistOriginalPos, true));
        }
        else if (!isLeft && rightFistImage)
        {
            StartCoroutine(PunchRoutine(rightFistImage, rightBlockSprite, rightFistOriginalScale, rightFistOriginalPos, false));
        }
    }

    private IEnumerator PunchRoutine(Image fist, Sprite punchSprite, Vector3 baseScale, Vector2 basePos, bool isLeft)
    {
        // Set before the sprite swap, so the UpdateBlockSprites call in this same frame's Update
        // skips this fist.
        if (isLeft) isPunchingLeft = true;
        else isPunchingRight = true;

        if (punchSprite) fist.sprite = punchSprite;

        // Случайное смещение и наклон - сила импакта передаётся в UI
        fist.rectTransform.localScale = baseScale * punchScalePunch;
        // The pose is built from the cached rest values passed in, not from the current transform,
        // so a punch that starts during another one does not compound the scale or offset.
        Vector2 randomOffset = Random.insideUnitCircle * punchRandomOffset;
        fist.rectTransform.anchoredPosition = basePos + randomOffset;
        // A uniform tilt between -15 and +15 degrees with the default setting, around the
        // screen-facing Z axis.
        float randomRotation = Random.Range(-punchRotationRandom, punchRotationRandom);
        fist.rectTransform.localRotation = Quaternion.Euler(0, 0, randomRotation);

        yield return new WaitForSeconds(punchDuration);

        fist.rectTransform.localScale = baseScale;
        fist.rectTransform.anchoredPosition = basePos;
        fist.rectTransform.localRotation = Quaternion.identity;

        if (isLeft) isPunchingLeft = false;
        else isPunchingRight = false;

        // Called at once, so the idle or block sprite returns without waiting a frame.
        UpdateBlockSprites();
    }
}
