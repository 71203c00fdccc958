using System.Collections.Generic;
using UnityEngine;
using Mech3DotNet.Types.Gamez;

/// <summary>
/// Builds engine meshes from the game data's polygon meshes.
/// </summary>
public class ZMesh
{
    /// <summary>
    /// Gives the object a MeshFilter and MeshRenderer for the mesh data and returns the mesh. Each
    /// polygon is a fan from its first vertex; it is mirrored on x, with its winding turned, when
    /// Main.mirrorData is set. The renderer gets the polygons' materials in order of first use.
    /// </summary>
    public static Mesh ToUnity(MeshData data, ZMaterial[] materials, GameObject target, int skin = 0)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> triangles = new List<int>();
        List<Material> usedMaterials = new List<Material>();
        List<int> usedIndices = new List<int>();
        bool hasNormals = data.normals != null && data.normals.Count == data.vertices.Count;
        float mirror = Main.mirrorData ? -1f : 1f;

        foreach (Polygon p in data.polygons)
        {
            if (p.vertexIndices.Count < 3)
                continue;
            int first = vertices.Count;
            for (int k = 0; k < p.vertexIndices.Count; k++)
            {
                int vi = p.vertexIndices[k];
                Vector3 v = Conversions.ToUnity(data.vertices[vi]);
                vertices.Add(new Vector3(v.x * mirror, v.y, v.z));
                if (hasNormals)
                {
                    Vector3 n = Conversions.ToUnity(data.normals[vi]);
                    normals.Add(new Vector3(n.x * mirror, n.y, n.z));
                }
                uvs.Add(k < p.uvs.Count ? new Vector2(p.uvs[k].x, p.uvs[k].y) : Vector2.zero);
            }
            for (int k = 1; k < p.vertexIndices.Count - 1; k++)
            {
                triangles.Add(first);
                if (Main.mirrorData)
                {
                    triangles.Add(first + k + 1);
                    triangles.Add(first + k);
                }
                else
                {
                    triangles.Add(first + k);
                    triangles.Add(first + k + 1);
                }
            }
            if (materials != null && p.materialIndex >= 0 && p.materialIndex < materials.Length && !usedIndices.Contains(p.materialIndex))
            {
                usedIndices.Add(p.materialIndex);
                usedMaterials.Add(materials[p.materialIndex].UnityMaterial(skin));
            }
        }

        Mesh mesh = new Mesh();
        mesh.name = target.name;
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = triangles.ToArray();
        if (hasNormals)
            mesh.normals = normals.ToArray();
        else
            mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        target.AddComponent<MeshFilter>().sharedMesh = mesh;
        target.AddComponent<MeshRenderer>().sharedMaterials = usedMaterials.ToArray();
        return mesh;
    }
}
