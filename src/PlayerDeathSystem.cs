/*
 * Turns the player's death event into an optional slow-motion pause, a fade to black and a reload
 * of the current scene. Awake caches the PlayerController and hides the overlay, while OnEnable
 * and OnDisable attach and detach HandleDeath on its OnDeath event. HandleDeath starts one
 * coroutine, and a flag blocks repeats. The coroutine changes the time scale, raises the overlay's
 * alpha through SetScreenAlpha, then calls RestartLevel. The overlay is a CanvasGroup or, when
 * that is unassigned, an Image.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

// Этот компонент как бы часть игрока, чтобы он всегда сам находил его PlayerController
[RequireComponent(typeof(PlayerController))]
public class PlayerDeathSystem : MonoBehaviour
{
    [Header("=== ИНТЕРФЕЙС СМЕРТИ ===")]
    [Tooltip("Перетащи сюда CanvasGroup черного экрана (если есть)")]
    [SerializeField] private CanvasGroup deathScreenCanvasGroup;

    [Tooltip("Или перетащи сюда Image черного экрана (если нет CanvasGroup)")]
    [SerializeField] private Image deathScreenImage;

    [Header("=== ТАЙМИНГИ ===")]
    [Tooltip("Сколько ждать перед началом затемнения (сек)")]
    [SerializeField] private float fadeDelay = 0.5f;

    [Tooltip("Длительность затемнения до черного (сек)")]
    [SerializeField] private float fadeDuration = 1.5f;

    [Tooltip("Сколько ждать на ПОЛНОСТЬЮ черном экране перед рестартом (сек)")]
    [SerializeField] private float waitOnBlackScreen = 3f;

    [Header("=== ЭФФЕКТЫ ===")]
    [Tooltip("Замедлять ли время при смерти?")]
    [SerializeField] private bool useSlowMotion = true;

    [Tooltip("Сила замедления (0.1 - очень медленно, 1.0 - нормально)")]
    [SerializeField] private float slowMotionScale = 0.3f;

    [Tooltip("Как долго длится замедление")]
    [SerializeField] private float slowMotionDuration = 1.5f;

    // --- Приватные переменные ---
    private PlayerController player;
    /// <summary>
    /// Set when the sequence starts and never reset in this class.
    /// </summary>
    private bool isProcessingDeath = false; // Защита от двойного вызова смерти

    private void Awake()
    {
        // 1. Ищем PlayerController на этом же объекте
        player = GetComponent<PlayerController>();

        // 2. Прячем затемнение в начале игры
        HideDeathScreen();
    }

    private void OnEnable()
    {
        // Awake runs before OnEnable on the same component, so player is already looked up here.
        if (player != null)
        {
            player.OnDeath += HandleDeath;
        }
    }

    private void OnDisable()
    {
        if (player != null)
        {
            // Detaching keeps a disabled component from receiving death events.
            player.OnDeath -= HandleDeath;
        }
    }

    private void HideDeathScreen()
    {
        if (deathScreenCanvasGroup != null)
        {
            deathScreenCanvasGroup.alpha = 0f;
            deathScreenCanvasGroup.gameObject.SetActive(false);
        }
        else if (deathScreenImage != null)
        {
            deathScreenImage.gameObject.SetActive(false);
            Color c = deathScreenImage.color;
            c.a = 0f;
            deathScreenImage.color = c;
        }
    }

    private void HandleDeath()
    {
        // A second death while the sequence runs would start a parallel coroutine fighting over
        // alpha and time scale.
        if (isProcessingDeath) return;
        StartCoroutine(DeathSequence());
    }

    private IEnumerator DeathSequence()
    {
        isProcessingDeath = true;

        // --- ЭФФЕКТ ЗАМЕДЛЕНИЯ ---
        if (useSlowMotion)
        {
            Time.timeScale = slowMotionScale;
            // Scales the physics step with time, assuming 0.02 as the default: a scale of 0.3
            // gives 0.006-second steps.
            Time.fixedDeltaTime = 0.02f * slowMotionScale;

            // A realtime wait lasts slowMotionDuration real seconds. A scaled wait of 1.5 at a
            // scale of 0.3 would take 5.
            yield return new WaitForSecondsRealtime(slowMotionDuration);

            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
        }

        // Ждем перед затемнением
        yield return new WaitForSeconds(fadeDelay);

        // Включаем UI
        if (deathScreenCanvasGroup != null)
            deathScreenCanvasGroup.gameObject.SetActive(true);
        else if (deathScreenImage != null)
            deathScreenImage.gameObject.SetActive(true);

        // Плавное затемнение
        float timer = 0f;
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            // With fadeDuration at 1.5, alpha reaches 0.5 after 0.75 seconds.
            float alpha = Mathf.Clamp01(timer / fadeDuration);
            SetScreenAlpha(alpha);
            yield return null;
        }

        // Covers a zero or negative fadeDuration, where the loop never runs.
        SetScreenAlpha(1f);

        // Ждем на черном экране
        yield return new WaitForSeconds(waitOnBlackScreen);

        // Перезапуск
        RestartLevel();
    }

    // Хелпер чтобы менять прозрачность либо через CanvasGroup, либо через Image
    private void SetScreenAlpha(float alpha)
    {
        if (deathScreenCanvasGroup != null)
        {
            // When both overlays are assigned, only the CanvasGroup is faded.
            deathScreenCanvasGroup.alpha = alpha;
        }
        else if (deathScreenImage != null)
        {
            Color c = deathScreenImage.color;
            c.a = alpha;
            deathScreenImage.color = c;
        }
    }

    private void RestartLevel()
    {
        // Resets time to the normal scale and physics step before the reload, whatever state they
        // are in when this is called.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
