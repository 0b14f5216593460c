/*
 * Holds a single inspector-assigned Transform reference and has no behaviour of its own.
 */
using UnityEngine;

public class ReferenceTransform : MonoBehaviour
{
    public Transform reference;
}
