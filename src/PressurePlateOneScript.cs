/*
 * Turns a trigger volume into a pressure plate: physics callbacks weigh the bodies inside the box
 * and keep a release timer topped up, and Update reads that timer to decide whether the plate is
 * pressed. Each change of pressed state plays a click with random pitch and volume and clears the
 * "reached" flags. The plate model and every controlled object then ease toward their pressed or
 * rest pose. Controlled objects move by a fixed offset from where they stood at Awake, and can
 * loop a movement sound and blend a material color. Once something snaps to its goal it stays
 * there until the next state change.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(AudioSource))]
public class PressurePlateOneScript : MonoBehaviour
{
   
    [System.Serializable]
    public class ControlledObject
    {
        [Header("=== ОБЪЕКТ ===")]
        public Transform targetTransform;
        
        [Header("=== ФИЗИКА ===")]
        public LayerMask layersToIgnore;
        
        [Header("=== ДВИЖЕНИЕ ===")]
        public Vector3 moveOffset = new Vector3(0, 3, 0);
        /// <summary>
        /// Units per second; with the default offset each trip takes 3 / 2 = 1.5 s.
        /// </summary>
        public float moveSpeed = 2f;
        
        [Header("=== ЦВЕТ ===")]
        public bool changeColor = false;
        public Color activeColor = Color.green;

        [Header("=== ЗВУК ДВИЖЕНИЯ (Индивидуальный) ===")]
        public AudioClip moveSound;
        [Range(0f, 1f)] public float moveVolume = 1f;

        [HideInInspector] public Vector3 startPos;
        [HideInInspector] public Vector3 targetPos;
        [HideInInspector] public Color startColor;
        [HideInInspector] public Material materialInstance;
        [HideInInspector] public Rigidbody rb;
        [HideInInspector] public Collider col;
        /// <summary>
        /// Set when the object snaps to its current goal; while it is true the object is not moved,
        /// and Update clears it on every state change.
        /// </summary>
        [HideInInspector] public bool hasReachedTarget;
        
        [HideInInspector] public AudioSource objAudio; 
    }

    [Header("=== СПИСОК ОБЪЕКТОВ ===")]
    [SerializeField] private List<ControlledObject> objectsToControl;
    [Header("=== НАСТРОЙКИ СЕНСОРА ===")]
    [SerializeField] private float requiredMass = 5f;
    /// <summary>
    /// Seconds the plate stays pressed after the last check that found enough mass.
    /// </summary>
    [SerializeField] private float releaseDelay = 0.2f;
    /// <summary>
    /// Distance at which the plate and the objects stop easing and jump exactly to their goal.
    /// </summary>
    [SerializeField] private float snapThreshold = 0.01f;

    [Header("=== ПЛИТА (Визуал) ===")]
    [SerializeField] private Transform plateModel;
    [SerializeField] private float platePressDepth = 0.1f;
    [SerializeField] private float plateAnimSpeed = 5f;
    
    [SerializeField] private bool changePlateColor = true;
    [SerializeField] private Color plateInactiveColor = Color.red;
    [SerializeField] private Color plateActiveColor = Color.green;
    [SerializeField] private float plateColorSpeed = 5f;

    [Header("=== ЗВУКИ ПЛИТЫ (Клик) ===")]
    [SerializeField] private AudioClip pressSound;
    [SerializeField] private AudioClip releaseSound;
    
    [Header("=== РАНДОМИЗАЦИЯ ПЛИТЫ ===")]
    [SerializeField] private float minPitch = 0.9f;
    [SerializeField] private float maxPitch = 1.1f;
    [SerializeField] private float minVolume = 0.8f;
    [SerializeField] private float maxVolume = 1.0f;

    private bool isPressed = false;
    private bool lastPressedState;
    /// <summary>
    /// Counts down in Update, and any value above zero means pressed.
    /// </summary>
    private float releaseTimer;
    private bool plateReachedTarget = false;
    
    /// <summary>
    /// Replaced in Awake with whichever color property the plate's shader has.
    /// </summary>
    private string colorPropName = "_Color";
    private AudioSource plateAudio;

    private Vector3 plateStartPos;
    private Vector3 platePressedPos;
    private Material plateMaterial;

    void Awake()
    {
        // As a trigger the plate only senses, getting Stay and Exit callbacks without blocking
        // bodies.
        GetComponent<BoxCollider>().isTrigger = true;
        
        plateAudio = GetComponent<AudioSource>();
        plateAudio.spatialBlend = 1f;

        if (plateModel)
        {
            plateStartPos = plateModel.localPosition;
            // The pressed pose sits platePressDepth lower in local space, e.g. start y 0.5 with
            // depth 0.1 gives 0.4.
            platePressedPos = plateStartPos - (Vector3.up * platePressDepth);

            Renderer pRenderer = plateModel.GetComponent<Renderer>();
            if (pRenderer)
            {
                // Renderer.material returns a per-renderer copy, so recoloring leaves other users
                // of the shared material unchanged.
                plateMaterial = pRenderer.material;
                colorPropName = plateMaterial.HasProperty("_BaseColor") ? "_BaseColor" : "_Color";
                if (changePlateColor) plateMaterial.SetColor(colorPropName, plateInactiveColor);
            }
        }

        foreach (var obj in objectsToControl)
        {
            if (obj.targetTransform != null)
            {
                // World positions, so the offset is applied along world axes whatever the object's
                // rotation.
                obj.startPos = obj.targetTransform.position;
                obj.targetPos = obj.startPos + obj.moveOffset;
                obj.hasReachedTarget = false;

                obj.rb = obj.targetTransform.GetComponent<Rigidbody>();
                if (obj.rb != null)
                {
                    // Kinematic, so MovePosition drives the body and forces do not; interpolation
                    // smooths it between physics steps.
                    obj.rb.isKinematic = true;
                    obj.rb.useGravity = false;
                    obj.rb.interpolation = RigidbodyInterpolation.Interpolate;
                }

                obj.col = obj.targetTransform.GetComponent<Collider>();
                if (obj.col != null && obj.layersToIgnore != 0)
                {
                    // Only colliders present at Awake are found, and the object's own collider is
                    // skipped.
                    Collider[] overlaps = Physics.OverlapSphere(obj.targetTransform.position, 10f, obj.layersToIgnore);
                    foreach(var col in overlaps) {
                        if(col != obj.col) {
                            Physics.IgnoreCollision(obj.col, col, true);
                        }
                    }
                }

                if (obj.changeColor)
                {
                    Renderer r = obj.targetTransform.GetComponent<Renderer>();
                    if (r)
                    {
                        obj.materialInstance = r.material;
                        string propName = obj.materialInstance.HasProperty("_BaseColor") ? "_BaseColor" : "_Color";
                        obj.startColor = obj.materialInstance.GetColor(propName);
                    }
                }

                if (obj.moveSound != null)
                {
                    // A new looping 3D source per object, heard up to 15 units away with linear
                    // falloff; AnimateObjects starts and stops it.
                    obj.objAudio = obj.targetTransform.gameObject.AddComponent<AudioSource>();
                    obj.objAudio.clip = obj.moveSound;
                    obj.objAudio.loop = true;      
                    obj.objAudio.playOnAwake = false;
                    obj.objAudio.spatialBlend = 1f;
                    obj.objAudio.volume = obj.moveVolume;
                    obj.objAudio.maxDistance = 15f; 
                    obj.objAudio.rolloffMode = AudioRolloffMode.Linear;
                }
            }
        }
    }

    void Update()
    {
        // Read before the countdown below, so the frame that drains the timer still counts as
        // pressed and the release shows one frame later.
        bool targetState = releaseTimer > 0;
        
        if (targetState != isPressed)
        {
            isPressed = targetState;
            
            plateAudio.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
            plateAudio.volume = UnityEngine.Random.Range(minVolume, maxVolume);

            if (isPressed && pressSound) plateAudio.PlayOneShot(pressSound);
            else if (!isPressed && releaseSound) plateAudio.PlayOneShot(releaseSound);
        }

        // Example: with releaseDelay 0.2 and nothing heavy left on the plate, release comes after
        // about 0.2 s of frames.
        if (releaseTimer > 0) releaseTimer -= Time.deltaTime;

        // Releasing mid-trip clears the flags, so objects turn around from wherever they are.
        if (isPressed != lastPressedState)
        {
            lastPressedState = isPressed;
            plateReachedTarget = false;
            
            foreach (var obj in objectsToControl)
            {
                obj.hasReachedTarget = false;
            }
        }
        
        AnimatePlate();
        AnimateObjects();
    }

    void AnimatePlate()
    {
        if (!plateModel) return;
        
        // ВАЖНО: Если плита достигла цели, до смены состояния мы больше ничего не делаем.
        if (plateReachedTarget) return;

        Vector3 targetLocalPos = isPressed ? platePressedPos : plateStartPos;
        
        // Lerp covers a fixed share of the remaining gap each frame, e.g. 5 × 1/60 ≈ 8% at 60 fps,
        // so it slows near the goal and needs the threshold to finish.
        if (Vector3.Distance(plateModel.localPosition, targetLocalPos) > snapThreshold)
        {
            plateModel.localPosition = Vector3.Lerp(plateModel.localPosition, targetLocalPos, Time.deltaTime * plateAnimSpeed);
        }
        else
        {
            plateModel.localPosition = targetLocalPos;
            plateReachedTarget = true; // Запоминаем, что доехали, и больше не трогаем
        }

        
        // Color blending runs in the same call, so it is skipped along with the movement once
        // plateReachedTarget is set.
        if (changePlateColor && plateMaterial)
        {
            Color targetColor = isPressed ? plateActiveColor : plateInactiveColor;
            Color current = plateMaterial.GetColor(colorPropName);

            if (!ColorApproximatelyEqual(current, targetColor, 0.01f))
            {
                plateMaterial.SetColor(colorPropName, Color.Lerp(current, targetColor, Time.deltaTime * plateColorSpeed));
            }
        }
    }

    void AnimateObjects()
    {
        foreach (var obj in objectsToControl)
        {
            if (obj.targetTransform == null) continue;

            // Если объект дотянул - ничего не делаем, даже если плита сейчас нажата
            if (obj.hasReachedTarget)
            {
                // Если звук все еще играет (из-за задержки), выключаем его
                if (obj.objAudio && obj.objAudio.isPlaying) obj.objAudio.Stop();
                
                UpdateObjectColor(obj);
                continue;
            }

            // The goal follows isPressed: the offset position while pressed, the Awake position
            // otherwise.
            Vector3 targetPos = isPressed ? obj.targetPos : obj.startPos;
            Vector3 currentPos = obj.targetTransform.position;

            if (Vector3.Distance(currentPos, targetPos) > snapThreshold)
            {
                // MoveTowards keeps a constant speed and never overshoots, e.g. speed 2 at 60 fps
                // moves about 0.033 units per frame.
                Vector3 newPos = Vector3.MoveTowards(currentPos, targetPos, obj.moveSpeed * Time.deltaTime);
                

                // A body is moved through MovePosition so interpolation and contacts follow;
                // without a body the transform is set directly.
                if (obj.rb != null) obj.rb.MovePosition(newPos);
                else obj.targetTransform.position = newPos;

                // Starts only while the object is moving; the reached branch stops it.
                if (obj.objAudio && !obj.objAudio.isPlaying)
                {
                    obj.objAudio.Play();
                }
            }
            else
            {
                if (obj.rb != null) obj.rb.MovePosition(targetPos);
                else obj.targetTransform.position = targetPos;

                // ВАЖНО: Запоминаем состояние "Доехал" до следующей смены состояния плиты
                obj.hasReachedTarget = true;
                
                // Выключаем звук
                if (obj.objAudio && obj.objAudio.isPlaying)
                {
                    obj.objAudio.Stop();
                }
            }

            // Цвет объекта (пока двигается)
            UpdateObjectColor(obj);
        }
    }

    /// <summary>
    /// Blends toward activeColor while pressed, or back to the Awake color otherwise, at a rate of
    /// 5 per second, and looks up the property name on every call.
    /// </summary>
    void UpdateObjectColor(ControlledObject obj)
    {
        if (!obj.changeColor || obj.materialInstance == null) return;
        
        Color target = isPressed ? obj.activeColor : obj.startColor;
        string propName = obj.materialInstance.HasProperty("_BaseColor") ? "_BaseColor" : "_Color";
        Color current = obj.materialInstance.GetColor(propName);
        
        if (!ColorApproximatelyEqual(current, target, 0.01f))
        {
            obj.materialInstance.SetColor(propName, Color.Lerp(current, target, Time.deltaTime * 5f));
        }
    }

    /// <summary>
    /// True only when all four channels differ by strictly less than the threshold.
    /// </summary>
    bool ColorApproximatelyEqual(Color a, Color b, float threshold = 0.01f)
    {
        return Mathf.Abs(a.r - b.r) < threshold && 
               Mathf.Abs(a.g - b.g) < threshold && 
               Mathf.Abs(a.b - b.b) < threshold && 
               Mathf.Abs(a.a - b.a) < threshold;
    }

    /// <summary>
    /// Stay keeps refreshing the timer while weight is present; Exit rechecks so remaining objects
    /// can keep it pressed. A body on the plate is kept awake, since a sleeping one gets no Stay.
    /// </summary>
    private void OnTriggerStay(Collider other) { if (other.attachedRigidbody) other.attachedRigidbody.WakeUp(); CheckMass(); }
    /// <summary>
    /// Exit never clears the timer; it can only refresh it when the bodies still inside are heavy
    /// enough, so otherwise release waits for the timer to run out.
    /// </summary>
    private void OnTriggerExit(Collider other) { CheckMass(); }

    private void CheckMass()
    {
        float totalMass = 0f;
        BoxCollider myCollider = GetComponent<BoxCollider>();
        // Each body counts once, however many of its colliders are on the plate.
        var counted = new HashSet<Transform>();
        // A world-space box: the center comes from TransformPoint, and the half extents are size ×
        // lossyScale / 2, e.g. size (1, 0.2, 1) at scale 2 gives (1, 0.2, 1).
        Collider[] hits = Physics.OverlapBox(transform.TransformPoint(myCollider.center), Vector3.Scale(myCollider.size, transform.lossyScale) * 0.5f, transform.rotation);
        foreach (var hit in hits)
        {
            // The plate's own colliders and its children are never weighed.
            if (hit.transform == transform || hit.transform.IsChildOf(transform)) continue;
            
            // Player-tagged colliders add a fixed 80, keyed by their root, with or without a
            // rigidbody; other colliders count only through the mass of an attached rigidbody.
            if (hit.CompareTag("Player")) { if (counted.Add(hit.transform.root)) totalMass += 80f; }
            else if (hit.attachedRigidbody != null && counted.Add(hit.attachedRigidbody.transform)) totalMass += hit.attachedRigidbody.mass;
        }

        // The test includes the limit, so bodies of 3 and 2 meet the default 5; below it the timer
        // is left alone.
        if (totalMass >= requiredMass) releaseTimer = releaseDelay;
    }
}
