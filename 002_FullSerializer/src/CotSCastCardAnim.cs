using UnityEngine;

/// <summary>
/// Holds the transform a cast animation attaches to.
/// </summary>
public class CotSCastCardAnim : MonoBehaviour
{
    public Transform attachTrans;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
