/*
 * A trigger zone that moves the player to an exit point behind a screen fade and throws out other
 * physics objects. OnTriggerEnter tells the player from other colliders by an explicit object or
 * by layer and tag. For the player, a coroutine locks control, stops any grapple, fades out, and
 * moves and rotates the player with the CharacterController briefly disabled, then fades in and
 * returns control. Any other non-kinematic rigidbody gets an upward impulse, a random spin and a
 * sound. An isTeleporting flag keeps a second teleport from starting while one is in progress.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BoxCollider), typeof(AudioSource))]
public class TeleportZone : MonoBehaviour
{
    [Header("=== ТОЧКА ВЫХОДА (ДЛЯ ИГРОКА) ===")]
    public Vector3 exitPosition = new Vector3(0, 0, 5); 
    public bool useLocalCoordinates = true;
    
    public bool overrideRotation = true;
    public Vector3 exitRotation = Vector3.zero;

    [Header("=== ОТТОРЖЕНИЕ ПРЕДМЕТОВ (REJECT) ===")]
    [Tooltip("Сила, с которой телепорт выплевывает мусор")]
    [SerializeField] private float rejectForce = 10f;

    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private GameObject specificPlayer;
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] private ScreenFader specificFader;
    
    [Header("=== ЭФФЕКТЫ ===")]
    [SerializeField] private float fadeDuration = 1f;
    [SerializeField] private float waitInBlack = 0.5f;
    
    [Tooltip("Звук, когда телепорт выплевывает предмет")]
    [SerializeField] private AudioClip rejectSound; 
    [SerializeField] private AudioClip teleportSound; 

    private AudioSource audioSource;
    private bool isTeleporting = false;

    private void Awake()
    {
        // Forced to a trigger, since OnTriggerEnter only fires for trigger colliders.
        GetComponent<BoxCollider>().isTrigger = true;
        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;

        // An empty mask falls back to the Default and Player layers.
        if (playerLayer == 0) playerLayer = LayerMask.GetMask("Default", "Player");
    }
    
    private void Start()
    {
        if (specificFader == null) specificFader = ScreenFader.Instance;
    }

    private void OnTriggerEnter(Collider other)
    {
        bool isPlayerHit = false;

        // An assigned player object matches directly; otherwise a collider must be on a masked
        // layer and also tagged Player.
        if (specificPlayer != null && other.gameObject == specificPlayer) 
            isPlayerHit = true;
        else if ((playerLayer & (1 << other.gameObject.layer)) != 0 && other.CompareTag("Player")) 
            isPlayerHit = true;

        if (isPlayerHit)
        {
            if (!isTeleporting) StartCoroutine(TeleportRoutine(other.gameObject));
            // Returns even while a teleport is running, so the player is never thrown out like a
            // loose object.
            return; 
        }

        Rigidbody rb = other.attachedRigidbody;
        if (rb != null && !rb.isKinematic)
        {
            RejectObject(rb);
        }
    }

    private void RejectObject(Rigidbody rb)
    {
        // Zeroing velocity first makes the throw the same strength however fast the object came
        // in.
        rb.linearVelocity = Vector3.zero; 
        
        // Mostly straight up, with up to 0.2 of random sideways tilt before normalizing; with
        // rejectForce 10 the impulse has magnitude 10.
        Vector3 rejectDirection = (Vector3.up + Random.insideUnitSphere * 0.2f).normalized; 
        rb.AddForce(rejectDirection * rejectForce, ForceMode.Impulse);
        
        rb.AddTorque(Random.insideUnitSphere * rejectForce, ForceMode.Impulse);

        if (rejectSound) audioSource.PlayOneShot(rejectSound);
    }

    private IEnumerator TeleportRoutine(GameObject player)
    {
        isTeleporting = true;

        if (teleportSound) audioSource.PlayOneShot(teleportSound);

        PlayerController pc = player.GetComponent<PlayerController>();
        if (pc) pc.IsExternalControl = true;
        
        TongueGrappleSystem tongue = player.GetComponent<TongueGrappleSystem>();
        if (tongue != null) tongue.ForceStopGrapple();
        
        if (specificFader) specificFader.FadeOut();
        
        // With the defaults, the player stays locked for 1 + 0.5 = 1.5 seconds before the move.
        yield return new WaitForSeconds(fadeDuration);
        
        yield return new WaitForSeconds(waitInBlack);

        CharacterController cc = player.GetComponent<CharacterController>();
        // Disabled so the direct position write below is not overridden by the controller.
        if (cc) cc.enabled = false;

        Vector3 finalPos = useLocalCoordinates ? transform.TransformPoint(exitPosition) : exitPosition;
        player.transform.position = finalPos;

        if (overrideRotation)
        {
             // Local mode adds exitRotation on top of the zone's own rotation; world mode uses
             // exitRotation alone.
             Quaternion finalRot = useLocalCoordinates ? 
                 transform.rotation * Quaternion.Euler(exitRotation) : 
                 Quaternion.Euler(exitRotation);
             
             player.transform.rotation = finalRot;
        }

        // Waits one frame with the controller off before turning it back on.
        yield return null;

        if (cc) cc.enabled = true;
        if (specificFader) specificFader.FadeIn();
        if (pc) pc.IsExternalControl = false;
        
        // Cleared only after control is returned, so trigger entries during the whole sequence
        // start nothing new.
        isTeleporting = false;
    }

    private void OnDrawGizmos()
    {
        // Uses the same position and rotation maths as TeleportRoutine, so the cyan sphere and red
        // forward ray mark where and which way the player will arrive.
        Vector3 pos = useLocalCoordinates ? transform.TransformPoint(exitPosition) : exitPosition;
        
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(pos, 0.5f);
        Gizmos.DrawLine(transform.position, pos);
        
        Quaternion rot = useLocalCoordinates ? 
             transform.rotation * Quaternion.Euler(exitRotation) : 
             Quaternion.Euler(exitRotation);
             
        Gizmos.color = Color.red;
        Gizmos.DrawRay(pos, rot * Vector3.forward * 1.5f);
    }
}
