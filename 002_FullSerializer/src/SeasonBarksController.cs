/*
 * Queues season announcements (barks) and plays them one at a time through an animation. The queue
 * and the active controller are static, so AddBark can be called from anywhere, even with no
 * controller alive; queued barks wait until a controller's Start calls CheckDoBark. Animation end
 * events drive the cycle: event 1 fills the panel for the current bark, and event 0 marks it done
 * and starts the next.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeasonBarksController : MonoBehaviour
{
    public class SeasonBark
    {
        public enum TYPE
        {
            NEWRIVAL,
            NEWNUMBER1,
            SEASONALMOST,
            SEASONFINISHED,
        }
        public TYPE type;
        public string msg = string.Empty;
        public int  val;

        public SeasonBark() { ;}
        public SeasonBark(TYPE t, string m, int v)
        {
            type = t;
            msg = m;
            val = v;
        }
    }
    public enum STATUS
    {
        READY,
        SHOWING,
    }

    /// <summary>
    /// Shared by all instances and kept across scenes; created lazily by AddBark or Awake.
    /// </summary>
    protected static List<SeasonBark> s_barkQueue = null;
    /// <summary>
    /// The controller that ran Awake most recently; AddBark uses it to start a bark at once.
    /// </summary>
    protected static SeasonBarksController  s_seasonBarksController = null;

    public AnimEventController  mainAnim;
    public SeasonBarkPanel      newRival;
    public SeasonBarkPanel      newNumber1;
    public SeasonBarkPanel      seasonAlmostDone;
    public SeasonBarkPanel      seasonDone;

    public TouchscriptButton    tsb;

    /// <summary>
    /// True from dequeue until the animation's event 0; stops a second bark from starting over the
    /// first.
    /// </summary>
    protected bool              barking = false;
    protected SeasonBark        currBark = null;


    public static void AddBark(SeasonBark.TYPE type, string msg = "", int val = 0)
    {
        if (s_barkQueue == null) s_barkQueue = new List<SeasonBark>();

        SeasonBark b = new SeasonBark(type, msg, val);
        s_barkQueue.Add(b);


        if (s_seasonBarksController != null)
        {
            s_seasonBarksController.CheckDoBark();
        }
    }
    public void OnTapBark()
    {
        LevelSelectController.S_GotoLevel(2);
    }

    void OnDestroy()
    {
        // Clears the static only if it still points here, so a newer controller is kept.
        if (s_seasonBarksController == this)
            s_seasonBarksController = null;
    }
    void Awake()
    {
        if (s_barkQueue == null) s_barkQueue = new List<SeasonBark>();

        s_seasonBarksController = this;
    }

	// Use this for initialization
	void Start ()
    {
        if (tsb != null) tsb.AddOnTap(OnTapBark);

        if (mainAnim != null)
        {
            mainAnim.AddOnEndCB(OnAnimEvent);
        }

        CheckDoBark();
	    
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}



    protected void CheckDoBark()
    {
        // Barks play first in, first out: index 0 is removed and the start animation is triggered.
        if (barking == true || s_barkQueue == null || s_barkQueue.Count == 0) return;

        currBark = s_barkQueue[0];
        s_barkQueue.RemoveAt(0);
        mainAnim.TriggerStart();
        barking = true;
    }
    protected void OnDoneBark()
    {
        currBark = null;
        barking = false;
        CheckDoBark();
    }
    protected void OnAnimEvent(int param)
    {
        //We got out events from Animate
        switch(param)
        {
            case 0: //AnimController reset
            {
               OnDoneBark(); 
            }
            break;
            case 1: //AnimController start
            {
                OnStartBark();
            }
            break;
            default: break;
        }

    }
    protected void OnStartBark()
    {
        // Ignores an event 1 that arrives when no bark has been taken from the queue.
        if (currBark == null) return;
        // Each type sets up its own panel with the bark's message and value and hides the other
        // three, so only one panel is visible.
        switch (currBark.type)
        {
            case SeasonBark.TYPE.NEWNUMBER1:
                {
                    newNumber1.Init(currBark.msg, currBark.val);
                    newRival.HidePanel();
                    seasonAlmostDone.HidePanel();
                    seasonDone.HidePanel();
                }
                break;
            case SeasonBark.TYPE.NEWRIVAL:
                {
                    newRival.Init(currBark.msg, currBark.val);
                    newNumber1.HidePanel();
                    seasonAlmostDone.HidePanel();
                    seasonDone.HidePanel();
                }
                break;
            case SeasonBark.TYPE.SEASONALMOST:
                {
                    seasonAlmostDone.Init(currBark.msg, currBark.val);
                    newRival.HidePanel();
                    newNumber1.HidePanel();
                    seasonDone.HidePanel();
                }
                break;
            case SeasonBark.TYPE.SEASONFINISHED:
                {
                    seasonDone.Init(currBark.msg, currBark.val);
                    newRival.HidePanel();
                    newNumber1.HidePanel();
                    seasonAlmostDone.HidePanel();
                }
                break;
        }
    }
}
