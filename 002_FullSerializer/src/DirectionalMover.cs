/*
 * Moves an object along a fixed direction, through its Rigidbody2D velocity if it has one,
 * otherwise by shifting its transform each physics step.
 */
using UnityEngine;

public class DirectionalMover : MonoBehaviour
{
    public Vector3 direction;
    public float speed;
    public bool resetOnEnable;

    protected Rigidbody2D rb2d;
    protected Vector3 oriPos;

	void Awake() {
	    oriPos = transform.localPosition;
	}

	void OnEnable() {
	    if (resetOnEnable) {
	        transform.localPosition = oriPos;
	    }
	}

	// Use this for initialization
	void Start()
    {
        rb2d = GetComponent<Rigidbody2D>();
        if (rb2d != null) {
            // The cast to Vector2 drops z before normalizing.
            rb2d.velocity = ((Vector2)direction).normalized * speed;
        }
    }
	
	// Update is called once per frame
	void Update()
    {
	
	}

    void FixedUpdate() {
        if (rb2d != null) return;

        // Moves speed units per physics step, not per second.
        transform.position += direction.normalized * speed;
    }
}
