/*
 * Lazily supplies one shared component of type T. Instance reuses the cached one, else finds one
 * in the scene, else creates a GameObject named after T that carries a new T.
 */
using UnityEngine;


public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				FindExistingInstance();
			}
			if (instance == null)
			{
				CreateNewInstance();
			}
			return instance;
		}
	}

	private static void FindExistingInstance()
	{
		instance = FindObjectOfType(typeof(T)) as T;
	}

	private static void CreateNewInstance()
	{
		GameObject obj = new GameObject(typeof(T).Name);

		instance = obj.AddComponent<T>();
	}
}
