using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds the shared alarm state and, each frame, the highest sight and hearing levels across
/// enemies for the two-part detection HUD.
/// </summary>
public class StealthManager : MonoBehaviour
{
    public static StealthManager Instance;

    public bool GlobalAlert => globalAlert;
    public Vector3 LastKnownPlayerPos => lastKnownPlayerPos;
    
    [SerializeField] private float alertDuration = 15f;
    private bool globalAlert = false;
    private Vector3 lastKnownPlayerPos;
    private float alertTimer = 0f;

    public event Action<Vector3> OnPlayerSpotted;
    public event Action OnAlertEnd;

    // --- ДАННЫЕ ДЛЯ ДВУХСТВОРЧАТОГО UI ---
    public float MaxAwareness { get; private set; }
    public float MaxHearing { get; private set; }
    public Vector3 NearestListenerPos { get; private set; } // Позиция источника шума
    public bool IsDetected { get; private set; } // Отдельный флаг для стакана

    // Кэшируем врагов чтобы не грузить FindObjectsByType каждый кадр
    private List<AIVision> enemies = new List<AIVision>();
    private List<AIHearing> ears = new List<AIHearing>();

    /// <summary>
    /// The last instance to wake wins; no duplicate check is made.
    /// </summary>
    private void Awake() { Instance = this; }

    private void Update()
    {
        // Таймер глобальной тревоги
        if (globalAlert)
        {
            alertTimer -= Time.deltaTime;
            // The timer runs down here and can also be shortened in UpdateAwarenessStats in the
            // same frame.
            if (alertTimer <= 0) EndAlert();
        }

        // ОБНОВЛЕНИЕ СТАТИСТИКИ ДЛЯ ДВУХСТВОРЧАТОГО UI
        UpdateAwarenessStats();
    }

    void UpdateAwarenessStats()
    {
        // 1. Чистим списки от удаленных врагов
        enemies.RemoveAll(item => item == null);
        ears.RemoveAll(item => item == null);

        // 2. Ищем врагов и ухо раз в 30 кадров (заодно ловим новых врагов в зоне)
        if (enemies.Count == 0 || Time.frameCount % 30 == 0)
        {
            enemies = FindObjectsByType<AIVision>(FindObjectsSortMode.None).ToList();
            ears = FindObjectsByType<AIHearing>(FindObjectsSortMode.None).ToList();
        }

        // 3. ОЦЕНКА ЗРЕНИЯ (ГЛАЗ)
        MaxAwareness = 0f;
        bool anyVisualCatch = false;

        foreach (var v in enemies)
        {
            if (v.Awareness > MaxAwareness) MaxAwareness = v.Awareness;
            // 0.99 rather than 1 counts as seen so awareness that stops just short of 1 still
            // holds the alarm.
            if (v.Awareness >= 0.99f) anyVisualCatch = true;
        }

        // Тревога идёт, но никто нас сейчас не видит
        if (globalAlert && !anyVisualCatch)
        {
            if (enemies.Count == 0)
            {
                EndAlert(); // Если врагов нет, отменяем за 1 кадр
            }
            else if (MaxAwareness < 0.5f)
            {
                // Together with the normal countdown the alarm drains six times as fast while all
                // enemies are below half awareness.
                alertTimer -= Time.deltaTime * 5f; // Быстрый выход
            }
        }

        // 4. ОЦЕНКА СЛУХА (УХО)
        MaxHearing = 0f;
        AIHearing loudestEar = null;

        foreach (var h in ears)
        {
            // ИГНОРИРУЕМ шум, если враг уже нас вычислил зрением! Иначе компас будет дергаться по стенам
            var v = h.GetComponent<AIVision>();
            if (v != null && v.Awareness >= 0.99f) continue;

            if (h.HearingLevel > MaxHearing)
            {
                MaxHearing = h.HearingLevel;
                loudestEar = h;
            }
        }

        // With no qualifying ear the previous noise position is kept.
        if (loudestEar != null)
        {
            NearestListenerPos = loudestEar.transform.position;
        }

        // A reported alarm with no enemy at full sight still shows full detection.
        if (MaxAwareness >= 1f || globalAlert)
        {
            IsDetected = true;
            // Заставляем UI считать, что мы видим глаз 100%. Если турель поймала вас, вы все равно видите "!"
            if (MaxAwareness < 1f) MaxAwareness = 1f; 
        }
        else if (MaxAwareness <= 0f)
        {
            IsDetected = false;
            // ВАЖНО: Мы НЕ сбрасываем MaxAwareness в 0! Пусть стакан (HUD) плавно сам падает в StealthUI.cs
        }
    }

    public void ReportPlayer(Vector3 position)
    {
        lastKnownPlayerPos = position;
        // Every report restarts the full timer, but the spotted event fires only when an alarm
        // begins.
        alertTimer = alertDuration;

        if (!globalAlert)
        {
            globalAlert = true;
            OnPlayerSpotted?.Invoke(position);
        }
    }

    private void EndAlert()
    {
        globalAlert = false;
        // Awareness is reset on enemies so the next frame does not immediately count them as
        // seeing the player.
        foreach (var enemy in enemies)
        {
            if (enemy != null) enemy.ResetAwareness();
        }
        MaxAwareness = 0f;
        IsDetected = false;

        OnAlertEnd?.Invoke();
    }
}
