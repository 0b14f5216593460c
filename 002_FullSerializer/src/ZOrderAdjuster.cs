/*
 * Each physics step sets local z to midZ + zRange * worldY / screenHeight; with the defaults, y
 * 9.6 gives z 0.075.
 */
using UnityEngine;

public class ZOrderAdjuster : MonoBehaviour {
    public float midZ = 0.05f;
    public float zRange = 0.05f;
    public float screenHeight = 19.2f;

	// Use this for initialization
	void Start () {

	}

    void FixedUpdate() {
        Vector3 currP = transform.localPosition;
        currP.z = midZ + zRange * transform.position.y / screenHeight;
        transform.localPosition = currP;
    }
}
