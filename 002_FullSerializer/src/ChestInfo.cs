/*
 * Puts the assigned texture on the mesh's material at start when both exist.
 */
using UnityEngine;

public class ChestInfo : MonoBehaviour 
{
	public Texture texture;
	public MeshRenderer mesh;
	
	void Start ()
	{
		if(mesh != null && texture != null)
		{
			mesh.material.mainTexture = texture;
		}
	}
	
	void Update () 
	{
	
	}
}
