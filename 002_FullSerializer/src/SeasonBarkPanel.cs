/*
 * Base for bark panels: Init shows the panel and sets its message, subclasses override Init to add
 * content driven by the value, and HidePanel hides it.
 */
using UnityEngine;

public class SeasonBarkPanel : MonoBehaviour
{
    public GameObject       mainGO;
    public TextBouncer      textMsg;

    public void HidePanel()
    {
        if (mainGO != null)
        {
            mainGO.SetActive(false);
        }
    }

    public virtual void Init(string msg, int val)
    {
        if (mainGO != null) mainGO.SetActive(true);
        if (textMsg != null)
        {
            textMsg.text = msg;
        }
    }

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
