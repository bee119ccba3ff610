using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class PlayerPush : MonoBehaviour
{
    [Header("=== ТОЛКАНИЕ ПРЕДМЕТОВ (PUSH) ===")]
    [Tooltip("Какие слои игрок может толкать (например, Doors, Pickup)")]
    [SerializeField] private LayerMask pushLayers; // Инициализирован в Start()

    [Tooltip("Сила толчка (обычная ходьба)")]
    [SerializeField] private float pushPower = 2.0f;

    [Tooltip("Сила толчка при беге (Shift)")]
    [SerializeField] private float runPushMultiplier = 1.5f;

    [Tooltip("Вес объекта, который игрок НЕ может сдвинуть (кг)")]
    [SerializeField] private float maxPushMass = 50f;

    private PlayerController playerController;

    private void Start()
    {
        playerController = GetComponent<PlayerController>();
        
        // Если слои не настроены, ставим дефолт
        if (pushLayers == 0)
        {
            // A mask of zero means nothing was picked in the inspector; only then do the default
            // layers apply, so an explicit choice is never overwritten.
            pushLayers = LayerMask.GetMask("Default", "Interactable");
        }
    }

    /// <summary>
    /// Runs once per contact per CharacterController.Move, so each frame of walking into a body
    /// adds another impulse; a held push accelerates the object over time.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // 1. Есть ли Rigidbody?
        Rigidbody body = hit.collider.attachedRigidbody;
        
        // Нет тела, или тело кинематическое (двери) — выход
        if (body == null || body.isKinematic) return;

        // 2. Проверяем слой (что это действительно можно толкать)
        // 1 << layer - побитовый сдвиг для сравнения с маской
        if (((1 << hit.gameObject.layer) & pushLayers) == 0)
            return;

        // 3. Не толкаем то, что под нами (когда прыгаем или падаем)
        if (hit.moveDirection.y < -0.3f) return;

        // 4. Проверка веса (F = ma -> a = F/m)
        // Чем тяжелее, тем сложнее разогнать
        if (body.mass > maxPushMass) return;

        // 5. Расчет направления и силы
        // Берем направление, куда бежит игрок, но убираем вертикаль (чтобы не взлетать)
        Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);
        
        // The velocity change is power divided by mass, so a 10 kg box gets a fifth of the velocity
        // change of a 2 kg one at the same power; bodies over maxPushMass get nothing.
        float power = pushPower;
        // Если бежим (Shift), толчок сильнее
        if (playerController != null && playerController.IsRunning)
            power *= runPushMultiplier;

        // Применяем толчок как изменение скорости (power / mass), масса не делится второй раз
        body.AddForce(pushDir * power / body.mass, ForceMode.VelocityChange);
    }
}
