/*
 * Drives the horizontally scrolling main menu, where each panel sits levelWidth apart under
 * lerpTarget. Touch pans, flicks and releases from PlayerTouchController move targetPos, and
 * Update eases lerpTarget toward it each frame. GoToLevel is the single place that changes the
 * current panel: it activates nearby panels, updates the page pips and the context menu, notifies
 * the outgoing and incoming LevelSelectPanel, and logs analytics. Panels are loaded over several
 * frames by AsycnLoadLevels. Other scripts reach the one live instance through the static lsc
 * field and the static wrappers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// for navigating the 'main' menu. there is a scrollable content area split into panels
public class LevelSelectController : MonoBehaviour
{
	public static bool showFeedbackPrompt = false;
	public static bool hasShownPrompt = false;
	
	/// <summary>
	/// The most recently awakened controller; OnDestroy clears it only if it still points to this
	/// instance.
	/// </summary>
	public static LevelSelectController lsc;
	
	bool settled = true;
	
	public PlayerTouchController ptc;

	public CotSContextMenu contextMenu;
	
	public Transform lerpTarget;

	public float lerpSpeed = 10f;
	public float minLerpSpeed = 2f;
	public float levelWidth = 4.26f;
	public float scrollChangeWidthFraction = .3f;
	
	public float maxPipInterval = .8f;
	
	Vector3 targetPos;
	/// <summary>
	/// Accumulated drag distance since the last release, scaled by panSensitivity. A non-zero value
	/// means a drag is in progress, which blocks CanInput and settling.
	/// </summary>
	float currXOffset = 0f;
	
	public float panSensitivity = 1f;
	
	int currLevelIdx = 0;
	
	public GameObject[] levelSelectionPrefabs;
	
	public GameObject[] loadedLevels;
	
	public int startAtPanel = 0;

	float waitInputTimer = 1f;
	bool canInput = true;
	
	public GameObject pipPos,pipPrefab;
	List<SpriteRenderer> pips;
	
	bool allLoaded = false;
	bool lockScrolling = false;
	
	void OnDestroy()
	{
		if(lsc == this)
			lsc = null;
	}
	
	void Awake()
	{		
		lsc = this;
		
		if(lerpTarget == null)
			lerpTarget = transform;
	}
	
	
	void Start()
	{
		// The touch delegates are registered before panel loading starts. canInput is cleared in
		// the coroutine, but pans are still accepted while loading.
		ptc.AddReleaseDelegate(OnRelease);
		ptc.AddPanDelegate(OnPan);
		ptc.AddFlickDelegate(OnFlickHorizontal);
		
		StartCoroutine(AsycnLoadLevels());
		
		float initTime = PlayerPrefs.GetFloat("calibratedInhaleTime", 2.5f);
		BreathingCalculator.SetCalibratedTime(initTime);

        if (contextMenu != null)
        {
            contextMenu.AddOnContextBtn(ContextMenuCB);
            contextMenu.AddOnLeftBtn(CMLeftBtn);
            contextMenu.AddOnRightBtn(CMRightBtn);
        }
	}
	
	void Update()
	{
		UpdateMovement();
		
		UpdateWaitInputTimer();
		
		// flicking stays true only for the rest of the frame in which GoToLevel ran, so a release
		// or second flick in that frame is ignored.
		flicking = false;
	}
	
	void UpdateMovement()
	{
		if(lerpTarget.position == targetPos)
		{
			DoSettled(true);
			return;
		}
			
		
		Vector3 newPos = Vector3.Lerp(lerpTarget.position, targetPos, lerpSpeed*Time.deltaTime);
		
		// Lerp slows sharply near the target. Once a step would be shorter than minLerpSpeed units
		// per second, a constant-speed MoveTowards is used instead, so the position reaches
		// targetPos exactly and the equality check above can settle.
		if(Vector3.Distance(newPos, lerpTarget.position) < 
		   minLerpSpeed*Time.deltaTime)
		{
			newPos = Vector3.MoveTowards(lerpTarget.position, targetPos,minLerpSpeed*Time.deltaTime);
		}
		
		lerpTarget.position = newPos;
		
		DoSettled(false);
	}
	
	protected void CMLeftBtn()
	{
		GoToLevel(currLevelIdx - 1);
	}
	
	protected void CMRightBtn()
	{
		GoToLevel(currLevelIdx + 1);
	}
	
	protected void ContextMenuCB(int page)
	{
		GoToLevel(page, true);
	}

    protected string currentMainPanel;
    protected LevelSelectPanel currLevelSelectPanel;

	/// <summary>
	/// Each static helper returns without effect when no controller instance exists.
	/// </summary>
	public static void S_GotoLevel(int idx)
	{
		if(lsc == null)
			return;
		
		lsc.GoToLevel(idx);
	}

    public static void AnalyticsOpenSubMenu(string submenu)
    {
        if (lsc == null)
            return;

        GameAnalyticsInterface.OnMenuPanel(lsc.currentMainPanel, submenu);
        TrialManagerAnalyticsInterface.OnMenuPanel(lsc.currentMainPanel, submenu);
    }

    public static void AnalyticsReturnToMainPanel()
    {
        if (lsc == null)
            return;

        GameAnalyticsInterface.OnMenuPanel(lsc.currentMainPanel, string.Empty);
        TrialManagerAnalyticsInterface.OnMenuPanel(lsc.currentMainPanel, string.Empty);
    }
	
	public static void SetCanInput(bool val)
	{
		if(lsc == null)
			return;
		
		lsc.canInput = val;
	}
	
	public static void AddOnContextBackButton(GlobalConsts.DelegateVoid del)
	{
		if(lsc == null || lsc.contextMenu == null)
			return;
		
		lsc.contextMenu.AddOnBackBtn(del);
	}
	
	public static void RemoveOnContextBackButton(GlobalConsts.DelegateVoid del)
	{
		if(lsc == null || lsc.contextMenu == null)
			return;
		
		lsc.contextMenu.RemoveOnBackBtn(del);
	}
	
	public static void ShowContextMenu(bool val)
	{
		if(lsc == null || lsc.contextMenu == null)
			return;
		
		lsc.contextMenu.ShowMenu(val);
	}
	
	public static void ShowContextBackButton(bool val)
	{
		if(lsc == null || lsc.contextMenu == null)
			return;
		
		lsc.contextMenu.ShowBackButton(val);
	}
	
	//stop scrolling panels left and right
	public static void LockScrolling(bool val)
	{
		if(lsc == null)
			return;
		
		if(Debug.isDebugBuild)
			Debug.Log("Lock scrolling " + val);
		
		lsc.lockScrolling = val;
	}
	
	public static void DoneFeedback()
	{
		if(lsc == null)
			return;
		
		lsc.ConsolidateLevels();
	}
	
	/// <summary>
	/// Returns true when there is no controller at all, and false during a page-change frame or
	/// while a drag offset is pending.
	/// </summary>
	public static bool CanInput()
	{
		if(lsc == null)
			return true;
		
		if(lsc.flicking)
			return false;
		
		if(lsc.currXOffset != 0)
			return false;
		
		return lsc.canInput;
	}
	
	public static void S_OnPan(Vector3 delta)
	{
		if(lsc == null)
			return;
		
		lsc.OnPanDelta(delta);
	}
	
	public static void S_OnRelease()
	{
		if(lsc == null)
			return;
		
		lsc.OnRelease();
	}
	
	bool flicking = false;
	bool tapAndPlay = false;
	public void OnFlickHorizontal()
	{
		if(flicking)
			return;
		
		currXOffset = 0;
		
		if(ptc.FlickScreenDelta().x < 0)
		{
			GoToLevel(currLevelIdx + 1);
		}
		else
		{
			GoToLevel(currLevelIdx - 1);
		}
	}


	/// <summary>
	/// The panel follows the raw finger delta, while currXOffset tracks the scaled total used by
	/// OnRelease. Dragging right on the first panel or left on the last resets the offset and does
	/// not move the panel.
	/// </summary>
	protected void OnPanDelta(Vector3 delta)
	{
		if(lockScrolling)
			return;

		currXOffset += delta.x*panSensitivity;
		
		if(currXOffset > 0 && currLevelIdx == 0)
		{
			currXOffset = 0;
		}
		else if(currXOffset < 0 && currLevelIdx >= loadedLevels.Length - 1)
		{
			currXOffset = 0;
		}
		else
		{
			targetPos.x += delta.x;	
		}
	}
	
	void OnPan()
	{
		OnPanDelta(ptc.WorldDeltaPos());
	}
	
	void OnRelease()
	{
		if(flicking)
			return;
		
		// With the defaults, the threshold is 4.26 × 0.3 = 1.278 units. A drag past it changes the
		// page; a shorter drag snaps back to the current panel's position.
		if(currXOffset < -levelWidth*scrollChangeWidthFraction)
		{
			GoToLevel(currLevelIdx + 1);
		}
		else if(currXOffset > levelWidth*scrollChangeWidthFraction)
		{
			GoToLevel(currLevelIdx - 1);
		}
		else
		{
			targetPos.x = -currLevelIdx*levelWidth;
		}
		
		currXOffset = 0;
	}
	
	/// <summary>
	/// Every page change, including a snap from the context menu, goes through here. The
	/// lockScrolling check only blocks calls with doScrolling set, so the immediate jumps made
	/// during loading still happen.
	/// </summary>
	protected void GoToLevel(int level, bool doScrolling = true)
	{
		if(doScrolling && lockScrolling)
			return;
		
		if(level < 0 || level >= loadedLevels.Length)
			return;
		
		if(currLevelSelectPanel != null)
        {
			currLevelSelectPanel.ScrolledOut();
        }
		
		flicking = true;
		
		int lastLevel = currLevelIdx;
		currLevelIdx = level;
		
		targetPos.x = -currLevelIdx*levelWidth;
		
		int p1 = 0;
		int p2 = 0;
		
		
		// Keeps active the panels between the old and new index plus one on each side. Moving from
		// 2 to 5 gives p1 = 1 and p2 = 6, so panels 1 to 6 stay on and the panels scrolled past
		// remain visible while the view moves.
		if(lastLevel > currLevelIdx)
		{
			p1 = currLevelIdx - 1;
			p2 = lastLevel + 1;
		}
		else
		{
			p1 = lastLevel - 1;
			p2 = currLevelIdx + 1;
		}
		
		for(int ii = 0; ii < loadedLevels.Length; ii++)
		{
			if(ii >= p1 && ii <= p2 && loadedLevels[ii] != null)
			{
				loadedLevels[ii].SetActive(true);	
			}
			else if(loadedLevels[ii] != null)
			{
				loadedLevels[ii].SetActive(false);
			}
		}
		
		// Without scrolling, the view jumps straight to the target instead of easing there.
		if(!doScrolling)
		{
			lerpTarget.position = targetPos;
			DoSettled(false);
		}
		
		if(pips != null)
		{
			Color c;
			for(int ii = 0; ii < pips.Count; ii++)
			{
				c = pips[ii].color;
				
				// The current page's pip is fully opaque; every other pip is drawn at half alpha.
				if(ii != currLevelIdx)
					c.a = 0.5f;
				else
					c.a = 1f;
				
				pips[ii].color = c;
			}
		}
		
		if(contextMenu != null)
		{
			contextMenu.ShowPage(level);
		}

        currentMainPanel = loadedLevels[level].name;
        currLevelSelectPanel = loadedLevels[level].GetComponent<LevelSelectPanel>();
        if (currLevelSelectPanel != null)
            currLevelSelectPanel.ScrolledIn();

        if (Debug.isDebugBuild)
            Debug.Log("Current main panel " + currentMainPanel);

        GameAnalyticsInterface.OnMenuPanel(lsc.currentMainPanel, string.Empty);
        TrialManagerAnalyticsInterface.OnMenuPanel(lsc.currentMainPanel, string.Empty);
	}
	
	/// <summary>
	/// Settling to true is refused while a drag offset is pending; repeated calls with the same
	/// value return early.
	/// </summary>
	void DoSettled(bool val)
	{
		if(settled == val)
			return;
		
		if(val && currXOffset != 0)
			return;
		
		settled = val;
	}
	
	/// <summary>
	/// Panels already placed in loadedLevels are re-parented and laid out first, in order, with
	/// nulls dropped. Prefabs are then instantiated one per frame and appended after them. Input is
	/// off until every panel exists.
	/// </summary>
	IEnumerator<YieldInstruction> AsycnLoadLevels()
	{
		canInput = false;
		List<GameObject> loadList = new List<GameObject>(levelSelectionPrefabs);
		List<GameObject> newLoadedPanels = new List<GameObject>();
		int panelsCount = 0;
		
		GameObject go;
		Vector3 pos;
		
		for(int ii = 0; ii < loadedLevels.Length; ii++)
		{
			if(loadedLevels[ii] != null)
			{
				go = loadedLevels[ii];
				newLoadedPanels.Add(go);
				
				go.transform.parent = lerpTarget;
				
				pos = go.transform.localPosition;
				pos.x = panelsCount*levelWidth;
				pos.y = 0f;
				
				go.transform.localPosition = pos;
				
				
				panelsCount++;
			}
		}
		
		bool goToPanelOnDone = true;
		// If the start panel is among the pre-placed panels, the view jumps there at once;
		// otherwise the jump waits until all prefabs are loaded.
		if(panelsCount > startAtPanel)
		{
			GoToLevel(startAtPanel,false);
			goToPanelOnDone = false;
		}

        yield return null;
		
        for (int ii = 0; ii < loadList.Count; ii++ )
		{
			go = Instantiate(loadList[ii]) as GameObject;
            newLoadedPanels.Add(go);

            go.transform.parent = lerpTarget;

            pos = go.transform.localPosition;
            pos.x = panelsCount * levelWidth;
            pos.y = 0f;

            go.transform.localPosition = pos;

            panelsCount++;
            yield return null;
		}
		
		loadedLevels = newLoadedPanels.ToArray();
		
		
		allLoaded = true;
		
		InitPips();
		
		if(goToPanelOnDone)
			GoToLevel(startAtPanel,false);
		
		canInput = true;
		
		yield return null;
	}
	
	/// <summary>
	/// Lays the panels out again at consecutive slots of levelWidth and trims pips beyond the panel
	/// count. It then re-selects the current panel with scrolling, which is skipped if scrolling is
	/// locked.
	/// </summary>
	protected void ConsolidateLevels()
	{

		if(loadedLevels == null)
			return;
		
		Vector3 pos;
		List<GameObject> fix = new List<GameObject>();
		int indx = 0;
		foreach(GameObject l in loadedLevels)
		{
			fix.Add(l);
			
			pos = l.transform.localPosition;
			pos.x = indx*levelWidth;
			pos.y = 0f;
			l.transform.localPosition = pos;
			
			indx++;
		}
		
		loadedLevels = fix.ToArray();
		
		
		if(currLevelIdx >= fix.Count)
			currLevelIdx--;
		
		DoSettled(false);
		
		if(pips != null)
		{
			//get rid of unused pips
			while(pips.Count > loadedLevels.Length)
			{
				Destroy(pips[pips.Count - 1]);
				pips.RemoveAt(pips.Count - 1);
			}
		}
		
		GoToLevel(currLevelIdx);
	}
	
	protected void InitPips()
	{
		if(pips == null)
			pips = new List<SpriteRenderer>();
		
		if(pipPrefab == null)
			return;
		
		if(pipPos == null)
			pipPos = this.gameObject;
		
		int count = loadedLevels.Length;
		// Spacing is 9 divided by the panel count, but never below maxPipInterval. Six panels give
		// 1.5 and fifteen give 0.8. The row is centred on world x 0: six pips at 1.5 run from
		// -3.75 to 3.75.
		float pipInterval = Mathf.Max(9f/count, maxPipInterval);
		
		float pip1pos = 0;
		
		
		pip1pos = -pipInterval*(count - 1)*0.5f;
		
		GameObject instPip;
		Vector3 pos = pipPos.transform.position;
		
		for(int ii = 0; ii < count; ii++)
		{
			pos.x = pip1pos + (ii)*pipInterval;
			instPip = Instantiate(pipPrefab, pos, pipPrefab.transform.rotation) as GameObject;
			
			pips.Add(instPip.GetComponent<SpriteRenderer>());
			
			instPip.transform.parent = pipPos.transform;
		}
	}
	
	/// <summary>
	/// Counts waitInputTimer down only after all panels have loaded, and stops once it reaches
	/// zero.
	/// </summary>
	void UpdateWaitInputTimer()
	{
		if(!allLoaded)
			return;
		
		if(waitInputTimer <= 0)
			return;
		
		waitInputTimer -= Time.deltaTime;
		
		if(waitInputTimer <= 0)
		{
			if(tapAndPlay)
			{
			}
		}
	}
}
