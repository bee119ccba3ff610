/*
 * Splits a readable mesh's triangles into wall and roof/floor submeshes by normal direction and
 * writes planar UVs scaled by the object's scale. OnEnable calls Initialize, which gives the
 * MeshFilter its own copy of the mesh, then UpdateMesh, which rebuilds submeshes before UVs. With
 * autoUpdate on, Update rebuilds when the transform has changed or a settings string differs from
 * the one stored at the last rebuild. ExecuteAlways makes this run in the editor as well as in
 * play mode.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteAlways]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class AdvancedBuildingTiling : MonoBehaviour
{
    [Header("=== РЕЖИМЫ ===")]
    [Tooltip("Отделить Крышу и Пол от стен")]
    [SerializeField] private bool separateRoofAndFloor = true;
    
    [Tooltip("Отделить Переднюю/Правую стены от Задней/Левой")]
    [SerializeField] private bool splitWallSides = false;

    [Tooltip("Поменять местами материалы стен (Перед <-> Зад)")]
    [SerializeField] private bool mirrorWalls = false;

    [Header("=== МАСШТАБ (GLOBAL) ===")]
    [SerializeField] private float globalScale = 0.5f;

    [Header("=== СТЕНА 1 (Front/Right) ===")]
    [SerializeField] private Material wallMaterial1;
    [SerializeField] private Vector2 wallTile1 = Vector2.one;
    [SerializeField] private Vector2 wallOffset1;

    [Header("=== СТЕНА 2 (Back/Left) ===")]
    [SerializeField] private Material wallMaterial2;
    [SerializeField] private Vector2 wallTile2 = Vector2.one;
    [SerializeField] private Vector2 wallOffset2;

    [Header("=== КРЫША/ПОЛ (ROOF/FLOOR) ===")]
    [SerializeField] private Material roofFloorMaterial;
    [SerializeField] private Vector2 roofTile = Vector2.one;
    [SerializeField] private Vector2 roofOffset;

    [Header("=== СИСТЕМА ===")]
    [SerializeField] private bool autoUpdate = true;

    private MeshFilter mf;
    private MeshRenderer mr;
    private Mesh workingMesh;
    private Vector3 lastScale;
    /// <summary>
    /// A plain concatenation of every setting compared as a string; materials enter it by name.
    /// </summary>
    private string lastConfigHash;

    void OnEnable() { Initialize(); UpdateMesh(); }

    void Initialize()
    {
        mf = GetComponent<MeshFilter>();
        mr = GetComponent<MeshRenderer>();
        if (mf.sharedMesh != null)
        {
            // Returning here leaves workingMesh null, so UpdateMesh and Update do nothing for this
            // object.
            if (!mf.sharedMesh.isReadable) { Debug.LogError($"[AdvancedBuildingTiling] Модель '{mf.sharedMesh.name}' недоступна для чтения! Включите Read/Write в настройках импорта."); return; }
            // The "_Instance" name on the filter marks a copy made here; without this check every
            // OnEnable or script reload would clone the mesh again.
            workingMesh = mf.sharedMesh;
            if (!workingMesh.name.EndsWith("_Instance"))
            {
                workingMesh = Instantiate(mf.sharedMesh);
                workingMesh.name = mf.sharedMesh.name + "_Instance";
                mf.mesh = workingMesh;
            }
        }
    }

    void Update()
    {
        if (!autoUpdate) return;
        if (workingMesh == null) return;
        string mat1 = wallMaterial1 != null ? wallMaterial1.name : "null";
        string mat2 = wallMaterial2 != null ? wallMaterial2.name : "null";
        string matRoof = roofFloorMaterial != null ? roofFloorMaterial.name : "null";
        string configHash = $"{separateRoofAndFloor}_{splitWallSides}_{mirrorWalls}_{mat1}_{mat2}_{matRoof}_{globalScale}_{wallTile1}_{wallOffset1}_{wallTile2}_{wallOffset2}_{roofTile}_{roofOffset}";

        // hasChanged is also set by position and rotation changes, so moving the object rebuilds
        // too; clearing it afterwards means only later changes trigger the next rebuild.
        if (transform.hasChanged || lastScale != transform.lossyScale || lastConfigHash != configHash)
        {
            UpdateMesh();
            lastScale = transform.lossyScale;
            lastConfigHash = configHash;
            transform.hasChanged = false;
        }
    }

    [ContextMenu("Force Update")]
    public void UpdateMesh()
    {
        // Initialize runs here if UpdateMesh is reached before OnEnable has set the components,
        // such as from the context menu.
        if (mf == null) Initialize();
        if (workingMesh == null) return;
        UpdateSubmeshes();
        UpdateUVs();
    }

    void UpdateSubmeshes()
    {
        Mesh m = workingMesh;
        if (!m.isReadable) return;
        Vector3[] normals = m.normals;
        int[] triangles = m.triangles;
        List<int> tris1 = new List<int>(); List<int> tris2 = new List<int>(); List<int> trisRoof = new List<int>();

        // Each triangle is classified by the normal of its first vertex only; a triangle whose
        // first index lies outside the normals array is left out of every submesh.
        for (int i = 0; i < triangles.Length; i += 3)
        {
            if (triangles[i] < normals.Length)
            {
                Vector3 n = normals[triangles[i]];
                // A normal with absolute y above 0.5 counts as roof or floor, so (0,1,0) and
                // (0,-1,0) both go to the roof list.
                if (separateRoofAndFloor && Mathf.Abs(n.y) > 0.5f)
                {
                    trisRoof.Add(triangles[i]); trisRoof.Add(triangles[i+1]); trisRoof.Add(triangles[i+2]);
                }
                else
                {
                    // Front means the normal points mostly toward +X or +Z; a normal of (0,0,-1)
                    // or (-1,0,0) is back.
                    bool isFront = (n.x > 0.5f || n.z > 0.5f);
                    if (mirrorWalls) isFront = !isFront;

                    if (splitWallSides && !isFront) { tris2.Add(triangles[i]); tris2.Add(triangles[i+1]); tris2.Add(triangles[i+2]); }
                    else { tris1.Add(triangles[i]); tris1.Add(triangles[i+1]); tris1.Add(triangles[i+2]); }
                }
            }
        }

        // With both flags on there are three submeshes: front walls at 0, back walls at 1 and
        // roof/floor at 2; mats is filled in the same order so submesh i gets material i.
        int count = 1; if (splitWallSides) count++; if (separateRoofAndFloor) count++;
        m.subMeshCount = count; int idx = 0;
        List<Material> mats = new List<Material>();

        m.SetTriangles(tris1, idx++);
        // Without a wall material the renderer's current first material is kept.
        mats.Add(wallMaterial1 != null ? wallMaterial1 : mr.sharedMaterial);

        if (splitWallSides)
        {
            m.SetTriangles(tris2, idx++);
            // Back walls fall back to the first wall material, then to the renderer's material.
            mats.Add(wallMaterial2 != null ? wallMaterial2 : (wallMaterial1 != null ? wallMaterial1 : mr.sharedMaterial));
        }

        if (separateRoofAndFloor)
        {
            m.SetTriangles(trisRoof, idx++);
            mats.Add(roofFloorMaterial != null ? roofFloorMaterial : mr.sharedMaterial);
        }
        mr.sharedMaterials = mats.ToArray();
    }

    void UpdateUVs()
    {
        Mesh m = workingMesh;
        if (!m.isReadable) return;
        Vector3[] vertices = m.vertices;
        Vector3[] normals = m.normals;
        Vector2[] newUVs = new Vector2[vertices.Length];

        // lossyScale is applied per axis to local vertices, so UVs grow with scale and texel size
        // stays the same when the object is stretched.
        Vector3 s = transform.lossyScale;

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 v = Vector3.Scale(vertices[i], s);
            Vector3 n = normals[i];

            // Roof projection is chosen by normal even when separateRoofAndFloor is off; a vertex
            // at x 4 with scale 2 gives 8, and with globalScale 0.5 and tile 1 u becomes 4.
            if (Mathf.Abs(n.y) > 0.5f)
            {
                newUVs[i] = new Vector2((v.x * globalScale * roofTile.x) + roofOffset.x, (v.z * globalScale * roofTile.y) + roofOffset.y);
            }
            else
            {
                bool isFront = (n.x > 0.5f || n.z > 0.5f);
                if (mirrorWalls) isFront = !isFront;

                // The second tile and offset apply only when wall sides are split.
                Vector2 currentTile = (splitWallSides && !isFront) ? wallTile2 : wallTile1;
                Vector2 currentOffset = (splitWallSides && !isFront) ? wallOffset2 : wallOffset1;

                // Walls facing along X are projected onto Z and Y; all other walls onto X and Y.
                if (Mathf.Abs(n.x) > 0.5f)
                    newUVs[i] = new Vector2((v.z * globalScale * currentTile.x) + currentOffset.x, (v.y * globalScale * currentTile.y) + currentOffset.y);
                else
                    newUVs[i] = new Vector2((v.x * globalScale * currentTile.x) + currentOffset.x, (v.y * globalScale * currentTile.y) + currentOffset.y);
            }
        }
        m.uv = newUVs;
    }
}
