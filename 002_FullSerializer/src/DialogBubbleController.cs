/*
 * Shows a dialog bubble: ShowText sets the text, fades the bubble in and can arm an auto fade-out
 * timer that Update counts down. When the caller waits for the bubble animation and hasAnimEvent
 * is set, the text is held in stringBuffer until the animation's end event delivers it through
 * OnStartBubbleEvent. isShowing tracks whether the bubble is faded in, and onSettingText fires
 * whenever text actually lands.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogBubbleController : MonoBehaviour 
{
    public Text text;
    public TextBouncer textBouncer;
    public FadeMeInOut[] fmios;
    public AnimatorTriggerer animBubble;
    public FadeMeInOut tapNextFMIO;
    public GameObject tapNextGO;
    public GameObject[] showGO;
    public bool hasAnimEvent = false;
    public float fadeOutTimerOffset;

    protected bool waitAnim = false;
    protected string stringBuffer = string.Empty;
    protected bool isShowing = false; 

    public GlobalConsts.DelegateVoid onSettingText = null; 

    public void SetTapFMIO(bool val)
    {
        if(tapNextGO != null)
        {
            tapNextGO.SetActive(val); 
        }


        if(tapNextFMIO == null)
            return; 
        
        // Fades only when the state differs, so repeated calls do not restart a running fade.
        if(val && !tapNextFMIO.GetIsIn())
        {
            tapNextFMIO.FadeIn(0.2f); 
        }
        else if(!val && tapNextFMIO.GetIsIn())
        {
            tapNextFMIO.FadeOut(0.2f, true); 
        }
    }

    protected float fadeOutTimer = 0f; 

    public void ShowText(string val, bool waitBubAnim = true, float fadeOutTimer = 0f)
    {
        gameObject.SetActive(true); 
        waitAnim = waitBubAnim; 

        // Text is set at once unless the caller waits and an animation event will also deliver it
        // later.
        if(!waitAnim || !hasAnimEvent)
        {
            if(text != null)
            {
                text.text = val; 
            }
            if(textBouncer != null)
            {
                textBouncer.text = val; 
            }
            if(onSettingText != null)
            {
                onSettingText(); 
            }
        }
        else
        {
            stringBuffer = val; 
        }

        // A bubble that is already showing only replays its start animation and skips the fade-in.
        if(isShowing && waitBubAnim && animBubble != null)
        {
            animBubble.TriggerStart(); 
        }
        else
        {            
            if(waitBubAnim && animBubble != null)
            {
                animBubble.TriggerStart(); 
            }            

            FadeIn(); 
        }

        if(showGO != null)
        {
            foreach(GameObject go in showGO)
            {
                if(go != null)
                {
                    if(!go.activeSelf)
                    {
                        go.SetActive(true); 
                    }
                }
            }
        }
		// A positive timer arms auto fade-out after the timer plus the offset; for example, 3 and
		// 0.5 fade out 3.5 seconds later. Zero or less disables it.
		if (fadeOutTimer > 0)
		{
			this.fadeOutTimer = fadeOutTimer + fadeOutTimerOffset;
		}
		else
		{
			this.fadeOutTimer = 0f; 
		}

        if(Debug.isDebugBuild)
        {
            Debug.Log( val ); 
        }
    }

    public void FadeOut(float val = 0.2f)
    {
        // With no fade targets, the method returns before the bubble flag, tap prompt, shown
        // objects or isShowing are touched.
        if(fmios == null)
            return; 

        foreach(FadeMeInOut fmio in fmios)
        {
            fmio.FadeOut(val, true); 
        }

        if(animBubble != null)
        {
            animBubble.BoolPlayFalse(string.Empty); 
        }

        SetTapFMIO(false); 

        isShowing = false; 

        if(showGO != null)
        {
            foreach(GameObject go in showGO)
            {
                if(go != null)
                {
                    go.SetActive(false); 
                }
            }
        }
    }

    public void FadeIn(float val = 0.5f)
    {
        if(fmios == null)
            return; 
        
        foreach(FadeMeInOut fmio in fmios)
        {
            if(!fmio.GetIsIn())
            {
                fmio.FadeIn(val); 
            }
        }

        if(animBubble != null)
        {
            animBubble.BoolPlayTrue(string.Empty); 
        }

        isShowing = true; 
    }

    protected void OnEnable()
    {
        // Re-enabling while showing sets the bubble's play flag again.
        if(isShowing && animBubble != null)
        {
            animBubble.BoolPlayTrue(string.Empty); 
        }
    }

	// Use this for initialization
	void Start () 
    {
		// hasAnimEvent requires animBubble to be assigned, since its component is fetched without
		// a null check.
		if(hasAnimEvent)
		{
	        AnimEventController aec = animBubble.GetComponent<AnimEventController>(); 
	        if(aec != null)
	        {
	            aec.AddOnEndCB(OnStartBubbleEvent); 
	        }
		}
	}
	
	// Update is called once per frame
	void Update () 
    {
		UpdateDoFadeOutTimer(); 
	}

    protected void OnStartBubbleEvent()
    {
		// Ignores end events when no text is buffered, so later bubble animations do not overwrite
		// the text with an empty buffer.
		if(!waitAnim)
        	return; 

        waitAnim = false; 

        if(text != null)
        {
            text.text = stringBuffer;
        }
        if(textBouncer != null)
        {
            textBouncer.text = stringBuffer; 
        }

        stringBuffer = string.Empty;

        if(onSettingText != null)
        {
            onSettingText(); 
        }
    }

	protected void UpdateDoFadeOutTimer()
	{
		// Counting down only while positive means a timer of zero stays idle.
		if(fadeOutTimer <= 0f)
			return; 

		fadeOutTimer -= Time.deltaTime; 
		if(fadeOutTimer <= 0f)
		{
			FadeOut(); 
		}
	}

}
