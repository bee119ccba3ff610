using UnityEngine;
using UnityEngine.UI; // Необходимо для работы с компонентом Image

[RequireComponent(typeof(Rigidbody))]
public class HealthPickup : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ===")]
    [SerializeField] private float healAmount = 25f;

    [Header("=== UI ЭФФЕКТ ===")]
    [SerializeField] private string uiEffectName = "HealingEffect";
    
    [SerializeField] private Color effectColor = Color.green;
    
    [SerializeField] private float effectAlpha = 0.5f;

    public void Consume(PlayerController player)
    {
        // Лечим игрока
        player.Heal(healAmount);

        // Находим объект на сцене по имени
        GameObject uiObj = GameObject.Find(uiEffectName);

        if (uiObj != null)
        {
            Image img = uiObj.GetComponent<Image>();
            
            if (img != null)
            {
                // ИЗМЕНЕНИЕ ЦВЕТА И ПРОЗРАЧНОСТИ
                // Мы берем ваш цвет RGB, но заменяем Альфу (прозрачность) на значение из effectAlpha
                Color finalColor = effectColor;
                // Only alpha is overridden. The tint is set and left as is, and nothing here fades
                // it back.
                finalColor.a = effectAlpha;
                
                img.color = finalColor;
            }
        }
        else
        {
            Debug.LogWarning($"[HealthPickup] Не найден объект UI с именем: {uiEffectName}");
        }

        // Уничтожаем аптечку
        Destroy(gameObject);
    }
}
