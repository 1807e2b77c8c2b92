using UnityEngine;

public class GachaMaterialRandomizer : MonoBehaviour
{
    public Material[] Materials;

    // Start is called before the first frame update
    void Start()
    {
        int index = UnityEngine.Random.Range(0, Materials.Length);
        MeshRenderer[] modelMeshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in modelMeshRenderers)
        {
            renderer.material = Materials[index];
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
