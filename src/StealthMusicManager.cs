/*
 * Crossfades two looping music tracks from the stealth state: a tension loop that rises with the
 * highest enemy awareness and a combat loop that takes over during a global alert. Start finds the
 * StealthManager and starts both tracks, and Update then only moves their volumes toward targets
 * each frame.
 */
using UnityEngine;

public class StealthMusicManager : MonoBehaviour
{
    [Header("=== ИСТОЧНИКИ (АВТО-СОЗДАНИЕ) ===")]
    [SerializeField] private AudioSource tensionSource;
    [SerializeField] private AudioSource combatSource;

    [Header("=== МУЗЫКА ===")]
    [SerializeField] private AudioClip[] tensionLoops; // Можно добавить несколько лупов для разнообразия
    [SerializeField] private AudioClip combatLoop;

    [Header("=== НАСТРОЙКИ ===")]
    [SerializeField] private float fadeSpeed = 1.5f; // Скорость плавного исчезновения
    [SerializeField] private float maxTensionVolume = 0.7f;
    [SerializeField] private float maxCombatVolume = 0.6f;

    private StealthManager stealthManager;

    void Start()
    {
        stealthManager = StealthManager.Instance;
        // If both lookups fail, Update returns early every frame and the volumes are never driven.
        if (!stealthManager) stealthManager = FindFirstObjectByType<StealthManager>();

        SetupAudioSources();
    }

    /// <summary>
    /// Sources assigned in the Inspector are used as they are; only auto-created ones are made
    /// looping, 2D and silent.
    /// </summary>
    void SetupAudioSources()
    {
        // Если источники не назначены, создаем их автоматически
        if (tensionSource == null)
        {
            GameObject tGO = new GameObject("TensionAudio");
            tGO.transform.SetParent(transform);
            tensionSource = tGO.AddComponent<AudioSource>();
            tensionSource.loop = true;
            tensionSource.spatialBlend = 0; // 2D звук
            tensionSource.volume = 0;
        }

        if (combatSource == null)
        {
            GameObject cGO = new GameObject("CombatAudio");
            cGO.transform.SetParent(transform);
            combatSource = cGO.AddComponent<AudioSource>();
            combatSource.loop = true;
            combatSource.spatialBlend = 0; // 2D звук
            combatSource.volume = 0;
        }

        // Запускаем случайный напряжённый луп и боевой луп (оба играют беззвучно, пока громкость 0)
        if (tensionLoops != null && tensionLoops.Length > 0)
        {
            // One tension loop is picked per Start and kept from then on.
            tensionSource.clip = tensionLoops[Random.Range(0, tensionLoops.Length)];
            tensionSource.Play();
        }
        if (combatLoop != null)
        {
            combatSource.clip = combatLoop;
            combatSource.Play();
        }
    }

    void Update()
    {
        if (!stealthManager) return;

        float awareness = stealthManager.MaxAwareness;
        bool isAlert = stealthManager.GlobalAlert;

        // 1. ЦЕЛИ ДЛЯ ГРОМКОСТИ
        // Напряжённый луп нарастает вместе с подозрением и затихает,
        // когда начинается тревога и вступает боевой луп
        float targetTension = (awareness > 0.05f && !isAlert) ? awareness * maxTensionVolume : 0f;
        // Example: awareness 0.5 outside an alert gives tension 0.5 × 0.7 = 0.35; awareness of
        // 0.05 or less, or any alert, gives 0, while combat goes to 0.6 during an alert.
        float targetCombat = isAlert ? maxCombatVolume : 0f;

        // 2. ПЛАВНОЕ ИЗМЕНЕНИЕ ГРОМКОСТИ
        if (tensionSource)
        {
            // Lerp by fadeSpeed × deltaTime closes a fraction of the gap each frame, e.g. 1.5 / 60
            // = 2.5% at 60 fps, so fades ease out rather than running linearly.
            tensionSource.volume = Mathf.Lerp(tensionSource.volume, targetTension, fadeSpeed * Time.deltaTime);
        }
        if (combatSource)
        {
            combatSource.volume = Mathf.Lerp(combatSource.volume, targetCombat, fadeSpeed * Time.deltaTime);
        }
    }
}
