/*
 * Recycles a fixed set of background tiles so the scene looks endless as the camera moves in +x.
 * Whenever the camera passes a threshold, the next tile in rotation is moved one tileWidth beyond
 * the rightmost tile.
 */
using UnityEngine;

public class BGTiler : MonoBehaviour
{

    public GameObject theCamera;
    public GameObject[] backgrounds;

    public float tileWidth = 50.0f;

    protected int currIdx;

    protected float camThreshold;

    protected float lastPos;

    // Use this for initialization
    void Start()
    {

        if (backgrounds != null)
        {
            lastPos = backgrounds[backgrounds.Length-1].transform.position.x;
            camThreshold = lastPos - tileWidth;
        }

    }

    // Update is called once per frame
    void Update()
    {

        if (theCamera == null) return;

        Vector3 camPos = theCamera.transform.position;

        if (camPos.x < camThreshold) return;

        // Loops so that a camera passing several thresholds in one frame gets every tile moved.
        // Example: tiles at 0, 50 and 100 start with threshold 50; at camera x 50, tile 0 moves to
        // 150.
        while(theCamera.transform.position.x >= camThreshold)
        {
            camThreshold = camThreshold + tileWidth;

            Vector3 bgPos = backgrounds[currIdx].transform.position;

            bgPos.x = lastPos + tileWidth;

            lastPos = bgPos.x;

            backgrounds[currIdx].transform.position = bgPos;

            ++currIdx;

            if (currIdx >= backgrounds.Length)
            {
                currIdx = 0;
            }
        }



    }
}
