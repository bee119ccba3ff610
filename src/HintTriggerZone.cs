/*
 * Shows a sprite hint on a Canvas when the player walks into a box trigger, then waits for a
 * dismiss key. Entry calls ShowHint, which starts FadeIn. After the fade, ShowHintTextsDelayed
 * reveals the key prompts and PulseHintTexts swings their alpha until isShowing clears. A dismiss
 * key goes through HideHint and FadeOut, which can destroy the zone; the skip key cuts the hint
 * off at once and destroys allHintsParent. The static currentActiveZone lets a newly showing zone
 * cut off the one on screen, and fadeCoroutine marks a show or hide in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

/// <summary>
/// Триггер-зона для подсказок с UI изображением.
/// При входе игрока показывает спрайт по центру экрана через Canvas.
/// Показывает подсказку закрытия и удаляет триггер после нажатия клавиши.
/// Удаляет все подсказки при нажатии клавиши 0.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class HintTriggerZone : MonoBehaviour
{
    /// <summary>
    /// Needed for anything to appear: ShowHint and HideHint return early when it is null. Its alpha
    /// carries both fades, and its GameObject is switched on and off around them.
    /// </summary>
    [Header("=== UI ССЫЛКИ ===")]
    [Tooltip("CanvasGroup на UI элементе с подсказкой")]
    [SerializeField] private CanvasGroup hintCanvasGroup;
    
    /// <summary>
    /// Optional; ApplySprite skips all sprite and size work when it is null.
    /// </summary>
    [Tooltip("Image компонент для отображения подсказки")]
    [SerializeField] private Image hintImage;
    
    [Header("=== ТЕКСТ ЗАКРЫТИЯ ===")]
    [Tooltip("TextMeshPro для отображения 'ENTER - Close'")]
    [SerializeField] private TextMeshProUGUI closeHintText;
    
    [Tooltip("Или обычный UI Text (если не используешь TMPro)")]
    [SerializeField] private Text closeHintTextLegacy;
    
    [Header("=== ТЕКСТ УДАЛЕНИЯ ВСЕХ ПОДСКАЗОК ===")]
    [Tooltip("TextMeshPro для отображения '0 - Skip all hints'")]
    [SerializeField] private TextMeshProUGUI skipAllHintsText;
    
    [Tooltip("Или обычный UI Text")]
    [SerializeField] private Text skipAllHintsTextLegacy;
    
    /// <summary>
    /// Destroyed by SkipAllHints. When it is null the skip prompt is never revealed, but the skip
    /// key still hides this hint.
    /// </summary>
    [Header("=== УДАЛЕНИЕ ВСЕХ ПОДСКАЗОК ===")]
    [Tooltip("Родительский объект со всеми подсказками (будет удалён при нажатии 0)")]
    [SerializeField] private GameObject allHintsParent;
    
    [Header("=== КОНТЕНТ ПОДСКАЗКИ ===")]
    [Tooltip("Спрайт, который будет показан при входе в эту зону")]
    [SerializeField] private Sprite hintSprite;
    
    [Tooltip("Использовать нативный размер спрайта")]
    [SerializeField] private bool useNativeSize = false;
    
    [Tooltip("Скрывать при выходе из зоны")]
    [SerializeField] private bool hideOnExit;
    
    [Tooltip("Слой игрока")]
    [SerializeField] private LayerMask playerLayer;
    
    [Header("=== ТРИГГЕР ЗОНА ===")]
    [SerializeField] private Vector3 triggerSize = new Vector3(3f, 2f, 3f);
    [SerializeField] private Color gizmoColor = new Color(0f, 1f, 0.5f, 0.3f);
    [SerializeField] private Color gizmoWireColor = new Color(0f, 1f, 0.5f, 0.8f);
    
    [Tooltip("Текст подсказки закрытия")]
    [SerializeField] private string closeHintMessage = "ENTER - Close";
    
    [Tooltip("Показывать подсказку закрытия")]
    [SerializeField] private bool showCloseHint = true;
    
    [Tooltip("Мигание текста")]
    [SerializeField] private bool pulseCloseHint = true;
    
    [Tooltip("Скорость мигания")]
    [SerializeField] private float pulseSpeed = 2f;
    
    [Tooltip("Минимальная прозрачность при мигании")]
    [SerializeField, Range(0.3f, 1f)] private float pulseMinAlpha = 0.5f;
    
    [Tooltip("Текст для пропуска всех подсказок")]
    [SerializeField] private string skipAllHintsMessage = "0 - Skip all hints";
    
    [Tooltip("Показывать подсказку пропуска")]
    [SerializeField] private bool showSkipAllHint = true;
    
    [Tooltip("Клавиша для удаления всех подсказок")]
    [SerializeField] private KeyCode skipAllKey = KeyCode.Alpha0;
    
    [Tooltip("Сохранять соотношение сторон спрайта")]
    [SerializeField] private bool preserveAspect = true;
    
    [Tooltip("Кастомный размер (если не нативный)")]
    [SerializeField] private Vector2 customSize = new Vector2(400, 300);
    
    [Header("=== АНИМАЦИЯ ===")]
    [SerializeField] private float fadeInDuration = 0.5f;
    [SerializeField] private float fadeOutDuration = 0.3f;
    
    [Tooltip("Задержка перед появлением")]
    [SerializeField] private float showDelay = 0.2f;
    
    [Tooltip("Задержка появления текста закрытия")]
    [SerializeField] private float closeHintDelay = 0.3f;
    
    [Header("=== УПРАВЛЕНИЕ ===")]
    [SerializeField] private KeyCode dismissKey = KeyCode.Return;
    [SerializeField] private KeyCode altDismissKey = KeyCode.Space;
    
    [Header("=== ПОВЕДЕНИЕ ===")]
    [Tooltip("Удалить триггер-зону после закрытия подсказки")]
    [SerializeField] private bool destroyAfterDismiss = true;
    
    [Header("=== ЗВУКИ ===")]
    [SerializeField] private AudioClip showSound;
    [SerializeField] private AudioClip hideSound;
    [SerializeField] private AudioClip skipAllSound;
    
    /// <summary>
    /// Passed to PlayOneShot as its volume scale for all three clips.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float soundVolume = 0.5f;
    
    // Приватные поля
    private BoxCollider triggerCollider;
    /// <summary>
    /// True from the moment FadeIn passes its delay until FadeOut finishes or HideHintImmediate
    /// runs. It gates key input, the pulse loop and the delayed prompts.
    /// </summary>
    private bool isShowing = false;
    /// <summary>
    /// Set only after the delay, so a hint cancelled during its delay shows again on the next
    /// entry. It is never reset, so a fully shown hint does not trigger again.
    /// </summary>
    private bool hasBeenShown = false;
    private bool playerInZone = false;
    /// <summary>
    /// Non-null while FadeIn (including its delay) or FadeOut runs. OnTriggerExit uses this to spot
    /// a show that is still pending.
    /// </summary>
    private Coroutine fadeCoroutine;
    private Coroutine pulseCoroutine;
    /// <summary>
    /// Created only when at least one clip is assigned at Awake; otherwise PlaySound ignores every
    /// clip.
    /// </summary>
    private AudioSource audioSource;
    
    // Статический флаг для отслеживания текущей активной зоны
    private static HintTriggerZone currentActiveZone;
    
    /// <summary>
    /// Forces the collider into a trigger of triggerSize and hides the panel and both prompts, so
    /// the scene starts with no hint visible.
    /// </summary>
    private void Awake()
    {
        triggerCollider = GetComponent<BoxCollider>();
        triggerCollider.isTrigger = true;
        triggerCollider.size = triggerSize;
        
        if (showSound != null || hideSound != null || skipAllSound != null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // Fully 2D, so hint sounds play at the same level wherever the zone sits.
            audioSource.spatialBlend = 0f;
        }
        
        if (hintCanvasGroup != null)
        {
            hintCanvasGroup.alpha = 0f;
            hintCanvasGroup.gameObject.SetActive(false);
        }
        
        // Скрываем оба текста изначально
        SetCloseHintVisible(false);
        SetSkipAllHintVisible(false);
        
        // A LayerMask converts to int, so 0 means no layer was picked in the inspector.
        if (playerLayer == 0)
        {
            playerLayer = LayerMask.GetMask("Player", "Default");
        }
    }
    
    /// <summary>
    /// Both checks can fire in one frame. HideHint then starts FadeOut, which plays the hide sound,
    /// and SkipAllHints stops it at once, so the zone is hidden immediately and not destroyed.
    /// </summary>
    private void Update()
    {
        if (isShowing)
        {
            // Закрытие по Enter или Space
            if (Input.GetKeyDown(dismissKey) || Input.GetKeyDown(altDismissKey))
            {
                HideHint();
            }
            
            // Удаление всех подсказок по клавише 0
            if (Input.GetKeyDown(skipAllKey))
            {
                SkipAllHints();
            }
        }
    }
    
    /// <summary>
    /// Runs in the editor, keeping the collider matched to triggerSize while it is edited.
    /// </summary>
    private void OnValidate()
    {
        BoxCollider col = GetComponent<BoxCollider>();
        if (col != null)
        {
            col.size = triggerSize;
            col.isTrigger = true;
        }
    }
    
    /// <summary>
    /// Releases the static slot so a later ShowHint on another zone does not call into a disabled
    /// one.
    /// </summary>
    private void OnDisable()
    {
        if (currentActiveZone == this)
        {
            currentActiveZone = null;
        }
        
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
            pulseCoroutine = null;
        }
    }
    
    #region Триггер
    
    /// <summary>
    /// Presence is recorded before the hasBeenShown check, so re-entries still update playerInZone
    /// after the hint has run.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!IsPlayer(other)) return;
        
        playerInZone = true;
        
        if (hasBeenShown) return;
        
        ShowHint();
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (!IsPlayer(other)) return;
        
        playerInZone = false;
        
        // A hint past its delay fades out normally, which also destroys the zone when
        // destroyAfterDismiss is set.
        if (hideOnExit && isShowing)
        {
            HideHint();
        }
        else if (hideOnExit && fadeCoroutine != null)
        {
            // Still in its show delay: cancelled, so it never appears after the player has left.
            HideHintImmediate();
        }
    }
    
    /// <summary>
    /// Accepts a collider if any of three tests passes: its layer bit is in playerLayer, it is
    /// tagged Player, or it carries a PlayerController. For example, layer 8 gives 1 &lt;&lt; 8 =
    /// 256, which matches when the mask has that bit. With the fallback mask, anything on Default
    /// passes.
    /// </summary>
    private bool IsPlayer(Collider other)
    {
        if (((1 << other.gameObject.layer) & playerLayer) != 0)
            return true;
        
        if (other.CompareTag("Player"))
            return true;
        
        if (other.GetComponent<PlayerController>() != null)
            return true;
            
        return false;
    }
    
    #endregion
    
    #region Показ/скрытие подсказки
    
    /// <summary>
    /// While FadeOut runs isShowing is still true, so a show request then is ignored. A call during
    /// FadeIn's delay stops that routine and starts a fresh one, restarting the delay.
    /// </summary>
    public void ShowHint()
    {
        if (hintCanvasGroup == null) return;
        if (isShowing) return;
        
        // Only one hint is on screen at a time. Another zone's hint, shown or still in its delay,
        // is cut off at once, with no fade, sound or destroy.
        if (currentActiveZone != null && currentActiveZone != this)
        {
            currentActiveZone.HideHintImmediate();
        }
        
        // Claimed before the delay, so a zone still waiting to show can already be cut off by
        // another zone.
        currentActiveZone = this;
        
        if (fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);
        
        fadeCoroutine = StartCoroutine(FadeIn());
    }
    
    /// <summary>
    /// Works only on a hint past its delay; one still waiting is left running. OnTriggerExit uses
    /// HideHintImmediate for that case.
    /// </summary>
    public void HideHint()
    {
        if (hintCanvasGroup == null) return;
        if (!isShowing) return;
        
        if (fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);
        
        fadeCoroutine = StartCoroutine(FadeOut());
    }
    
    /// <summary>
    /// Clears all visible state in the same frame, with no sound and no destroy. Each step checks
    /// its own reference, so it can be called in any state, including by another zone taking over.
    /// </summary>
    public void HideHintImmediate()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }
        
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
            pulseCoroutine = null;
        }
        
        if (hintCanvasGroup != null)
        {
            hintCanvasGroup.alpha = 0f;
            hintCanvasGroup.gameObject.SetActive(false);
        }
        
        SetCloseHintVisible(false);
        SetSkipAllHintVisible(false);
        
        // A pending ShowHintTextsDelayed sees this false after its wait and exits, so the prompts
        // stay hidden.
        isShowing = false;
        
        if (currentActiveZone == this)
        {
            currentActiveZone = null;
        }
    }
    
    /// <summary>
    /// WaitForSeconds uses scaled time, while the fade below uses unscaled time. Leaving the zone
    /// during the delay cancels it when hideOnExit is set.
    /// </summary>
    private IEnumerator FadeIn()
    {
        // While Time.timeScale is 0 this wait does not advance, so the hint stays pending until
        // time resumes.
        if (showDelay > 0)
            yield return new WaitForSeconds(showDelay);
        
        // Applied after the delay, so a SetSprite call made during the delay still takes effect.
        ApplySprite();
        
        SetCloseHintText(closeHintMessage);
        SetSkipAllHintText(skipAllHintsMessage);
        
        hintCanvasGroup.gameObject.SetActive(true);
        // From here on Update accepts dismiss and skip keys, even while the panel is still fading
        // in.
        isShowing = true;
        hasBeenShown = true;
        
        PlaySound(showSound);
        
        float elapsed = 0f;
        // Starts from the current alpha rather than 0; after Awake or an immediate hide it is 0.
        float startAlpha = hintCanvasGroup.alpha;
        
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            // With fadeInDuration 0.5 and elapsed 0.25, t is 0.5 and eases to 1 - 0.5³ = 0.875, so
            // the panel is mostly opaque halfway through. On the last frame t can pass 1, and Lerp
            // clamps it.
            float t = elapsed / fadeInDuration;
            t = EaseOutCubic(t);
            hintCanvasGroup.alpha = Mathf.Lerp(startAlpha, 1f, t);
            yield return null;
        }
        
        // Snaps to the exact end value, since the last frame's step rarely lands on it.
        hintCanvasGroup.alpha = 1f;
        // Cleared so OnTriggerExit no longer treats the hint as pending.
        fadeCoroutine = null;
        
        // Not tracked in a field; the routine checks isShowing itself instead of being stopped on
        // hide.
        StartCoroutine(ShowHintTextsDelayed());
    }
    
    private IEnumerator ShowHintTextsDelayed()
    {
        yield return new WaitForSeconds(closeHintDelay);
        
        if (!isShowing) yield break;
        
        if (showCloseHint)
        {
            SetCloseHintVisible(true);
        }
        
        // The skip prompt appears only when there is something for the skip key to destroy.
        if (showSkipAllHint && allHintsParent != null)
        {
            SetSkipAllHintVisible(true);
        }
        
        // The pulse drives both texts even if only one was revealed; alpha written to an inactive
        // text has no visible effect.
        if (pulseCloseHint)
        {
            if (pulseCoroutine != null)
                StopCoroutine(pulseCoroutine);
            pulseCoroutine = StartCoroutine(PulseHintTexts());
        }
    }
    
    /// <summary>
    /// The prompts vanish and the hide sound plays at once; only the panel fades.
    /// </summary>
    private IEnumerator FadeOut()
    {
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
            pulseCoroutine = null;
        }
        
        SetCloseHintVisible(false);
        SetSkipAllHintVisible(false);
        
        PlaySound(hideSound);
        
        float elapsed = 0f;
        float startAlpha = hintCanvasGroup.alpha;
        
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / fadeOutDuration;
            // With fadeOutDuration 0.3 and elapsed 0.15, t is 0.5 and eases to 0.125, so alpha is
            // still 7/8 of its start. Most of the drop comes near the end.
            t = EaseInCubic(t);
            hintCanvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, t);
            yield return null;
        }
        
        hintCanvasGroup.alpha = 0f;
        hintCanvasGroup.gameObject.SetActive(false);
        isShowing = false;
        fadeCoroutine = null;
        
        // Released only if this zone still holds the slot.
        if (currentActiveZone == this)
        {
            currentActiveZone = null;
        }
        
        if (destroyAfterDismiss)
        {
            Destroy(gameObject);
        }
    }
    
    #endregion
    
    #region Удаление всех подсказок
    
    /// <summary>
    /// The skip sound starts before the hide. Destroy removes allHintsParent and all of its
    /// children at the end of the frame.
    /// </summary>
    private void SkipAllHints()
    {
        PlaySound(skipAllSound);
        HideHintImmediate();
        
        if (allHintsParent != null)
        {
            Destroy(allHintsParent);
        }
    }
    
    #endregion
    
    #region Управление текстом удаления
    
    private void SetSkipAllHintText(string text)
    {
        if (skipAllHintsText != null)
            skipAllHintsText.text = text;
        if (skipAllHintsTextLegacy != null)
            skipAllHintsTextLegacy.text = text;
    }
    
    /// <summary>
    /// Resets alpha to 1 on reveal, so a value left by the last pulse does not carry over.
    /// </summary>
    private void SetSkipAllHintVisible(bool visible)
    {
        if (skipAllHintsText != null)
        {
            skipAllHintsText.gameObject.SetActive(visible);
            if (visible)
            {
                Color c = skipAllHintsText.color;
                c.a = 1f;
                skipAllHintsText.color = c;
            }
        }
        if (skipAllHintsTextLegacy != null)
        {
            skipAllHintsTextLegacy.gameObject.SetActive(visible);
            if (visible)
            {
                Color c = skipAllHintsTextLegacy.color;
                c.a = 1f;
                skipAllHintsTextLegacy.color = c;
            }
        }
    }
    
    /// <summary>
    /// Called only from PulseHintTexts.
    /// </summary>
    private void SetSkipAllHintAlpha(float alpha)
    {
        if (skipAllHintsText != null)
        {
            Color c = skipAllHintsText.color;
            c.a = alpha;
            skipAllHintsText.color = c;
        }
        if (skipAllHintsTextLegacy != null)
        {
            Color c = skipAllHintsTextLegacy.color;
            c.a = alpha;
            skipAllHintsTextLegacy.color = c;
        }
    }
    
    #endregion
    
    #region Управление текстом закрытия
    
    private void SetCloseHintText(string text)
    {
        if (closeHintText != null)
            closeHintText.text = text;
        if (closeHintTextLegacy != null)
            closeHintTextLegacy.text = text;
    }
    
    /// <summary>
    /// Same reveal rule as the skip prompt: switching on resets alpha to 1 for both text kinds.
    /// </summary>
    private void SetCloseHintVisible(bool visible)
    {
        if (closeHintText != null)
        {
            closeHintText.gameObject.SetActive(visible);
            if (visible)
            {
                Color c = closeHintText.color;
                c.a = 1f;
                closeHintText.color = c;
            }
        }
        if (closeHintTextLegacy != null)
        {
            closeHintTextLegacy.gameObject.SetActive(visible);
            if (visible)
            {
                Color c = closeHintTextLegacy.color;
                c.a = 1f;
                closeHintTextLegacy.color = c;
            }
        }
    }
    
    private void SetCloseHintAlpha(float alpha)
    {
        if (closeHintText != null)
        {
            Color c = closeHintText.color;
            c.a = alpha;
            closeHintText.color = c;
        }
        if (closeHintTextLegacy != null)
        {
            Color c = closeHintTextLegacy.color;
            c.a = alpha;
            closeHintTextLegacy.color = c;
        }
    }
    
    /// <summary>
    /// With pulseMinAlpha 0.5, sin = -1 gives 0.5, sin = 0 gives 0.75 and sin = 1 gives 1. The loop
    /// ends on its own once isShowing turns false and clears its handle.
    /// </summary>
    private IEnumerator PulseHintTexts()
    {
        float time = 0f;
        
        while (isShowing)
        {
            time += Time.unscaledDeltaTime * pulseSpeed;
            float alpha = Mathf.Lerp(pulseMinAlpha, 1f, (Mathf.Sin(time * Mathf.PI) + 1f) * 0.5f);
            SetCloseHintAlpha(alpha);
            SetSkipAllHintAlpha(alpha);
            yield return null;
        }
        
        pulseCoroutine = null;
    }
    
    #endregion
    
    #region Спрайт
    
    /// <summary>
    /// With no hintSprite the image keeps what it already shows, but preserveAspect and sizing
    /// still apply. Native size needs a sprite. Otherwise the custom size is used if both sides are
    /// positive; if not, the RectTransform is left alone.
    /// </summary>
    private void ApplySprite()
    {
        if (hintImage == null) return;
        
        if (hintSprite != null)
        {
            hintImage.sprite = hintSprite;
        }
        
        hintImage.preserveAspect = preserveAspect;
        
        if (useNativeSize && hintSprite != null)
        {
            hintImage.SetNativeSize();
        }
        else if (customSize.x > 0 && customSize.y > 0)
        {
            RectTransform rt = hintImage.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.sizeDelta = customSize;
            }
        }
    }
    
    /// <summary>
    /// Stored for the next show; the image is swapped at once only while the hint is showing.
    /// </summary>
    public void SetSprite(Sprite newSprite)
    {
        hintSprite = newSprite;
        if (isShowing)
        {
            ApplySprite();
        }
    }
    
    public void SetSprite(Sprite newSprite, Vector2 size)
    {
        hintSprite = newSprite;
        // This overload also turns native sizing off for this zone from now on.
        customSize = size;
        useNativeSize = false;
        if (isShowing)
        {
            ApplySprite();
        }
    }
    
    #endregion
    
    #region Звуки
    
    private void PlaySound(AudioClip clip)
    {
        if (clip != null && audioSource != null)
        {
            // PlayOneShot lets overlapping clips, such as show then skip, play without cutting
            // each other off.
            audioSource.PlayOneShot(clip, soundVolume);
        }
    }
    
    #endregion
    
    #region Easing Functions
    
    /// <summary>
    /// Fast start and slow finish, with f(0) = 0 and f(1) = 1.
    /// </summary>
    private float EaseOutCubic(float t)
    {
        return 1f - Mathf.Pow(1f - t, 3f);
    }
    
    /// <summary>
    /// Slow start and fast finish, so a fade-out lingers before it drops.
    /// </summary>
    private float EaseInCubic(float t)
    {
        return t * t * t;
    }
    
    #endregion
    
    #region Публичные методы для контроля
    
    /// <summary>
    /// Has the same guards as ShowHint but ignores hasBeenShown, so it can show a hint that already
    /// ran, as long as the zone still exists.
    /// </summary>
    public void ForceShow()
    {
        ShowHint();
    }
    
    public void ForceHide()
    {
        HideHint();
    }
    
    public void SetCloseMessage(string message)
    {
        // Stored as well, because FadeIn writes closeHintMessage on every later show.
        closeHintMessage = message;
        if (isShowing)
        {
            SetCloseHintText(message);
        }
    }
    
    #endregion
    
    #region Отладка
    
    private void OnDrawGizmos()
    {
        Gizmos.color = gizmoColor;
        // The matrix makes the box follow the zone's position, rotation and scale, drawn at the
        // local origin like the collider's default center.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.zero, triggerSize);
        Gizmos.color = gizmoWireColor;
        Gizmos.DrawWireCube(Vector3.zero, triggerSize);
    }
    
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(gizmoColor.r, gizmoColor.g, gizmoColor.b, 0.5f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.zero, triggerSize);
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(Vector3.zero, triggerSize);
        
        if (hintSprite != null)
        {
            Gizmos.color = Color.white;
            // An editor built-in icon marks zones that have a sprite assigned.
            Gizmos.DrawIcon(transform.position + Vector3.up * 0.5f, "d_RawImage Icon", true);
        }
    }
    
    #endregion
}
