/*
 * Predicts and draws the path of a charged jump while the player is charging and allowed to leap.
 * Each frame Update reads the scroll wheel into a stored leap distance (crouching) or jump height
 * (standing), and ComputeTrajectory picks one of two builders that each produce three quadratic
 * Bezier points for GeneratePath. GeneratePath samples the curve into the reused computedPath
 * array, sphere-casts each segment to find the first obstacle, falls back to a downward ray at the
 * curve end, classifies the landing and estimates flight time. UpdateVisuals then copies the path
 * into a LineRenderer, colours it and a landing marker by landing type, and fades parts near the
 * camera.
 */
using UnityEngine;

/// <summary>
/// ПРОГНОЗИРОВАНИЕ ТРАЕКТОРИИ ПРЫЖКА
/// 
/// ДВА РЕЖИМА ПРЫЖКА (при зарядке):
/// 1. ВЫСЬ (стоя): Колесо ↑ = выше
///    Параметры: высота и дистанция приземления
/// 2. ВДАЛЬ (присед): Колесо ↑ = дальше, дистанция приземления
///    Дуга фиксированно низкая, стреляет почти горизонтально
/// </summary>
public class JumpTrajectoryPredictor : MonoBehaviour
{
    [Header("========== ССЫЛКИ ==========")]
    [SerializeField] private PlayerController player;
    [SerializeField] private Transform playerCamera;

    /// <summary>
    /// These offsets build a point beside the camera (right, up, back) that the first
    /// visualBlendCount path points are pulled toward, so the drawn line appears to start at the
    /// shoulder rather than at the player's feet.
    /// </summary>
    [Header("=== ВИЗУАЛ ЛИНИИ (ОТ ПЛЕЧА) ===")]
    [SerializeField] private float visualSideOffset = 0.4f;

    [SerializeField] private float visualHeightOffset = -0.3f;

    [SerializeField] private float visualBackOffset = 0.2f;

    [SerializeField] private int visualBlendCount = 15;
    
    /// <summary>
    /// pathResolution fixes the size of computedPath once in Awake; every loop in GeneratePath and
    /// UpdateVisuals is bounded by it, so changing it later does not resize the array.
    /// </summary>
    [Header("=== НАСТРОЙКИ ЛИНИИ ===")]
    [SerializeField] private int pathResolution = 100;
    [SerializeField] private float lineWidth = 0.04f;

    [Header("========== ПРЫЖОК ВДАЛЬ (ПРИСЕД) ==========")]
    [SerializeField] private float minLeapDistance = 1f;

    [SerializeField] private float maxLeapDistance = 14f;

    [SerializeField] private float defaultLeapDistance = 5f;

    /// <summary>
    /// Arc height for the crouched leap is leapDistance * leapArcRatio, then clamped to
    /// minLeapArc..maxLeapArc; at 5 m and 0.2 that gives 1 m.
    /// </summary>
    [Range(0.1f, 0.5f)]
    [SerializeField] private float leapArcRatio = 0.2f;

    [SerializeField] private float minLeapArc = 0.4f;

    [SerializeField] private float maxLeapArc = 3f;

    [Header("========== ПРЫЖОК ВВЫСЬ (СТОЯ) ==========")]
    [SerializeField] private float minStandHeight = 2f;

    [SerializeField] private float maxStandHeight = 10f;

    [SerializeField] private float defaultStandHeight = 4f;

    /// <summary>
    /// The standing jump's greatest sideways reach is maxLeapDistance * standToLeapRatio, 14 * 0.4
    /// = 5.6 m with the defaults.
    /// </summary>
    [Range(0.1f, 0.8f)]
    [SerializeField] private float standToLeapRatio = 0.4f;

    [SerializeField] private float standArcStartHeight = 0.5f;

    [Header("========== СКОРОСТЬ ПОЛЁТА ==========")]
    [SerializeField] private float scrollSensitivity = 1f;
    
    /// <summary>
    /// Flight time is the collision-checked arc length divided by this speed, with
    /// minFlightDuration as the lower bound.
    /// </summary>
    [SerializeField] private float flightSpeedBase = 70f;
    [SerializeField] private float minFlightDuration = 0.04f;

    [Header("=== ЦВЕТА ===")]
    [SerializeField] private Color safeColor = new Color(0.2f, 1f, 0.3f, 0.9f);
    [SerializeField] private Color dangerColor = new Color(1f, 0.3f, 0.2f, 0.9f);
    [SerializeField] private Color warningColor = new Color(1f, 0.8f, 0.2f, 0.9f);
    [Header("=== МАРКЕР ===")]
    [SerializeField] private float markerSize = 0.4f;

    [Header("=== ПРОЗРАЧНОСТЬ У КАМЕРЫ ===")]
    [SerializeField] private float fadeNearCameraDistance = 2f;
    [SerializeField] private float minAlphaNearCamera = 0.15f;

    /// <summary>
    /// collisionLayers defaults to every layer, so the casts would also hit the player's own
    /// colliders; those are filtered out by IsPlayerCollider and the root comparison instead of by
    /// mask.
    /// </summary>
    [Header("========== ФИЗИКА ==========")]
    [SerializeField] private LayerMask collisionLayers = -1;
    [SerializeField] private LayerMask groundLayers = 1;
    [SerializeField] private float maxGroundAngle = 50f;
    [SerializeField] private float dangerousSlopeAngle = 75f;
    [SerializeField] private float collisionRadius = 0.25f;
    /// <summary>
    /// Both curves start this far above the player origin; the standing jump adds
    /// standArcStartHeight on top of it.
    /// </summary>
    [SerializeField] private float trajectoryStartOffset = 0.8f;

    [Header("========== ДЕБАГ ==========")]
    [SerializeField] private bool debugMode = false;

    // Внутренности
    private Collider[] playerColliders;
    private LineRenderer trajectoryLine;
    private GameObject landingMarkerObj;
    private MeshRenderer landingMarkerRenderer;

    // Результат
    private Vector3[] computedPath;
    private int computedPathLength;
    private Vector3 computedLandingPoint;
    private Vector3 computedLandingNormal;
    private float computedFlightDuration;
    private bool hasLanding;
    /// <summary>
    /// Stays Danger when nothing is hit and the fallback ray finds no ground; UpdateVisuals maps it
    /// to the line and marker colour.
    /// </summary>
    private LandingType landingType;

    public enum LandingType { Safe, Warning, Danger, Sloped }

    // Дистанция/высота управляется колёсиком
    private float scrollLeapDistance;   // Для прыжка вдаль (присед)
    private float scrollStandHeight;    // Для прыжка вверх (стоя)
    
    // Кэш для оптимизации
    private bool isActive = false;

    // Публичные свойства
    public bool IsReady => hasLanding && computedPath != null && computedPathLength > 1;
    /// <summary>
    /// Returns the internal array itself, so callers see it change on the next computation and
    /// should read only the first PathLength entries.
    /// </summary>
    public Vector3[] Path => computedPath;
    public int PathLength => computedPathLength;
    public Vector3 LandingPosition => computedLandingPoint;
    public float FlightDuration => computedFlightDuration;
    public float FlightSpeed => flightSpeedBase;
    
    public float CurrentLeapDistance => scrollLeapDistance;
    public float CurrentStandHeight => scrollStandHeight;
    public float MaxLeapDist => maxLeapDistance;
    public float MaxStandH => maxStandHeight;

    void Awake()
    {
        // Allocated before InitVisuals and the first Update so GeneratePath can write into it
        // without a size check.
        computedPath = new Vector3[pathResolution];
        
        scrollLeapDistance = defaultLeapDistance;
        scrollStandHeight = defaultStandHeight;
        
        InitVisuals();
        FindReferences();
        CachePlayerColliders();
    }

    void CachePlayerColliders()
    {
        playerColliders = GetComponentsInChildren<Collider>();
    }

    void InitVisuals()
    {
        // Линия траектории
        GameObject lineObj = new GameObject("Trajectory_Line");
        lineObj.transform.SetParent(transform);
        trajectoryLine = lineObj.AddComponent<LineRenderer>();
        trajectoryLine.positionCount = 0;
        trajectoryLine.startWidth = lineWidth;
        trajectoryLine.endWidth = lineWidth * 0.15f;
        trajectoryLine.useWorldSpace = true;
        // The material is created here and owned by this component, which is why OnDestroy
        // destroys it explicitly.
        trajectoryLine.material = new Material(Shader.Find("Sprites/Default"));
        trajectoryLine.numCapVertices = 6;
        trajectoryLine.numCornerVertices = 6;
        trajectoryLine.enabled = false; // Старт выключен

        // Маркер посадки
        landingMarkerObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        landingMarkerObj.name = "Landing_Marker";
        landingMarkerObj.transform.SetParent(transform);
        landingMarkerObj.transform.localScale = Vector3.one * markerSize;

        // The primitive sphere comes with a collider; removing it keeps the marker from being hit
        // by the trajectory casts, which use every layer by default.
        Destroy(landingMarkerObj.GetComponent<Collider>());

        landingMarkerRenderer = landingMarkerObj.GetComponent<MeshRenderer>();
        landingMarkerRenderer.material = new Material(Shader.Find("Sprites/Default"));
        landingMarkerObj.SetActive(false);
    }

    void FindReferences()
    {
        if (!player)
            player = GetComponent<PlayerController>();

        if (!playerCamera)
            playerCamera = Camera.main?.transform;
    }

    void Update()
    {
        // Without a player or camera nothing is computed and the line keeps whatever enabled state
        // it last had.
        if (!player || !playerCamera) return;

        // While charging with a leap allowed the path is recomputed every frame; any other state
        // hides the line and marker through UpdateVisuals(false).
        if (player.IsCharging && player.CanLeap)
        {
            ProcessScrollWheel();
            ComputeTrajectory();
            UpdateVisuals(true);

            if (debugMode)
            {
                Debug.Log($"[Trajectory] Type: {landingType} | Dist: {scrollLeapDistance:F1}m");
            }
        }
        else
        {
            UpdateVisuals(false);
        }
    }

    void ProcessScrollWheel()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");

        // Ignores tiny axis values so idle noise does not drift the stored distance or height.
        if (Mathf.Abs(scroll) < 0.001f) return;

        // One scroll step of 0.1 with sensitivity 1 changes the value by 0.1 * 1 * 12 = 1.2 m
        // before clamping.
        float delta = scroll * scrollSensitivity * 12f;

        // The same wheel input edits a different value depending on crouching, so each mode keeps
        // its own setting.
        if (player.IsCrouching)
        {
            scrollLeapDistance = Mathf.Clamp(
                scrollLeapDistance + delta,
                minLeapDistance,
                maxLeapDistance
            );
        }
        else
        {
            // СТОИМ: колесо = высота
            scrollStandHeight = Mathf.Clamp(
                scrollStandHeight + delta,
                minStandHeight,
                maxStandHeight
            );
        }
    }

    /// <summary>
    /// Главный метод вычисления траектории.
    /// Выбирает режим в зависимости от позиции и считает путь.
    /// </summary>
    void ComputeTrajectory()
    {
        Vector3 origin = transform.position;
        // Charge scales the scrolled value in both modes, so a partial charge shortens the jump
        // without changing the stored setting.
        float charge = player.ChargeProgress;

        if (player.IsCrouching)
        {
            // РЕЖИМ: ВДАЛЬ (присед над землёй)
            ComputeLeapPath(origin, charge);
        }
        else
        {
            // РЕЖИМ: ВВЫСЬ (стоя на земле)
            ComputeHeightPath(origin, charge);
        }
    }

    /// <summary>
    /// РЕЖИМ ВДАЛЬ: Фиксированно низкая дуга, стреляет почти горизонтально.
    /// Колесо мыши меняет только дистанцию приземления.
    /// </summary>
    void ComputeLeapPath(Vector3 origin, float charge)
    {
        Vector3 camForward = playerCamera.forward;
        Vector3 flatForward = new Vector3(camForward.x, 0, camForward.z).normalized;
        // When the camera looks almost straight up or down the flattened vector is near zero, and
        // normalising it gives no usable direction, so the player's own forward is used.
        if (flatForward.sqrMagnitude < 0.01f)
            flatForward = transform.forward;

        // Угол вверх/вниз (для небольшого подброса/опускания)
        float pitch = playerCamera.eulerAngles.x;
        // eulerAngles.x is 0..360; values above 180 are wrapped to negatives, so 350 becomes -10
        // and the clamp works on a signed angle.
        if (pitch > 180f) pitch -= 360f;
        pitch = Mathf.Clamp(pitch, -70f, 70f);

        // Дистанция приземления
        float leapDistance = scrollLeapDistance * Mathf.Lerp(0.15f, 1f, charge);
        leapDistance = Mathf.Max(leapDistance, 0.3f);

        // Смещение по вертикали от pitch (очень слабое)
        float landingYOffset = -Mathf.Tan(pitch * Mathf.Deg2Rad) * leapDistance * 0.12f;
        landingYOffset = Mathf.Clamp(landingYOffset, -2.5f, 2.0f);

        // ФИКСИРОВАННО низкая дуга (зависит только от дистанции)
        float arcHeight = leapDistance * leapArcRatio;
        arcHeight = Mathf.Clamp(arcHeight, minLeapArc, maxLeapArc);

        // Три ключевые точки Безье
        Vector3 startPoint = origin + Vector3.up * trajectoryStartOffset;
        Vector3 landingPoint = origin + flatForward * leapDistance + Vector3.up * landingYOffset;
        // The control point sits halfway along the leap and arcHeight above the start, so the
        // quadratic curve peaks at about half of arcHeight when both ends are level.
        Vector3 controlPoint = startPoint + flatForward * (leapDistance * 0.5f) + Vector3.up * arcHeight;

        GeneratePath(startPoint, controlPoint, landingPoint);
    }

    /// <summary>
    /// РЕЖИМ ВВЫСЬ: Отлетаем вперёд над землёй, затем поднимаемся вертикально.
    /// Колесо мыши меняет только высоту прыжка.
    /// </summary>
    void ComputeHeightPath(Vector3 origin, float charge)
    {
        Vector3 camForward = playerCamera.forward;
        Vector3 flatForward = new Vector3(camForward.x, 0, camForward.z).normalized;
        if (flatForward.sqrMagnitude < 0.01f)
            flatForward = transform.forward;

        // Угол вверх/вниз
        float pitch = playerCamera.eulerAngles.x;
        if (pitch > 180f) pitch -= 360f;
        pitch = Mathf.Clamp(pitch, -80f, 80f);

        // Высота прыжка (из колёсика)
        float jumpHeight = scrollStandHeight * Mathf.Lerp(0.2f, 1f, charge);
        jumpHeight = Mathf.Max(jumpHeight, 0.5f);

        // Дистанция отлета - зависит от высоты, пропорционально близко!
        // Максимальная горизонтальная дистанция через maxLeapDistance * standToLeapRatio
        float maxHorizontalReach = maxLeapDistance * standToLeapRatio;
        
        // Процент высоты от максимума
        float heightNormalized = (jumpHeight - minStandHeight) / (maxStandHeight - minStandHeight);
        
        // Горизонтальный диапазон: преобладает вертикаль для высоких прыжков
        float horizontalDist = Mathf.Lerp(1.0f, maxHorizontalReach, heightNormalized);
        
        // Учитываем заряд
        horizontalDist *= Mathf.Lerp(0.3f, 1f, charge);
        
        // pitch влияет ТОЛЬКО на горизонтальное смещение приземления (слабо!)
        // Наклон вверх (+pitch) → приземляемся ближе (-distance)
        // Наклон вниз (-pitch) → приземляемся дальше (+distance)
        float pitchHorizontalFactor = 1f - (pitch / 90f) * 0.4f;
        pitchHorizontalFactor = Mathf.Clamp(pitchHorizontalFactor, 0.6f, 1.3f);
        horizontalDist *= pitchHorizontalFactor;
        
        // pitch влияет на высоту приземления (небольшое смещение по Y)
        float landingYOffset = -Mathf.Tan(pitch * Mathf.Deg2Rad) * horizontalDist * 0.25f;
        // The vertical shift is bounded relative to the jump height: for 4 m it stays between -1.6
        // and 0.8 m.
        landingYOffset = Mathf.Clamp(landingYOffset, -jumpHeight * 0.4f, jumpHeight * 0.2f);

        // ===== ТРИ ТОЧКИ KВадратичной Безье =====
        
        // 1. Старт: земля + небольшое поднятие
        Vector3 standStart = origin + Vector3.up * (trajectoryStartOffset + standArcStartHeight);
        
        // 2. Приземление: вперёд + смещение от pitch
        Vector3 landingPoint = origin + flatForward * horizontalDist + Vector3.up * landingYOffset;
        
        // 3. Контрольная точка: СДВИНУТА ВПЕРЁД для плавного перехода от горизонтали к вертикали
        // standStart → горизонталь вперёд → вертикаль вверх → landingPoint
        // Чем больше высота, тем больше смещение контрольной точки вперёд
        float controlForwardDistance = horizontalDist * 0.35f;
        // The control point is lifted by jumpHeight minus the start lift; with 4 m and 0.5 that is
        // 3.5 m, and because a quadratic curve passes below its control point the drawn peak is
        // lower than that.
        Vector3 controlPoint = standStart + flatForward * controlForwardDistance + Vector3.up * (jumpHeight - standArcStartHeight);

        GeneratePath(standStart, controlPoint, landingPoint);
    }

    /// <summary>
    /// Генерация пути в мировом пространстве.
    /// </summary>
    void GeneratePath(Vector3 start, Vector3 control, Vector3 end)
    {
        // Every result field is reset first, so a previous frame's landing never survives into
        // this one.
        hasLanding = false;
        computedPathLength = 0;
        landingType = LandingType.Danger;
        computedLandingNormal = Vector3.up;

        Vector3 prevPoint = start;
        float totalArcLength = 0f;

        // Первая точка - у игрока
        computedPath[0] = transform.position;
        computedPathLength = 1;

        for (int i = 1; i < pathResolution; i++)
        {
            // t runs from 0 to 1 across the array; with 100 points index 1 gives t = 1/99 and the
            // last index gives exactly 1, landing on end.
            float t = (float)i / (pathResolution - 1);
            float oneMinusT = 1f - t;

            // Квадратичная Безье: P = (1-t)²*P0 + 2*(1-t)*t*P1 + t²*P2
            Vector3 currentPoint = oneMinusT * oneMinusT * start
                                 + 2f * oneMinusT * t * control
                                 + t * t * end;

            computedPath[i] = currentPoint;
            computedPathLength = i + 1;

            // Indices 1 to 3 are stored without a cast and without adding to the arc length; only
            // prevPoint advances for them.
            if (i > 3)
            {
                // Raycast для детекции столкновений
                Vector3 segmentMove = currentPoint - prevPoint;
                float moveDistance = segmentMove.magnitude;
                totalArcLength += moveDistance;

                if (moveDistance > 0.001f)
                {
                    // Each segment is swept with a sphere of collisionRadius from the previous
                    // point, so the first obstacle along the curve becomes the landing.
                    if (SphereCastIgnorePlayer(prevPoint, collisionRadius,
                        segmentMove.normalized, out RaycastHit hit, moveDistance))
                    {
                        computedLandingPoint = hit.point;
                        computedLandingNormal = hit.normal;
                        hasLanding = true;

                        landingType = EvaluateLanding(hit);

                        // On a hit the path is cut at this index, and entries after it are filled
                        // with the landing point so the array holds no stale points.
                        computedPath[i] = computedLandingPoint;
                        for (int j = i + 1; j < pathResolution; j++)
                        {
                            computedPath[j] = computedLandingPoint;
                        }
                        break;
                    }
                }

                prevPoint = currentPoint;
            }
            else
            {
                prevPoint = currentPoint;
            }
        }

        // Reached only when the whole curve passed with no hit, so computedPathLength equals
        // pathResolution here.
        if (!hasLanding)
        {
            // The ray starts 5 m above the curve end and searches 30 m down, finding ground from 5
            // m above to 25 m below end.
            if (RaycastIgnorePlayer(end + Vector3.up * 5f, Vector3.down, out RaycastHit hit, 30f))
            {
                computedLandingPoint = hit.point;
                computedLandingNormal = hit.normal;
                hasLanding = true;
                landingType = EvaluateLanding(hit);

                // The last quarter of the path is bent toward the found ground: with 100 points
                // blending runs from index 75 with weight 0 to index 99 with weight 1.
                int blendStart = (int)(pathResolution * 0.75f);
                for (int i = blendStart; i < pathResolution; i++)
                {
                    float blend = (float)(i - blendStart) / (pathResolution - 1 - blendStart);
                    computedPath[i] = Vector3.Lerp(computedPath[i], computedLandingPoint, blend);
                }
            }
            else
            {
                // With no ground found the curve end itself is reported and marked Danger.
                computedLandingPoint = end;
                hasLanding = true;
                landingType = LandingType.Danger;

                if (computedPathLength < pathResolution)
                {
                    computedPath[computedPathLength] = computedLandingPoint;
                    computedPathLength++;
                }
            }
        }

        // Only segments from index 4 onward were summed, so a 10 m arc gives 10 / 70 ≈ 0.14 s, and
        // very short arcs are raised to minFlightDuration.
        computedFlightDuration = Mathf.Max(
            totalArcLength / flightSpeedBase,
            minFlightDuration
        );

        UpdateVisuals(true);
    }

    /// <summary>
    /// The All-casts return hits in no guaranteed order, so the nearest one is chosen by distance
    /// after skipping the player's colliders and anything under the same root; an empty array
    /// returns false with a default hit.
    /// </summary>
    bool FindClosestValidHit(RaycastHit[] hits, out RaycastHit result)
    {
        result = default;
        float minDist = float.MaxValue;
        bool found = false;

        foreach (var h in hits)
        {
            if (!IsPlayerCollider(h.collider) &&
                h.collider.transform.root != transform.root &&
                h.distance < minDist)
            {
                minDist = h.distance;
                result = h;
                found = true;
            }
        }
        return found;
    }

    bool SphereCastIgnorePlayer(Vector3 origin, float radius, Vector3 direction,
        out RaycastHit hit, float maxDistance)
    {
        var hits = Physics.SphereCastAll(origin, radius, direction, maxDistance, collisionLayers);
        return FindClosestValidHit(hits, out hit);
    }

    bool RaycastIgnorePlayer(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
    {
        var hits = Physics.RaycastAll(origin, direction, maxDistance, collisionLayers);
        return FindClosestValidHit(hits, out hit);
    }

    bool IsPlayerCollider(Collider col)
    {
        if (playerColliders == null) return false;
        foreach (var pc in playerColliders)
        {
            if (pc == col) return true;
        }
        return false;
    }

    /// <summary>
    /// Checks run in order, so slope beats layer: a 60° face returns Sloped on any layer, and a 10°
    /// face returns Safe only on groundLayers, otherwise Danger.
    /// </summary>
    LandingType EvaluateLanding(RaycastHit hit)
    {
        float angle = Vector3.Angle(hit.normal, Vector3.up);
        bool isGround = (groundLayers.value & (1 << hit.collider.gameObject.layer)) != 0;

        if (angle > dangerousSlopeAngle)
            return LandingType.Danger;
        
        if (angle > maxGroundAngle)
            return LandingType.Sloped;
        
        if (isGround)
            return LandingType.Safe;
        
        return LandingType.Danger;
    }

    void UpdateVisuals(bool active)
    {
        // ОПТИМИЗАЦИЯ: Переключаем enabled только при реальной смене состояния
        if (isActive != active)
        {
            isActive = active;
            trajectoryLine.enabled = active;
            landingMarkerObj.SetActive(active);
        }

        if (active)
        {
            // 1. Обновляем позиции линии
            trajectoryLine.positionCount = computedPathLength;

            // Точка, от которой тянутся щупальца (от плеча с изменяемым смещением)
            Vector3 shoulderPos = playerCamera.position
                           + playerCamera.right * visualSideOffset
                           + playerCamera.up * visualHeightOffset
                           - playerCamera.forward * visualBackOffset;

            for (int i = 0; i < computedPathLength; i++)
            {
                Vector3 pt = computedPath[i];

                // Если точка в зоне "прицеливания" - вливаем её в само прицеливание
                if (i < visualBlendCount)
                {
                    // t: 0.0 (начало, от плеча) -> 1.0 (конец, чистый центр экрана)
                    float t = (float)i / visualBlendCount;
                    
                    // Линейная интерполяция мотает эти точки к центру камеры
                    pt = Vector3.Lerp(shoulderPos, pt, t);
                }

                trajectoryLine.SetPosition(i, pt);
            }

            // 2. Настройка цветов
            Color c;
            // Warning has no case of its own and EvaluateLanding never returns it, so any
            // non-Safe, non-Sloped type draws in dangerColor.
            switch (landingType)
            {
                case LandingType.Safe: c = safeColor; break;
                case LandingType.Sloped: c = warningColor; break;
                default: c = dangerColor; break;
            }

            Gradient grad = new Gradient();
            var colorKeys = new GradientColorKey[] {
                new GradientColorKey(c, 0f),
                new GradientColorKey(c, 1f)
            };

            // Unity gradients accept at most eight alpha keys, so alpha is sampled at eight evenly
            // spaced path indices; the last key reads index PathLength - 1.
            var alphaKeys = new GradientAlphaKey[8];
            for (int i = 0; i < 8; i++)
            {
                float normalizedTime = i / 7f;
                int pathIndex = Mathf.FloorToInt(normalizedTime * (computedPathLength - 1));
                if (pathIndex >= computedPathLength) pathIndex = computedPathLength - 1;

                float distToCam = Vector3.Distance(computedPath[pathIndex], playerCamera.position);
                float alphaFactor = 1f;

                // A point 1 m from the camera with a 2 m fade distance gets Lerp(0.15, 1, 0.5) =
                // 0.575, multiplied by the colour's alpha.
                if (distToCam < fadeNearCameraDistance)
                {
                    float normalized = Mathf.Clamp01(distToCam / fadeNearCameraDistance);
                    alphaFactor = Mathf.Lerp(minAlphaNearCamera, 1f, normalized);
                }

                alphaKeys[i] = new GradientAlphaKey(alphaFactor * c.a, normalizedTime);
            }

            grad.SetKeys(colorKeys, alphaKeys);
            trajectoryLine.colorGradient = grad;

            // Маркер посадки
            landingMarkerObj.transform.position = computedLandingPoint + computedLandingNormal * 0.03f;
            landingMarkerObj.transform.up = computedLandingNormal;
            landingMarkerRenderer.material.color = c;
        }
    }

    /// <summary>
    /// Сброс колёсика (вызывается при отмене/приземлении).
    /// </summary>
    public void ResetScrollValues()
    {
        scrollLeapDistance = defaultLeapDistance;
        scrollStandHeight = defaultStandHeight;
    }

    /// <summary>
    /// Both materials were created with new Material in InitVisuals, so they are destroyed here
    /// along with the component.
    /// </summary>
    void OnDestroy()
    {
        if (trajectoryLine?.material)
            Destroy(trajectoryLine.material);
        if (landingMarkerRenderer?.material)
            Destroy(landingMarkerRenderer.material);
    }
}
