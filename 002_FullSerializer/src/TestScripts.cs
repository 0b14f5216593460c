/*
 * Shows how a multicast delegate behaves when a handler removes itself. Round one logs 1, 2 and 3,
 * since a running call keeps its list. Rounds two and three log 1 and 3, because Update2 is
 * already gone and removing it again does nothing.
 */
using UnityEngine;

public class TestScripts : MonoBehaviour 
{
	// Use this for initialization
	void Start()
    {
        testDelegate = Update1;
        testDelegate += Update2;
        testDelegate += Update3;
        testDelegate();
        Debug.Log("round 2");
        testDelegate();

        Debug.Log("round 3");
        testDelegate -= Update2;
        testDelegate();
	}
	
	// Update is called once per frame
	void Update () 
    {
	}

    public delegate void DelegateVoid();

    protected DelegateVoid testDelegate = null;
    protected void Update1()
    {
        Debug.Log("Update1");
    }
    protected void Update2()
    {
        Debug.Log("Update2");

        testDelegate -= Update2;
    }
    protected void Update3()
    {
        Debug.Log("Update3");
    }
}
