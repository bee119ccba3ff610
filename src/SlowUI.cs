/*
 * Fades a slime vignette in while the player is slowed and out otherwise. Start zeroes the image
 * alpha, activates it, and subscribes to the player's OnSlowStateChanged event. The handler only
 * sets a target alpha, and Update eases the image toward it each frame. OnDestroy unsubscribes
 * from the same player.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlowUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private PlayerController player;
    [SerializeField] private Image slimeVignette;

    [Header("=== АНИМАЦИЯ ===")]
    [SerializeField] private float fadeSpeed = 2f;
    [SerializeField] private float maxAlpha = 0.8f;

    private float targetAlpha = 0f;

    void Start()
    {
        if (player == null)
        {
            player = FindFirstObjectByType<PlayerController>();
        }

        if (slimeVignette)
        {
            Color c = slimeVignette.color;
            c.a = 0f;
            slimeVignette.color = c;
            // The object is activated at zero alpha, so the fade in Update alone makes it appear.
            slimeVignette.gameObject.SetActive(true);
        }

        if (player)
        {
            player.OnSlowStateChanged += OnSlowChange;
        }
    }

    void OnDestroy()
    {
        if (player)
        {
            player.OnSlowStateChanged -= OnSlowChange;
        }
    }

    private void OnSlowChange(bool isSlowed) => targetAlpha = isSlowed ? maxAlpha : 0f;

    void Update()
    {
        if (!slimeVignette) return;

        Color c = slimeVignette.color;
        c.a = Mathf.Lerp(c.a, targetAlpha, fadeSpeed * Time.deltaTime);
        slimeVignette.color = c;
    }
}
