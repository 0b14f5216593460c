/*
 * Keeps inactive instances of prefabs for reuse instead of instantiating and destroying them each
 * time. The last instance to run Awake becomes the static pool behind the S_ helpers, which fall
 * back to plain Instantiate and Destroy when no pool exists. prefabPool maps each prefab to its
 * idle instances, and inUseDict maps each handed-out instance to that same list, so a return needs
 * only the instance. Start can pre-fill lists from prePoolObjects through a coroutine that creates
 * one instance per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ObjectPooling : MonoBehaviour
{
    protected static ObjectPooling objPooling;
    /// <summary>
    /// Keyed by the prefab object passed to GetObjFromPool; each value holds idle instances ready
    /// for reuse.
    /// </summary>
    public Dictionary<GameObject, List<GameObject>> prefabPool;
    /// <summary>
    /// Incremented when GetObjFromPool first sees a prefab and once for each prePoolObjects entry.
    /// </summary>
    public int poolTypes = 0;
    [System.Serializable]
    public class PrePool
    {
        public GameObject prefab;
        public List<GameObject> list;
        /// <summary>
        /// How many inactive instances AsyncGeneratePool creates for this prefab.
        /// </summary>
        public int number = 3;
    }
    public PrePool[] prePoolObjects;

    /// <summary>
    /// Maps each instance to its prefab's idle list. An entry exists only while the instance is
    /// checked out.
    /// </summary>
    protected Dictionary<GameObject, List<GameObject>> inUseDict;

	public static GameObject S_GetObjFromPool(GameObject prefab, bool followParent = false)
	{
        if (objPooling == null)
        {
            GameObject obj = Instantiate(prefab) as GameObject;

            if (followParent)
            {
                obj.transform.SetParent(prefab.transform.parent);
            }

            return obj;
        }

		return objPooling.GetObjFromPool(prefab, followParent);
	}

	/// <summary>
	/// Null input is ignored. With no pool, the object is destroyed rather than kept.
	/// </summary>
	public static void S_ReturnObjToPool(GameObject go, bool checkHasList = false, bool setParent = true)
    {
        if (go == null)
        {
            return;
        }

        if (objPooling == null)
        {
            Destroy(go);
            return;
        }

        objPooling.ReturnObjToPool(go, checkHasList, setParent);
    }

    public void ReturnObjToPool(GameObject go, bool checkHasList = false, bool setParent = true)
    {
        List<GameObject> ls = null;
        // An object missing from inUseDict is searched for in the idle lists. If found, it is
        // treated as a repeat return; otherwise it was never pooled and is destroyed.
        if (inUseDict == null || !inUseDict.TryGetValue(go, out ls))
        {
            if (prefabPool != null)
            {
                foreach (KeyValuePair<GameObject, List<GameObject>> kvp in prefabPool)
                {
                    if (kvp.Value != null && kvp.Value.Contains(go))
                    {
                        ls = kvp.Value;
                        break;
                    }
                }
            }

            if (ls == null)
            {
                Destroy(go);
                return;
            } else {
                Debug.LogWarning("Can't find in inUseDict " + go);
            }
        }

        inUseDict.Remove(go);

        // Keeps the same instance from being in the list twice, which would hand it to two
        // callers.
        if (!ls.Contains(go))
        {
            ls.Add(go);
        } else {
            Debug.LogWarning("Contain duplicate inactive go " + go);
        }

        go.SetActive(false);
        // Idle instances are parked at (-500,-500,-500), the same spot AsyncGeneratePool uses, and
        // optionally placed under the pool object.
        go.transform.position = new Vector3(-500, -500, -500);
        if (setParent)
        {
            go.transform.SetParent(gameObject.transform, true);
        }
    }

	public GameObject GetObjFromPool(GameObject prefab, bool followParent = false)
	{
        if (prefab == null)
        {
            return null;
        }

        if (inUseDict == null)
        {
            inUseDict = new Dictionary<GameObject, List<GameObject>>();
        }

        if (prefabPool == null)
        {
            prefabPool = new Dictionary<GameObject, List<GameObject>>();
        }

        GameObject go = null;
        List<GameObject> ls = null;
        // Three cases follow: an unknown prefab, an idle instance available, or an empty list.
        prefabPool.TryGetValue(prefab, out ls);

        // On the first request for a prefab, its list starts empty and a new instance is returned;
        // that instance joins the list when it is given back.
        if (ls == null)
        {
            ls = new List<GameObject>();

            go = Instantiate(prefab) as GameObject;
            prefabPool.Add(prefab, ls);
            poolTypes++;

            if (followParent)
            {
                go.transform.SetParent(prefab.transform.parent, true);
            }

            inUseDict.Add(go, ls);
            return go;
        } else {
            if (ls.Count > 0)
            {
                // Takes from the front while returns append at the back, so the longest-idle
                // instance is reused first.
                go = ls[0];
                if (Debug.isDebugBuild && go.activeSelf)
                {
                    Debug.LogWarning("OBJECT IS ACTIVE!!!");
                }
                ls.RemoveAt(0); 

                go.SetActive(true);
                // Resets scale to the prefab's, so scale changes made while the instance was in
                // use do not carry over.
                go.transform.localScale = prefab.transform.localScale;

                if (followParent)
                {
                    go.transform.SetParent(prefab.transform.parent);
                } else {
                    // Without followParent, the instance leaves the pool object and moves to the
                    // scene root.
                    go.transform.SetParent(null);
                }

                inUseDict.Add(go, ls);
                return go;
            } else {
                // Empty list: a fresh instance is made and registered as in use, so the pool grows
                // to the largest number checked out at once.
                if (go == null)
                {
                    go = Instantiate(prefab) as GameObject;
                    inUseDict.Add(go, ls);
                    go.SetActive(true);
                }

                if (followParent)
                {
                    go.transform.SetParent(prefab.transform.parent);
                }

                return go;
            }
        }
    }

    void OnDestroy()
    {
        if (objPooling == this)
        {
            objPooling = null;
        }
    }

	/// <summary>
	/// A later instance replaces an earlier one as the static pool, and prefabPool starts empty on
	/// each Awake.
	/// </summary>
	void Awake()
	{
        objPooling = this;
        prefabPool = new Dictionary<GameObject, List<GameObject>>();
    }

    void Start()
    {
        if (prePoolObjects != null && prePoolObjects.Length > 0)
        {
            StartCoroutine(AsyncGeneratePool());
        }
    }

    /// <summary>
    /// Example: a PrePool with number 3 adds three inactive instances over three frames. If
    /// GetObjFromPool already made a list for that prefab, the new instances join that list.
    /// </summary>
    protected IEnumerator AsyncGeneratePool()
    {
        if (prefabPool == null)
        {
            prefabPool = new Dictionary<GameObject, List<GameObject>>();
        }

        if (prePoolObjects != null)
        {
            Vector3 pos = new Vector3(-500, -500, -500);
            for (int i = 0; i < prePoolObjects.Length; ++i)
            {
                List<GameObject> ls = new List<GameObject>();
                GameObject prefab = prePoolObjects[i].prefab;

                int count = prePoolObjects[i].number;
                while (count > 0)
                {
                    --count;

                    GameObject go = Instantiate(prefab, pos, Quaternion.identity) as GameObject;
                    go.SetActive(false);
                    go.transform.SetParent(transform);
                    ls.Add(go);
                    yield return null;
                }

                List<GameObject> temp = null;
                prefabPool.TryGetValue(prefab, out temp);
                if (temp != null)
                {
                    temp.AddRange(ls);
                } else {
                    prefabPool.Add(prefab, ls);
                }

                poolTypes++;
            }
        }

        yield return null;
    }
}
