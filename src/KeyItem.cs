/*
 * Tags an object with one of seven key colours and, when autoColorObject is on, tints its renderer
 * to match. UpdateColor runs from OnValidate in the editor and from Start at runtime. It finds the
 * renderer lazily and writes the colour through a MaterialPropertyBlock, so the tint stays per
 * renderer.
 */
using UnityEngine;

public class KeyItem : MonoBehaviour
{
    public enum KeyColor
    {
        Red, Green, Blue, Yellow, Purple, White, Black
    }

    [Header("=== НАСТРОЙКИ КЛЮЧА ===")]
    public KeyColor keyColor;
    
    // --- ВИЗУАЛ ---
    [Header("=== ВИЗУАЛ ===")]
    [Tooltip("Если включено, объект сам покрасится в цвет ключа")]
    [SerializeField] private bool autoColorObject = true;

    [SerializeField] private Renderer targetRenderer;
    /// <summary>
    /// Kept and reused between calls. It is created on the first UpdateColor, which may come from
    /// OnValidate before Start.
    /// </summary>
    private MaterialPropertyBlock propBlock;

    private void OnValidate()
    {
        // Обновляем цвет, если меняем в инспекторе
        if (autoColorObject)
        {
            UpdateColor();
        }
    }

    private void Start()
    {
        if (autoColorObject)
        {
            UpdateColor();
        }
    }
    
    public void UpdateColor()
    {
        if (targetRenderer == null)
            targetRenderer = GetComponent<Renderer>();

        if (targetRenderer == null) return;

        Color c = GetColorEnum(keyColor);

        if (propBlock == null)
        {
            propBlock = new MaterialPropertyBlock();
        }

        // Reads the existing block first so other per-renderer overrides survive; the material
        // itself is not modified.
        targetRenderer.GetPropertyBlock(propBlock);
        // Both property names are set, so the tint works with shaders that use _BaseColor and with
        // those that use _Color.
        propBlock.SetColor("_BaseColor", c);
        propBlock.SetColor("_Color", c);
        targetRenderer.SetPropertyBlock(propBlock);
    }

    // Превращает плохой Enum-выбор в красивый цвет Unity
    private Color GetColorEnum(KeyColor key)
    {
        switch (key)
        {
            case KeyColor.Red: return Color.red;
            case KeyColor.Green: return Color.green;
            case KeyColor.Blue: return Color.blue;
            case KeyColor.Yellow: return Color.yellow;
            case KeyColor.Purple: return new Color(0.6f, 0f, 1f);
            case KeyColor.White: return Color.white;
            case KeyColor.Black: return Color.black;
            // Not reached for declared values; an int cast outside the enum falls back to white.
            default: return Color.white;
        }
    }
}
