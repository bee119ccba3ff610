/*
 * Builds three ambience layers around the object: a looping 2D background on the attached
 * AudioSource, a looping 3D wind whose emitter drifts along Perlin noise, and one-shot 3D clips at
 * random points and intervals. Awake creates the two extra emitters as separate scene objects.
 * Update moves the wind emitter and counts down the random timer, and OnDestroy removes both
 * objects.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class DynamicAmbience : MonoBehaviour
{
    [Header("=== ФОНОВЫЙ ГУЛ (2D) ===")]
    [SerializeField][Range(0f, 1f)] private float backgroundVolume = 0.5f;
    [SerializeField] private AudioClip backgroundLoop;
    
    [Header("=== БЛУЖДАЮЩИЙ ВЕТЕР (3D LOOP) ===")]
    [SerializeField][Range(0f, 1f)] private float wanderingVolume = 0.8f;
    [SerializeField] private AudioClip wanderingLoop;
    [SerializeField] private float wanderRadius = 10f;
    [SerializeField] private float wanderSpeed = 0.5f;

    [Header("=== СЛУЧАЙНЫЕ ЗВУКИ (THUNDER/CREAK) ===")]
    [SerializeField][Range(0f, 1f)] private float randomClipsVolume = 1f;
    [SerializeField] private AudioClip[] randomClips;
    [Tooltip("Как часто играть? (сек)")]
    [SerializeField] private float minInterval = 5f;
    [SerializeField] private float maxInterval = 15f;

    private AudioSource bgSource;       // Для фонового гула
    private AudioSource wanderSource;   // Для блуждающего ветра
    private GameObject wanderObject;
    
    private AudioSource randomSource;   // Для громких редких звуков
    private GameObject randomObject;

    private float noiseOffset;
    private float randomTimer;

    void Awake()
    {
        // 1. Настройка Фонового гула (Global)
        bgSource = GetComponent<AudioSource>();
        bgSource.loop = true;
        bgSource.clip = backgroundLoop;
        bgSource.volume = backgroundVolume; // Применение
        bgSource.spatialBlend = 0f; // 2D
        bgSource.Play();

        // 2. Настройка Блуждающего ветра
        wanderObject = new GameObject("Ambience_Wind_3D");
        
        wanderSource = wanderObject.AddComponent<AudioSource>();
        wanderSource.loop = true;
        wanderSource.clip = wanderingLoop;
        wanderSource.volume = wanderingVolume; // Применение
        wanderSource.spatialBlend = 1f; // 3D (Объемный)
        wanderSource.dopplerLevel = 0f; // ВЫКЛЮЧАЕМ ЭФФЕКТ ДОПЛЕРА (устранение искажения при полете)
        wanderSource.minDistance = 5f;
        // With the default radius of 10, the wind stays audible up to 30 units.
        wanderSource.maxDistance = wanderRadius * 3f; // Расстоянием до спавна звука
        wanderSource.Play();

        // 3. Настройка Громких случайных звуков
        randomObject = new GameObject("Ambience_Random_3D");
        randomSource = randomObject.AddComponent<AudioSource>();
        randomSource.spatialBlend = 1f; // 3D
        
        // A random offset into the noise field gives each instance its own path.
        noiseOffset = Random.Range(0f, 100f);
        randomTimer = Random.Range(minInterval, maxInterval);
    }

    void Update()
    {
        // === ЛОГИКА БЛУЖДАНИЯ (PERLIN NOISE) ===
        float noiseTime = Time.time * wanderSpeed;
        // Noise near 0..1 is recentred to -1..1 and scaled, so with radius 10 X and Z stay roughly
        // within ±10. Y spans -0.5..0.5 times half the radius, about ±2.5.
        float noiseX = (Mathf.PerlinNoise(noiseTime, noiseOffset) - 0.5f) * 2f * wanderRadius;
        float noiseZ = (Mathf.PerlinNoise(noiseOffset, noiseTime) - 0.5f) * 2f * wanderRadius;
        float noiseY = (Mathf.PerlinNoise(noiseTime, noiseTime) - 0.5f) * (wanderRadius * 0.5f); // По высоте — меньше

        Vector3 targetPos = transform.position + new Vector3(noiseX, noiseY, noiseZ);
        // Lerping by deltaTime closes a fraction of the gap each frame, smoothing the emitter's
        // motion toward the moving target.
        wanderObject.transform.position = Vector3.Lerp(wanderObject.transform.position, targetPos, Time.deltaTime);


        // === ЛОГИКА СЛУЧАЙНЫХ ЗВУКОВ (THUNDER) ===
        if (randomClips.Length > 0)
        {
            // The timer runs only while clips exist; each expiry plays one clip and draws a new
            // interval between minInterval and maxInterval.
            randomTimer -= Time.deltaTime;
            
            if (randomTimer <= 0)
            {
                PlayRandomSound();
                randomTimer = Random.Range(minInterval, maxInterval);
            }
        }
    }

    void PlayRandomSound()
    {
        // Случайная точка вокруг игрока в пределах радиуса ветра
        Vector3 spawnPos = transform.position + Random.insideUnitSphere * wanderRadius;
        // The single emitter is moved to a random point within wanderRadius before each shot.
        randomObject.transform.position = spawnPos;

        AudioClip clip = randomClips[Random.Range(0, randomClips.Length)];
        
        // Используем PlayOneShot для того, чтобы звуки не обрезали друг друга
        randomSource.PlayOneShot(clip, randomClipsVolume);
    }
    
    /// <summary>
    /// The emitters are not children of this object, so they are destroyed explicitly.
    /// </summary>
    void OnDestroy()
    {
        if (wanderObject) Destroy(wanderObject);
        if (randomObject) Destroy(randomObject);
    }
}
