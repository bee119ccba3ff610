/*
 * A chest that, when opened from a player's position, either refuses a locked attempt with a click
 * or hops into the air and 0.15 s later is replaced by an opened model, an effect and loot.
 * OpenChest handles the sound and the physics, BreakOpen runs later through Invoke, and
 * HideAndCleanup hides this object and destroys it after 3 s. isOpen lets the sequence run only
 * once, while a locked chest can be tried again after SetLocked(false).
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(AudioSource))]
public class TreasureChest : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ЛУТА ===")]
    [SerializeField] private List<GameObject> lootPrefabs; 
    [SerializeField] private bool spawnRandomItem = true;
    [SerializeField] private int itemCount = 1; 
    [SerializeField] private int specificItemIndex = 0; 
    
    [Header("=== ВИЗУАЛ ОТКРЫТИЯ ===")]
    [Tooltip("Префаб ОТКРЫТОГО сундука")]
    [SerializeField] private GameObject openedModelPrefab; 
    [Tooltip("Эффект (взрыв/пыль)")]
    [SerializeField] private GameObject openEffectPrefab; 
    
    [Header("=== ФИЗИКА ===")]
    [SerializeField] private float jumpForce = 5f;     
    [SerializeField] private float itemEjectForce = 4f; 

    [Header("=== ЗВУКИ ===")]
    [SerializeField] private AudioClip openSound; 
    [SerializeField] private AudioClip lockedSound; // Звук щелчка, когда закрыто
    
    private bool isOpen = false;
    private bool isLocked = false; // Сундук на замке?
    private Rigidbody rb;
    private AudioSource audioSource;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        // Non-kinematic from the start so the hop forces act on it.
        rb.isKinematic = false; 
    }

    public void SetLocked(bool locked)
    {
        isLocked = locked;
    }

    public void OpenChest(Vector3 playerPos)
    {
        if (isOpen) return;

        // --- ЛОГИКА ЗАМКА ---
        if (isLocked)
        {
            // Если сундук закрыт: издаем звук замка и выходим
            if (lockedSound)
            {
                audioSource.PlayOneShot(lockedSound);
            }
            return; // <--- ВАЖНО: Выходим, чтобы не было дальнейшего открытия/дропа
        }

        // Set before any physics so repeated calls during the 0.15 s delay return at once.
        isOpen = true; 

        rb.isKinematic = false;
        rb.useGravity = true;
        rb.WakeUp();

        if (openSound) 
        {
            audioSource.PlayOneShot(openSound);
        }

        Vector3 dir = (playerPos - transform.position).normalized;
        // Flattened toward the player; a player straight above leaves a zero vector, which gives a
        // purely upward hop.
        dir.y = 0; 
        // Mostly upward with a slight lean toward the player, e.g. a player on +X gives (0.2, 1.5,
        // 0), which normalizes to about (0.13, 0.99, 0).
        Vector3 jumpDirection = (Vector3.up * 1.5f + dir.normalized * 0.2f).normalized;

        rb.linearVelocity = Vector3.zero; 
        // VelocityChange ignores mass, so the chest leaves at jumpForce metres per second.
        rb.AddForce(jumpDirection * jumpForce, ForceMode.VelocityChange);
        rb.AddTorque(Random.insideUnitSphere * jumpForce, ForceMode.Impulse);

        // Invoked by its name as a string, so the method must stay named BreakOpen.
        Invoke("BreakOpen", 0.15f);
    }

    void BreakOpen()
    {
        if (openedModelPrefab)
        {
            GameObject newChest = Instantiate(openedModelPrefab, transform.position, transform.rotation);
            Rigidbody newRb = newChest.GetComponent<Rigidbody>();
            if (newRb)
            {
                // The opened model takes over the hop motion, so the swap shows no break in
                // movement.
                newRb.linearVelocity = rb.linearVelocity;
                newRb.angularVelocity = rb.angularVelocity;
            }
        }

        if (openEffectPrefab)
        {
            GameObject eff = Instantiate(openEffectPrefab, transform.position, Quaternion.identity);
            Destroy(eff, 2f);
        }

        SpawnLoot();
        HideAndCleanup(); 
    }

    void HideAndCleanup()
    {
        Collider myCol = GetComponent<Collider>();
        if(myCol) myCol.enabled = false;

        if (rb)
        {
            rb.linearVelocity = Vector3.zero;
            rb.isKinematic = true; 
        }

        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (var r in renderers) r.enabled = false;

        // Hidden and without collisions, but kept for 3 s, during which its AudioSource can finish
        // the open sound.
        Destroy(gameObject, 3f);
    }

    void SpawnLoot()
    {
        if (lootPrefabs == null || lootPrefabs.Count == 0) return;

        // Spawns itemCount items; with spawnRandomItem off, every spawn uses the same index, and
        // an index out of range spawns nothing.
        for (int i = 0; i < itemCount; i++)
        {
            GameObject item = null;

            if (spawnRandomItem)
            {
                // The upper bound is exclusive, so each prefab in the list is equally likely.
                int rnd = Random.Range(0, lootPrefabs.Count);
                item = lootPrefabs[rnd];
            }
            else if (specificItemIndex >= 0 && specificItemIndex < lootPrefabs.Count)
            {
                item = lootPrefabs[specificItemIndex];
            }

            if (item != null)
            {
                Vector3 spawnPos = transform.position + Vector3.up * 0.5f; 
                GameObject newItem = Instantiate(item, spawnPos, Random.rotation);
                
                Rigidbody itemRb = newItem.GetComponent<Rigidbody>();
                if (itemRb != null)
                {
                    // Up plus a random jitter of up to half a unit, normalized; as an impulse, the
                    // item's speed is itemEjectForce divided by its mass.
                    Vector3 jumpDir = (Vector3.up + Random.insideUnitSphere * 0.5f).normalized;
                    itemRb.AddForce(jumpDir * itemEjectForce, ForceMode.Impulse);
                }
            }
        }
    }
}
