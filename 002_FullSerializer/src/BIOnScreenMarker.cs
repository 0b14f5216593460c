/*
 * Records whether this object's renderer is seen by any camera, writing "true" or "false" under
 * dataLogId to CachedDataLogging; Start sets the first value from startState.
 */
using UnityEngine;

public class BIOnScreenMarker : MonoBehaviour
{
    public const string strTrue = "true";
    public const string strFalse = "false";

    public bool startState = false;

    public string dataLogId = "BIVisible";

    void OnBecameVisible()
    {
        CachedDataLogging.SetEventDict(dataLogId, strTrue);
    }

    void OnBecameInvisible()
    {
        CachedDataLogging.SetEventDict(dataLogId, strFalse);
    }

    void Start()
    {
        if (startState)
            CachedDataLogging.SetEventDict(dataLogId, strTrue);
        else
            CachedDataLogging.SetEventDict(dataLogId, strFalse);
    }
}
