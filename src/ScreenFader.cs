using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Full-screen black overlay for scene transitions: FadeOut takes it to opaque, FadeIn back to
/// clear. Awake publishes the fader as Instance for zones that have none assigned.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    public static ScreenFader Instance { get; private set; }

    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private Image overlayImage;

    [Header("=== ДЛИТЕЛЬНОСТЬ ===")]
    [SerializeField] private float fadeOutDuration = 0.5f;
    [SerializeField] private float fadeInDuration = 0.5f;

    private Coroutine fadeRoutine;

    private void Awake()
    {
        Instance = this;
        if (overlayImage) overlayImage.color = new Color(0f, 0f, 0f, overlayImage.color.a);
    }

    public void FadeOut() => StartFade(1f, fadeOutDuration);

    public void FadeIn() => StartFade(0f, fadeInDuration);

    private void StartFade(float target, float duration)
    {
        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        fadeRoutine = StartCoroutine(FadeRoutine(target, duration));
    }

    private IEnumerator FadeRoutine(float target, float duration)
    {
        float start = GetAlpha();
        // Unscaled time, so a fade still finishes while the game is slowed or paused.
        for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
        {
            SetAlpha(Mathf.Lerp(start, target, t / duration));
            yield return null;
        }
        SetAlpha(target);
        fadeRoutine = null;
    }

    private float GetAlpha() => overlayImage ? overlayImage.color.a : 0f;

    private void SetAlpha(float alpha)
    {
        if (overlayImage)
        {
            Color c = overlayImage.color;
            c.a = alpha;
            overlayImage.color = c;
        }
    }
}
