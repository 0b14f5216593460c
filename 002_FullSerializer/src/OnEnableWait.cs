/*
 * Each time the object is enabled, hides the enableOnTimer objects and shows the disableOnTimer
 * objects. After waitTimer seconds of scaled time, both sets flip. OnEnable restarts the
 * countdown, and UpdateTimer clears updateDelegate when it fires, so the flip happens once per
 * enable. Null entries in either array are skipped.
 */
using UnityEngine;

public class OnEnableWait : MonoBehaviour
{	
	public float waitTimer = 5f;
    protected float timer = 0f;

    public GameObject[] enableOnTimer;
    public GameObject[] disableOnTimer;

    protected GlobalConsts.DelegateVoid updateDelegate;

    void OnEnable()
    {
        foreach (GameObject go in enableOnTimer)
        {
            if (go != null)
            {
                go.SetActive(false);
            }
        }

        foreach (GameObject go in disableOnTimer)
        {
            if (go != null)
            {
                go.SetActive(true);
            }
        }

        timer = waitTimer;
        updateDelegate = UpdateTimer;
    }

	void Start()
	{
		
	}

	void Update()
	{
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    protected void UpdateTimer()
    {
        // Example: with waitTimer 5 at 60 fps, about 300 frames pass before the flip.
        timer -= Time.deltaTime;

        if (timer <= 0)
        {
            updateDelegate = null;

            foreach (GameObject go in enableOnTimer)
            {
                if (go != null)
                {
                    go.SetActive(true);
                }
            }

            foreach (GameObject go in disableOnTimer)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
        }
    }
}
