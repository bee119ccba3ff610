/*
 * Turns the object to face a camera every frame, by default only around the world vertical axis,
 * with an optional half turn for sprites drawn facing away. Start resolves the camera once, and
 * LateUpdate applies the rotation after that frame's movement.
 */
using UnityEngine;

public class DoomBillboard : MonoBehaviour
{
    [Header("=== ЦЕЛЬ (КАМЕРА) ===")]
    [Tooltip("Если пусто — скрипт сам найдет 'Main Camera' при старте.")]
    [SerializeField] private Transform targetCamera;

    [Header("=== НАСТРОЙКИ ===")]
    [Tooltip("Doom Style: Вращение ТОЛЬКО по вертикальной оси.")]
    [SerializeField] private bool lockYAxis = true;
    [Tooltip("Включи, если спрайт стоит к тебе спиной")]
    [SerializeField] private bool flip180 = false; 

    void Start()
    {
        if (targetCamera == null)
        {
            if (Camera.main != null)
                targetCamera = Camera.main.transform;
            else
            {
                // Name lookup runs only when no camera is tagged main; if both fail, nothing
                // rotates.
                GameObject go = GameObject.Find("Main Camera");
                if (go != null) targetCamera = go.transform;
            }
        }
    }

    void LateUpdate()
    {
        if (targetCamera == null) return;
        RotateToPosition(targetCamera.position);
    }

    private void RotateToPosition(Vector3 targetPos)
    {
        Vector3 dir = targetPos - transform.position;
        if (lockYAxis) dir.y = 0;

        // Skips frames when the camera is within about 3 cm horizontally, where LookRotation has
        // no usable direction.
        if (dir.sqrMagnitude < 0.001f) return;

        Quaternion targetRotation = Quaternion.LookRotation(dir, Vector3.up);

        if (lockYAxis)
        {
            // Keeps only the yaw, dropping any pitch or roll.
            Vector3 euler = targetRotation.eulerAngles;
            targetRotation = Quaternion.Euler(0, euler.y, 0);
        }

        // Коррекция на 180 градусов
        if (flip180)
        {
            targetRotation *= Quaternion.Euler(0, 180f, 0);
        }

        transform.rotation = targetRotation;
    }
}
