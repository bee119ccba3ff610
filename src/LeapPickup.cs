using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ChargePickup : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ПРЕДМЕТА ===")]
    [Tooltip("Сколько зарядов восстановить")]
    [SerializeField] private int chargesToRestore = 1;

    /// <summary>
    /// Restores chargesToRestore charges and then removes the pickup. The player must not be null.
    /// </summary>
    public void Consume(PlayerController player)
    {
        player.RestoreLeapCharges(chargesToRestore);

        Destroy(gameObject);
    }
}

/// <summary>
/// The leap-charge pickup as a designer adds it: the component this file is named for, which
/// works as the ChargePickup above.
/// </summary>
public class LeapPickup : ChargePickup
{
}
