/*
 * Unity component that creates its own HRAlgorithm instance when started.
 */
using UnityEngine;

public class MetricsInput : MonoBehaviour
{
    private HRAlgorithm testRun;
    public string fileName;
    public string filePath;

    void Start()
    {
        testRun = new HRAlgorithm();
    }

    void Update()
    {
    }
}
