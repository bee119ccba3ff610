using UnityEngine;

[ExecuteAlways] 
[RequireComponent(typeof(MeshFilter))]
public class DoorTextureAligner : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ТЕКСТУРЫ ===")]
    [Tooltip("Зеркально отразить текстуру на задней стороне двери")]
    [SerializeField] private bool mirrorBackSide = true;
    
    [Tooltip("Отразить по горизонтали (если ручка не с той стороны)")]
    [SerializeField] private bool flipHorizontal = false; 

    // Приватные переменные
    private MeshFilter mf;
    private Mesh workingMesh;
    
    // Переменные для проверки изменений
    private Vector3 lastScale;
    private string lastConfig;

    private void OnEnable() 
    { 
        mf = GetComponent<MeshFilter>(); 

        // Создаем копию меша, чтобы не менять оригинальный файл ассета
        if (mf.sharedMesh != null)
        {
            // The copy is recognised by its name on the filter, so re-enabling or a script reload
            // takes it up again instead of cloning the mesh once more.
            workingMesh = mf.sharedMesh;
            if (!workingMesh.name.EndsWith("_DoorInstance"))
            {
                if (mf.sharedMesh.isReadable) 
                {
                    workingMesh = Instantiate(mf.sharedMesh);
                }
                else 
                {
                    // Fallback для нечитаемых мешей
                    GameObject temp = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    workingMesh = Instantiate(temp.GetComponent<MeshFilter>().sharedMesh);
                    DestroyImmediate(temp);
                }

                workingMesh.name = mf.sharedMesh.name + "_DoorInstance";
                // Assigning mf.mesh gives this renderer its own copy, so UV writes never touch the
                // shared asset.
                mf.mesh = workingMesh;
            }
        }

        UpdateUVs();
    }

    private void Update()
    {
        if (workingMesh == null) return;

        // Проверяем, изменилось ли что-то у объекта или настройки в инспекторе
        string currentConfig = $"{mirrorBackSide}_{flipHorizontal}";
        
        if (transform.hasChanged || lastScale != transform.lossyScale || lastConfig != currentConfig)
        {
            UpdateUVs();
            lastScale = transform.lossyScale;
            lastConfig = currentConfig;
            // Clearing the flag means only later transform changes trigger another rebuild.
            transform.hasChanged = false;
        }
    }

    // Кнопка в инспекторе для принудительного обновления (удобно для отладки)
    [ContextMenu("Force Update UVs")]
    public void UpdateUVs()
    {
        if (workingMesh == null) return;

        Vector3[] vertices = workingMesh.vertices;
        Vector3[] normals = workingMesh.normals;
        // Per-vertex normals are indexed alongside vertices, so the mesh must have as many normals
        // as vertices.
        Vector2[] uvs = new Vector2[vertices.Length];

        // Границы меша в локальных координатах
        Bounds b = workingMesh.bounds;
        Vector3 size = b.size;
        Vector3 center = b.center;

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 v = vertices[i];
            Vector3 n = normals[i];
            
            // 1. Рассчитываем базовые UV (0..1): Y — вертикаль (V), X — горизонталь (U)
            
            // Универсальный расчет UV для Y (вертикаль)
            float vCoord = (v.y - center.y) / size.y + 0.5f;

            // 2. Определяем сторону по нормали: Z+ — лицо, Z- — тыл, остальное — боковые грани

            if (n.z > 0.5f) // Лицо (к игроку)
            {
                // Horizontal = Local X
                float rawU = (v.x - center.x) / size.x + 0.5f; // 0..1
                
                // Флип горизонтали если нужно
                if (flipHorizontal) rawU = 1f - rawU;

                uvs[i] = new Vector2(rawU, vCoord);
            }
            else if (n.z < -0.5f) // Тыл (спиной)
            {
                // Horizontal = Local X (но с учетом зеркала для спины)
                float rawU = (v.x - center.x) / size.x + 0.5f;

                if (mirrorBackSide)
                {
                    // На стыках (когда двери стоят вплотную) нам нужно, чтобы тыл зеркалил
                    // Инвертируем U для тыла, чтобы получить зеркало относительно центра UV
                    if (!flipHorizontal) rawU = 1f - rawU;
                    // Если flipHorizontal, то тыл получает ту же коррекцию, что и лицо
                }
                else
                {
                    // Без зеркала - задняя сторона следует за горизонтом (но слева направо)
                    if (flipHorizontal) rawU = 1f - rawU;
                }

                uvs[i] = new Vector2(rawU, vCoord);
            }
            else
            {
                // Боковые грани (толщина) или торцы
                // Просто проецируем по Z
                float rawU = (v.z - center.z) / size.z + 0.5f;
                uvs[i] = new Vector2(rawU, vCoord);
            }
        }

        workingMesh.uv = uvs;
    }
}
