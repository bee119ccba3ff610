/*
 * A pickup the player consumes: Consume restores a fixed amount of stamina, tints a UI Image found
 * by name to a see-through color, and destroys the pickup.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Rigidbody))]
public class StaminaPickup : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ===")]
    [SerializeField] private float staminaAmount = 40f;

    [Header("=== UI ЭФФЕКТ ===")]
    [SerializeField] private string uiEffectName = "HealingEffect"; 
    [SerializeField] private Color effectColor = new Color(0f, 0.5f, 1f); 
    [SerializeField] private float effectAlpha = 0.5f; 
    
    public void Consume(PlayerController player)
    {
        player.RestoreStamina(staminaAmount);

        // GameObject.Find only returns active objects; if none is found, a warning is logged and
        // the stamina is still given.
        GameObject uiObj = GameObject.Find(uiEffectName);
        if (uiObj != null)
        {
            Image img = uiObj.GetComponent<Image>();
            if (img != null)
            {
                Color c = effectColor;
                c.a = effectAlpha;
                img.color = c;
            }
        }
        else
        {
            Debug.LogWarning("[StaminaPickup] Не найден объект UI с именем: " + uiEffectName);
        }

        Destroy(gameObject);
    }
}
