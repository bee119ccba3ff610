/*
 * Gates a PhysicsDoor and/or a TreasureChest behind a colored key. Start locks the targets and
 * tints the lock renderer, and a KeyItem entering the trigger collider either plays the fail sound
 * or, when its color matches, runs the unlock coroutine. That coroutine is the only path that
 * opens the targets. It sets isOpened and disables the collider first so later keys are ignored,
 * then releases the door and chest, raises OnUnlocked and destroys the lock.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(AudioSource))]
public class LockSystem : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ЗАМКА ===")]
    [SerializeField] private KeyItem.KeyColor requiredColor;
    [SerializeField] private bool lockDoorAtStart = true;

    [Header("=== ЦЕЛИ ===")]
    [SerializeField] private PhysicsDoor targetDoor;
    [SerializeField] private TreasureChest targetChest;

    [Header("=== ЭФФЕКТЫ ===")]
    [SerializeField] private GameObject unlockEffectPrefab;

    [Header("=== ЗВУКИ ===")]
    [SerializeField] [Range(0f, 1f)] private float volume = 1.0f;
    [SerializeField] [Range(0.8f, 1.2f)] private float minPitch = 0.9f;
    [SerializeField] [Range(0.8f, 1.2f)] private float maxPitch = 1.1f;
    [Space(5)]
    [SerializeField] private AudioClip successSound;
    [SerializeField] private AudioClip failSound;
    [SerializeField] private AudioClip insertSound;

    [Header("=== ЦВЕТ ===")]
    [SerializeField] private bool autoColorLock = true;
    [SerializeField] private Renderer lockRenderer;

    [Header("=== СОБЫТИЯ ===")]
    public UnityEvent OnUnlocked;

    private AudioSource audioSource;
    private bool isOpened = false;
    private Collider myCollider;
    private MaterialPropertyBlock propBlock;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1.0f;

        myCollider = GetComponent<BoxCollider>();
        // The collider must be a trigger for OnTriggerEnter to fire when a key is pushed into it.
        myCollider.isTrigger = true;
    }

    private void Start()
    {
        // The door is locked only when lockDoorAtStart is set, while an assigned chest is always
        // locked here.
        if (targetDoor != null && lockDoorAtStart)
        {
            SetDoorLocked(true);
        }
        if (targetChest != null)
        {
            targetChest.SetLocked(true);
        }
        UpdateLockColor();
    }

    private void OnValidate()
    {
        UpdateLockColor();
    }

    private void UpdateLockColor()
    {
        if (!autoColorLock || lockRenderer == null) return;

        Color colorToApply = GetColorEnum(requiredColor);

        // The block is created lazily because OnValidate can call this in the editor before Start
        // has run. Reading the existing block first keeps other overrides already on the renderer,
        // and setting both _Color and _BaseColor lets shaders using either name pick up the tint.
        if (propBlock == null) propBlock = new MaterialPropertyBlock();
        lockRenderer.GetPropertyBlock(propBlock);
        propBlock.SetColor("_Color", colorToApply);
        propBlock.SetColor("_BaseColor", colorToApply);
        lockRenderer.SetPropertyBlock(propBlock);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isOpened) return;

        KeyItem key = other.GetComponent<KeyItem>();
        if (key == null) return;

        // A wrong color only plays failSound and leaves the lock untouched, so the same key can be
        // tried again.
        if (key.keyColor == requiredColor)
        {
            StartCoroutine(UnlockRoutine(key.gameObject));
        }
        else
        {
            PlaySound(failSound);
        }
    }

    private IEnumerator UnlockRoutine(GameObject keyObj)
    {
        // This is set before the first yield so a second matching key entering during the 0.2 s
        // wait cannot start another routine.
        isOpened = true;
        myCollider.enabled = false;

        PlaySound(insertSound);
        yield return new WaitForSeconds(0.2f);
        PlaySound(successSound);

        Destroy(keyObj);

        // The effect spawns 0.3 units along the lock's forward axis and is removed after 3 s.
        if (unlockEffectPrefab)
        {
            Vector3 pos = transform.position + transform.forward * 0.3f;
            GameObject fx = Instantiate(unlockEffectPrefab, pos, Quaternion.identity);
            Destroy(fx, 3f);
        }

        if (targetDoor != null)
        {
            SetDoorLocked(false);
        }

        if (targetChest != null)
        {
            targetChest.SetLocked(false);
        }

        OnUnlocked?.Invoke();

        // The lock object is destroyed after raising OnUnlocked, once its own source has played
        // the success sound out, so listeners must not expect it to persist.
        Destroy(gameObject, successSound ? successSound.length / audioSource.pitch : 0f);
    }

    private void PlaySound(AudioClip clip)
    {
        if (clip && audioSource)
        {
            // The pitch stays set on the shared source afterwards, so the delay before the lock is
            // destroyed divides the success clip length by it. For example, a 1 s clip at pitch
            // 1.1 gives about 0.91 s.
            audioSource.pitch = Random.Range(minPitch, maxPitch);
            audioSource.PlayOneShot(clip, volume);
        }
    }

    private void SetDoorLocked(bool isLocked)
    {
        // Locking disables the PhysicsDoor component and makes its rigidbody kinematic, and
        // unlocking reverses both. The null check means a door without a Rigidbody only has its
        // component toggled.
        var doorRb = targetDoor.GetComponent<Rigidbody>();

        if (isLocked)
        {
            targetDoor.enabled = false;
            if (doorRb)
            {
                doorRb.isKinematic = true;
            }
        }
        else
        {
            if (doorRb)
            {
                doorRb.isKinematic = false;
            }

            targetDoor.enabled = true;
        }
    }

    private Color GetColorEnum(KeyItem.KeyColor key)
    {
        switch (key)
        {
            case KeyItem.KeyColor.Red: return Color.red;
            case KeyItem.KeyColor.Green: return Color.green;
            case KeyItem.KeyColor.Blue: return Color.blue;
            case KeyItem.KeyColor.Yellow: return Color.yellow;
            case KeyItem.KeyColor.Purple: return new Color(0.6f, 0f, 1f);
            case KeyItem.KeyColor.White: return Color.white;
            case KeyItem.KeyColor.Black: return Color.black;
            // Any unlisted value falls back to white.
            default: return Color.white;
        }
    }
}
