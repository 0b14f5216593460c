using UnityEngine;
using UnityEngine.UI;

public class IDText : MonoBehaviour
{

    protected Text idText;

    void Start()
    {
        idText = GetComponent<Text>();
        // The ID is read once at Start and does not update afterwards.
        idText.text = "ID: " + CachedDataLogging.GetID();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
