using UnityEngine;

public class MeshCtrl : MonoBehaviour
{
    private MeshFilter meshFilter;
    private Mesh mesh;
    private Vector3[] vertices;
    private int nextVertex = 0;
    private Vector3[] tweenVertices = new Vector3[4];

    private void Start()
    {
        meshFilter = GetComponent<MeshFilter>();
        vertices = meshFilter.mesh.vertices;
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnGUI()
    {
        // Test button: each press scales the next 10 vertices by 1.5, up to the last one.
        if (GUILayout.Button(@"
          更改Mesh          
"))
        {
            if (meshFilter == null)
            {
                meshFilter = GetComponent<MeshFilter>();
                vertices = meshFilter.mesh.vertices;
            }
            for (int i = 0; i < 10 && nextVertex < vertices.Length; ++i)
                vertices[nextVertex++] *= 1.5f;
            Debug.Log(nextVertex);
            // The array must be assigned back to the mesh for the change to show.
            meshFilter.mesh.vertices = vertices;
        }
    }
}
