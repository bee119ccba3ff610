/*
 * Makes its BoxCollider a trigger that deals damageAmount to a PlayerController entering it, and
 * plays deathSound at the zone's position. A collider qualifies by layer or by the Player tag. It
 * is only hurt if the PlayerController is on that same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class KillZone : MonoBehaviour
{
    [SerializeField] private LayerMask killLayer;
    [SerializeField] private AudioClip deathSound;
    [SerializeField] private float damageAmount = 9999f;
    [SerializeField] private float soundVolume = 1f;

    private void Awake()
    {
        GetComponent<BoxCollider>().isTrigger = true;
        
        // An unset mask (0) falls back to Player and Default, so objects on Default also pass the
        // layer test.
        if (killLayer == 0)
        {
            killLayer = LayerMask.GetMask("Player", "Default");
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (((1 << other.gameObject.layer) & killLayer) != 0 || other.CompareTag("Player"))
        {
            PlayerController player = other.GetComponent<PlayerController>();
            
            // Skips players already at zero health, so a dead player passing through does not
            // replay the sound or take damage again.
            if (player != null && player.HealthNormalized > 0f)
            {
                if (deathSound)
                {
                    // PlayClipAtPoint makes its own temporary source, so the sound plays apart
                    // from this object.
                    AudioSource.PlayClipAtPoint(deathSound, transform.position, soundVolume);
                }

                player.TakeDamage(damageAmount);
            }
        }
    }
    
    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 0, 0.3f);
        Gizmos.matrix = transform.localToWorldMatrix;
        BoxCollider bc = GetComponent<BoxCollider>();
        if(bc) 
        {
            // Uses the collider's own center and size under the transform matrix, so the red box
            // matches the trigger exactly.
            Gizmos.DrawCube(bc.center, bc.size);
            Gizmos.DrawWireCube(bc.center, bc.size);
        }
    }
}
