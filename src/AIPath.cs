/*
 * Holds a list of waypoints and draws them in the editor as spheres joined by lines, using the
 * pathColor.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIPath : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ПУТИ ===")]
    public Color pathColor = Color.yellow;
    public bool loop = true;
    public bool pingPong = false;
    
    public List<Vector3> points = new List<Vector3>();

    private void OnDrawGizmos()
    {
        if (points.Count == 0) return;

        Gizmos.color = pathColor;
        for (int i = 0; i < points.Count; i++)
        {
            Gizmos.DrawSphere(points[i], 0.3f); // Рисуем точки
            if (i < points.Count - 1)
            {
                Gizmos.DrawLine(points[i], points[i + 1]); // Линии между точками
            }
            else if (loop && !pingPong && points.Count > 1)
            {
                // The closing segment back to the first point is drawn only when loop is on,
                // pingPong is off and there are at least two points.
                Gizmos.DrawLine(points[i], points[0]); // Замыкание круга
            }
        }
    }
}
