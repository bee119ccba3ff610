/*
 * Inspector-set data for a climbable surface: a display name, a grip strength, an interaction icon
 * and a slippery flag. Other code reads them through read-only properties.
 */
using UnityEngine;

public class ClimbableWall : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ СТЕНЫ ===")]
    [SerializeField] private string wallName = "Стена";
    
    [SerializeField] private float gripStrength = 1f;

    [SerializeField] private Sprite interactionIcon;

    [Header("=== ПОВЕРХНОСТЬ ===")]
    [SerializeField] private bool isSlippery = false;

    public string WallName => wallName;
    public Sprite InteractionIcon => interactionIcon;
    public bool IsSlippery => isSlippery;
    public float GripStrength => gripStrength;
}
