/*
 * Empty marker; CotSDeckHitbox reacts only to colliders whose object carries it.
 */
using UnityEngine;

public class CotSDeckHitboxSensor : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }
}
