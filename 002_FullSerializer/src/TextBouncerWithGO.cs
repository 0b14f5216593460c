/*
 * TextBouncer variant that adds one GameObject reference, addGO.
 */
using UnityEngine;

public class TextBouncerWithGO : TextBouncer {

    public GameObject addGO;

}
