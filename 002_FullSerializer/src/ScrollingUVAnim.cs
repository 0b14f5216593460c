/*
 * Scrolls the main texture offset by uSpd and vSpd per second. It works on this renderer's own
 * material instance, which rend.material returns.
 */
using UnityEngine;

public class ScrollingUVAnim : MonoBehaviour {
	public const string s_strMainTex = "_MainTex";
	
	public float uSpd;
	public float vSpd = 0.5f;
	
	protected Vector2 curr = new Vector2(0f, 0f);
	protected Material mat;

	// Use this for initialization
	void Start(){
		Renderer rend = GetComponent<Renderer>();
		mat = rend.material;
		if(mat == null){
			enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(uSpd != 0){
			// Modulo 1 keeps each component within (-1, 1) instead of letting it grow without
			// bound.
			curr.x = (curr.x + (Time.deltaTime * uSpd))%1f;
		}
		if(vSpd != 0){
			curr.y = (curr.y + (Time.deltaTime * vSpd))%1f;
		}
		mat.SetTextureOffset(s_strMainTex, curr);
	}
}
