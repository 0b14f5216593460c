using UnityEngine;

/// <summary>
/// Re-bakes every frame so the mesh follows the current skinned pose.
/// </summary>
public class BakeAnimatedMesh : MonoBehaviour {
	public SkinnedMeshRenderer meshRenderer;
	public Mesh mesh;

	// Update is called once per frame
	void Update () {
		meshRenderer.BakeMesh(mesh);
	}
}
