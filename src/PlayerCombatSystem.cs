/*
 * Runs the player's melee combat in Unity. A toggle key switches combat mode, and while it is on,
 * each frame reads left and right mouse punches, runs the hold-to-block shield and resets the
 * combo after a pause. A punch spends stamina from the player controller and checks for an
 * alternating-pattern finisher. It then casts a ray from the camera that damages enemies, pushes
 * rigidbodies or hurts the player on bare surfaces. Block energy drains while the block key is
 * held and on each blocked hit, then refills; at zero the block stays broken until energy is full
 * again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerCombatSystem : MonoBehaviour
{
    [Header("=== УПРАВЛЕНИЕ ===")]
    [SerializeField] private KeyCode toggleKey = KeyCode.X;
    [SerializeField] private KeyCode blockKey = KeyCode.LeftAlt;

    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private PlayerController player;
    [SerializeField] private Camera mainCamera;
    [SerializeField] private LayerMask hitLayer;
    [SerializeField] private GameObject hitEffectPrefab;
    [SerializeField] private GameObject hitDentPrefab;
    
    [Header("=== БОЕВАЯ СИСТЕМА ===")]
    [SerializeField] private float punchCooldown = 0.4f;
    [SerializeField] private float comboWindow = 0.8f;
    [SerializeField] private float punchStaminaCost = 5f;
    [SerializeField] private float punchRange = 2.5f;
    [SerializeField] private float punchForce = 10f;
    [SerializeField] private float punchDamage = 15f;
    
    [Header("=== КОМБО И ФИНИШЕРЫ ===")]
    [SerializeField] private float finisherDamageMultiplier = 2.5f; 
    [SerializeField] private float finisherForceMultiplier = 3f;
    [SerializeField] private float finisherCooldown = 1.0f;

    [Header("=== ИМПАКТ (ТРЯСКА - УМЕНЬШЕНО) ===")]
    [SerializeField] private float enemyHitShake = 0.3f;
    [SerializeField] private float objectHitShake = 0.15f;
    [SerializeField] private float wallHitShake = 0.15f;
    [SerializeField] private float finisherShakeMult = 2.5f;

    [Header("=== БЛОК (ЩИТ) ===")]
    [SerializeField] private float maxBlockDuration = 3f; 
    [SerializeField] private float blockRegenSpeed = 1.0f; 
    [SerializeField] private float blockDamageReduction = 1.0f; 
    [SerializeField] private float blockHitCost = 0.5f; 
    [SerializeField] private float blockShakeMultiplier = 0.5f; 

    [Header("=== ЭФФЕКТЫ ===")]
    [SerializeField] private float wallHitSelfDamage = 5f;
    [SerializeField] private float effectOffset = 0.02f; 

    // Состояние
    private bool isCombatMode = false;
    private float nextPunchTime = 0f;
    private float lastPunchTime = 0f;
    private int comboCount = 0;
    /// <summary>
    /// Sides of recent non-finisher punches, true meaning left, capped at three entries; finishers,
    /// combo timeouts, wall hits and leaving combat mode clear it.
    /// </summary>
    private List<bool> attackHistory = new List<bool>();
    
    private bool isBlocking = false;
    private bool isBlockBroken = false; 
    /// <summary>
    /// Measured in seconds of holding block, and also reduced by blockHitCost for each blocked hit;
    /// kept between zero and maxBlockDuration.
    /// </summary>
    private float currentBlockEnergy = 0f;

    public bool IsCombatMode => isCombatMode;
    public bool IsBlocking => isBlocking;
    public bool IsBlockBroken => isBlockBroken;
    public float BlockEnergyNormalized => currentBlockEnergy / maxBlockDuration;

    // События
    public event Action<bool> OnCombatModeChanged;
    public event Action OnPunchLeft;
    public event Action OnPunchRight;
    public event Action<bool> OnFinisher;   
    public event Action<int> OnComboHit;    
    public event Action OnHitImpact;        
    public event Action<bool> OnBlockStateChanged;
    public event Action OnBlockRecovered;
    public event Action OnBlockHit;
    public event Action OnBlockBroken;

    void Start()
    {
        if (player == null) player = GetComponent<PlayerController>();
        if (mainCamera == null) mainCamera = Camera.main;
        // Starting full makes the block usable from the first frame.
        currentBlockEnergy = maxBlockDuration;
    }

    void Update()
    {
        if (Input.GetKeyDown(toggleKey))
        {
            ToggleCombatMode();
        }

        if (isCombatMode)
        {
            HandleCombatInput();
            HandleBlockLogic();
            CheckComboReset();
        }
        else
        {
            // Outside combat mode the energy refills here; inside it, HandleBlockLogic does the
            // refill, so energy regenerates in both modes.
            RecoverBlockEnergy();
        }
    }

    #region БОЕВАЯ ЛОГИКА
    
    private void ToggleCombatMode()
    {
        isCombatMode = !isCombatMode;
        // Leaving combat drops the combo and releases the block, but keeps the energy level and
        // the broken flag, so a broken block still has to refill fully.
        if (!isCombatMode)
        {
            comboCount = 0;
            attackHistory.Clear();
            if (isBlocking) StopBlocking();
        }
        OnCombatModeChanged?.Invoke(isCombatMode);
    }

    private void HandleCombatInput()
    {
        // Clicks made while blocking, during cooldown or without enough stamina are dropped, not
        // queued; if both buttons go down in one frame, left wins.
        if (isBlocking) return;
        if (Time.time < nextPunchTime) return;
        
        if (player != null)
        {
            if (player.IsExhausted || player.CurrentStamina < punchStaminaCost)
                return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            PerformPunch(isLeft: true);
        }
        else if (Input.GetMouseButtonDown(1))
        {
            PerformPunch(isLeft: false);
        }
    }

    private void PerformPunch(bool isLeft)
    {
        if (player != null)
        {
            // Stamina is paid before the ray is cast, so a punch that hits nothing still costs it.
            player.ConsumeStamina(punchStaminaCost);
        }
        
        // The check runs before this punch is added to the history, so it compares the three
        // previous punches with the current one.
        bool isFinisher = CheckForFinisher(isLeft);

        float damage = punchDamage;
        float force = punchForce;
        float cooldown = punchCooldown;

        if (isFinisher)
        {
            damage *= finisherDamageMultiplier;
            force *= finisherForceMultiplier;
            cooldown = finisherCooldown;
            
            // A finisher is not recorded and resets the count, so another finisher needs three
            // fresh punches first.
            attackHistory.Clear();
            comboCount = 0;
            OnFinisher?.Invoke(isLeft);
        }
        else
        {
            UpdateAttackHistory(isLeft);
            comboCount++;
            
            if (isLeft) OnPunchLeft?.Invoke();
            else OnPunchRight?.Invoke();
            
            OnComboHit?.Invoke(comboCount);
        }

        // At defaults, a normal punch at t=10 allows the next one at 10.4, and a finisher at 11.0.
        nextPunchTime = Time.time + cooldown;
        lastPunchTime = Time.time;

        CheckHit(damage, force, isFinisher);
    }

    private void UpdateAttackHistory(bool isLeft)
    {
        attackHistory.Add(isLeft);
        // Keeps only the last three, e.g. L,R,L,R becomes R,L,R.
        if (attackHistory.Count > 3)
        {
            attackHistory.RemoveAt(0);
        }
    }

    private bool CheckForFinisher(bool nextAttackIsLeft)
    {
        if (attackHistory.Count < 3) return false;

        // The sequence L,R,L followed by L is a finisher, as is R,L,R followed by R. With default
        // settings, clicking L R L L makes the fourth punch deal 37.5 damage with 30 force.
        if (attackHistory[0] == true && attackHistory[1] == false && attackHistory[2] == true)
        {
            if (nextAttackIsLeft) return true;
        }

        if (attackHistory[0] == false && attackHistory[1] == true && attackHistory[2] == false)
        {
            if (!nextAttackIsLeft) return true;
        }

        return false;
    }

    private void CheckComboReset()
    {
        // With a 0.8 s window and a 0.4 s cooldown, each chained punch must land between 0.4 and
        // 0.8 s after the previous one.
        if (Time.time > lastPunchTime + comboWindow)
        {
            comboCount = 0;
            attackHistory.Clear();
        }
    }

    private void CheckHit(float damage, float force, bool isFinisher)
    {
        if (mainCamera == null) return;

        // The ray starts at the camera and follows its view direction, limited by punchRange and
        // filtered by hitLayer.
        Ray ray = new Ray(mainCamera.transform.position, mainCamera.transform.forward);
        
        if (Physics.Raycast(ray, out RaycastHit hit, punchRange, hitLayer))
        {
            // Fires for any hit, before the enemy, object or wall case is chosen.
            OnHitImpact?.Invoke();

            // Берем множитель из полей класса
            float shakeMult = isFinisher ? finisherShakeMult : 1f; 
            
            // The parent search lets a child collider of an enemy count as a hit; the rigidbody
            // below is only looked up on the collider itself.
            EnemyHealth enemy = hit.collider.GetComponentInParent<EnemyHealth>();
            
            if (enemy != null)
            {
                enemy.TakeDamage(damage);
                
                Rigidbody rb = hit.collider.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.AddForce(ray.direction * force, ForceMode.Impulse);
                }
                
                if (player != null)
                {
                    player.TriggerDamageShake(enemyHitShake * shakeMult);
                }
                
                if (hitEffectPrefab)
                {
                    Quaternion rot = Quaternion.LookRotation(hit.normal);
                    Instantiate(hitEffectPrefab, hit.point + (hit.normal * effectOffset), rot);
                }
                // Returning here means enemies get no dent and never cause self-damage.
                return;
            }
            
            Rigidbody objRb = hit.collider.GetComponent<Rigidbody>();
            if (objRb != null)
            {
                objRb.AddForce(ray.direction * force, ForceMode.Impulse);
                // The random spin is scaled by half the force, so finishers also spin objects
                // harder.
                objRb.AddTorque(UnityEngine.Random.insideUnitSphere * force * 0.5f, ForceMode.Impulse);
                
                if (player != null)
                {
                    player.TriggerDamageShake(objectHitShake * shakeMult);
                }
            }
            
            if (hitEffectPrefab)
            {
                Quaternion rot = Quaternion.LookRotation(hit.normal);
                Instantiate(hitEffectPrefab, hit.point + (hit.normal * effectOffset), rot);
            }
            
            if (hitDentPrefab)
            {
                Quaternion rot = Quaternion.LookRotation(hit.normal);
                // The dent is parented to the hit collider, so it moves with the object it marks;
                // both the spark and the dent spawn for objects and walls.
                GameObject dent = Instantiate(hitDentPrefab, hit.point + (hit.normal * effectOffset), rot);
                dent.transform.SetParent(hit.collider.transform);
            }
            
            // The enemy is already null on this path, so self-damage depends only on the collider
            // having no rigidbody. The shake here ignores the finisher multiplier, and the combo
            // is broken.
            if (player != null && objRb == null && enemy == null)
            {
                player.TakeDamage(wallHitSelfDamage);
                player.TriggerDamageShake(wallHitShake);
                comboCount = 0;
                attackHistory.Clear();
            }
        }
    }
    #endregion

    #region ЗАЩИТА (БЛОК)

    private void HandleBlockLogic()
    {
        // While broken, the block key is ignored until RecoverBlockEnergy refills the energy
        // completely.
        if (isBlockBroken)
        {
            if (isBlocking) StopBlocking();
            RecoverBlockEnergy();
            return; 
        }

        // Any positive energy allows a block, so a partly drained block can be raised again at
        // once. Holding drains one unit per second, so at defaults a fresh block lasts 3 s.
        if (Input.GetKey(blockKey) && currentBlockEnergy > 0)
        {
            if (!isBlocking) StartBlocking();
            currentBlockEnergy -= Time.deltaTime;
            
            if (currentBlockEnergy <= 0)
            {
                currentBlockEnergy = 0;
                // Breaking raises OnBlockStateChanged(false) first, then OnBlockBroken.
                BreakBlock();
            }
        }
        else
        {
            if (isBlocking) StopBlocking();
            RecoverBlockEnergy();
        }
    }

    private void BreakBlock()
    {
        isBlockBroken = true;
        StopBlocking();
        OnBlockBroken?.Invoke(); 
    }

    private void StartBlocking()
    {
        isBlocking = true;
        OnBlockStateChanged?.Invoke(true);
    }

    private void StopBlocking()
    {
        isBlocking = false;
        OnBlockStateChanged?.Invoke(false);
    }

    private void RecoverBlockEnergy()
    {
        if (currentBlockEnergy < maxBlockDuration)
        {
            currentBlockEnergy += Time.deltaTime * blockRegenSpeed;
            // Only a full refill clears the broken flag. At the default rate of 1 per second, a
            // block broken at zero needs 3 s.
            if (currentBlockEnergy >= maxBlockDuration)
            {
                currentBlockEnergy = maxBlockDuration;
                if (isBlockBroken)
                {
                    isBlockBroken = false;
                    OnBlockRecovered?.Invoke(); 
                }
            }
        }
    }

    /// <summary>
    /// Other code passes incoming damage here and applies what is returned. A block scales it by 1
    /// - blockDamageReduction, so at the default 1.0 nothing gets through, and at 0.6 a 20-point
    /// hit leaves 8. The shake uses the full incoming damage.
    /// </summary>
    public float HandleDamage(float damage)
    {
        if (isBlocking)
        {
            float remainingDamage = damage * (1.0f - blockDamageReduction);
            
            if (player) player.TriggerDamageShake(damage * blockShakeMultiplier);
            
            // At defaults, each blocked hit costs as much energy as half a second of holding.
            currentBlockEnergy -= blockHitCost;
            OnBlockHit?.Invoke(); 

            if (currentBlockEnergy <= 0)
            {
                currentBlockEnergy = 0;
                BreakBlock();
            }
            // The hit that breaks the block is still reduced, because the remaining damage was
            // computed before the energy check.
            return remainingDamage; 
        }
        return damage; 
    }

    #endregion
}
