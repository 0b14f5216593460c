/*
 * Draws a drag-to-target arrow from a card to an end point and hands the chosen targetable on when
 * the player releases. The live instance sits in static tc, and the static helpers forward to it;
 * most of them do nothing when tc is null. Callers set a start card first, which picks the glow
 * type and the main or alt visuals, and then move the end point. Each move calls RePoint, which
 * rebuilds the four-point spline, stretches the cursor and aims the hitbox. Each frame UpdateBoxes
 * lays pooled boxes along the spline, while hitbox triggers push and pop targetables, and only the
 * last one glows and gets chosen.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class TargettingCursor : MonoBehaviour
{
    /// <summary>
    /// Static handle to the live instance, set in Awake; OnDestroy clears it only if it still
    /// points at this one.
    /// </summary>
    public static TargettingCursor tc;

    public Camera cameraToUse;  

    public Transform arrow;
    public Transform debugBall;

    public Transform arrowAlt;
    public Transform debugBallAlt;

    public Transform cursor;
    public GameObject boxPrefab;
    public GameObject boxPrefabAlt;

    public Transform cursorHitbox;
    public TargettingCursorHitbox tcHitbox;

    /// <summary>
    /// How many parent steps above the touched object the hitbox handlers climb looking for a
    /// CotSTargetable; 1 checks the object and its direct parent.
    /// </summary>
    public int raycastParentLevel = 1;

    /// <summary>
    /// Distance per second that the boxes slide along the line.
    /// </summary>
    public float boxSpeed = 5;
    /// <summary>
    /// Spacing between boxes along the spline, and also the length at which the scroll offset
    /// wraps.
    /// </summary>
    public float boxDistInterval = 2;
    /// <summary>
    /// Length left bare at the end of the line, so that the boxes stop short of the arrow head.
    /// </summary>
    public float maxDistOffset = 0.88f;
    public float heightIncrease = 1;
    /// <summary>
    /// Fraction of the line length at each end over which box alpha fades.
    /// </summary>
    public float transparentDistFrac = 0.2f;
    public bool doMinimizeCards = true;

    protected MagicSchoolPlayerController mspc;

    //Hangs on to info about how we are dragging
    protected Vector3 startPos = Vector3.zero;
    protected Vector3 endPos = Vector3.zero;
    protected Vector3 currScale = Vector3.one;
    protected CardGOController startCardGO;
    protected CardGOController endCardGO;

    // Must Have 4 points, start, end, and 2 in between that should be offset too, a higher height so it makes a nice spline curve
    protected VectorLine theLine;
    /// <summary>
    /// Holds start, end, and two middle points raised by heightIncrease at 30% and 70% of the way.
    /// </summary>
    protected Vector3[] splinePoints;

    protected bool hasEndPos;
    /// <summary>
    /// Scroll offset of the first box; it wraps by subtracting boxDistInterval once it passes that
    /// value.
    /// </summary>
    protected float boxCurrOffset;
    /// <summary>
    /// Spline length from the last RePoint; zero after Reset, so with a non-negative maxDistOffset
    /// UpdateBoxes places no boxes.
    /// </summary>
    protected float maxArrowDist;

    /// <summary>
    /// Pooled boxes placed last frame, reused by index.
    /// </summary>
    protected List<GameObject> boxes;

    protected GlobalConsts.DelegateVoid updateDelegate;

    protected Transform currArrow;
    protected Transform currDebugBall;
    protected GameObject currBoxPrefab;

    /// <summary>
    /// Stays -1 until SetStart picks 1 or 2, and every SetGlow call passes it, so a glow is turned
    /// off with the same type it was turned on with.
    /// </summary>
    protected int glowType = -1;

    //used to hang onto the cards
    protected List<HitStuff> hitCards;

    /// <summary>
    /// One targetable touched by the hitbox, plus whether it currently glows.
    /// </summary>
    [System.Serializable]
    protected class HitStuff
    {
        public CotSTargetable[] addGlows;
        public CotSTargetable targetable;
        public bool isGlowing;
        public int glowNum = 1;

        /// <summary>
        /// Forwards to the targetable when there is one, but records isGlowing either way.
        /// </summary>
        public void SetGlow(bool val, int type = 0)
        {
            if (targetable != null)
                targetable.SetGlow(val, type);

            isGlowing = val;
        }
    } //end HitStuff

    void OnDestroy()
    {
        if (tc == this)
            tc = null;
    }

    void Awake()
    {
        // The alt fields fall back to the main ones, so SetStart can pick the alt set without null
        // checks.
        if (boxPrefabAlt == null)
            boxPrefabAlt = boxPrefab;

        if (arrowAlt == null)
            arrowAlt = arrow;

        if (debugBallAlt == null)
            debugBallAlt = debugBall;

        tc = this;

        // Reset also creates hitCards, so it has to run before any hitbox event.
        Reset();
    }

	void Start ()
	{
        if (cameraToUse == null)
            cameraToUse = Camera.main;

        if (tcHitbox != null)
        {
            tcHitbox.delGoEnter += OnHitboxEnter;
            tcHitbox.delGoExit += OnHitboxExit;
        }
        
        if (cursor != null)
            currScale = cursor.localScale;

        // Caches the owner of the main player card; its animManager minimizes and restores the
        // cards.
        mspc = MSBoardManager.GetMainPlayerCard().owner;

        //Create VectorLine and spline array
        theLine = new VectorLine("TargetArrow", new List<Vector3>(new Vector3[10]), null, 2.0f, LineType.Continuous);
        // Placeholder points one unit apart ahead of the object, so the spline exists before the
        // first RePoint.
        splinePoints = new Vector3[4];
        for (int i = 0; i < splinePoints.Length; i++)
            splinePoints[i] = transform.position + Vector3.forward * i;
        theLine.MakeSpline(splinePoints);

        boxes = new List<GameObject>();

        // Update calls through this delegate, so the boxes only start moving after Start.
        updateDelegate = UpdateBoxes;
	}

    void Update()
    {
        if (updateDelegate != null)
            updateDelegate();

    } //end Update

    protected void UpdateBoxes()
    {
        if (currBoxPrefab == null)
            return;

        // Example: with boxSpeed 5 and interval 2, a 0.1 s frame takes the offset from 1.8 to 2.8,
        // which wraps to 0.8, so the boxes appear to flow toward the end.
        boxCurrOffset += Time.deltaTime * boxSpeed;

        if (boxCurrOffset > boxDistInterval)
            boxCurrOffset -= boxDistInterval;

        float currOff = boxCurrOffset;
        // Example: a length of 10 and a fraction of 0.2 give transDist 2 and transEnd 8.
        float transDist = maxArrowDist * transparentDistFrac;
        float transEnd = maxArrowDist - transDist;
        MeshRenderer mrend;
        GameObject go;
        int index = 0;
        // Example: with length 10, offset 0.3 and spacing 2, boxes sit at 0.3, 2.3, 4.3, 6.3 and
        // 8.3, all below the limit of 9.12.
        while (currOff < maxArrowDist - maxDistOffset)
        {
            //Get the box currently represented by our index
            if (index >= boxes.Count)
            {
                // Takes boxes from the pool only when this frame needs more than the list already
                // holds.
                go = ObjectPooling.S_GetObjFromPool(currBoxPrefab, false);
                boxes.Add(go);
                go.transform.parent = transform;
            }
            else
                go = boxes[index];

            go.transform.position = theLine.GetPoint3D(currOff);

            // Direction comes from a point 0.001 further along and is skipped when that difference
            // is zero; from 0.99 onward it uses the negated backward difference, which points the
            // same way.
            if (theLine.GetPoint3D(currOff + 0.001f) - go.transform.position != Vector3.zero)
            {
                if (currOff < 0.99f)
                    go.transform.forward = theLine.GetPoint3D(currOff + 0.001f) - go.transform.position;
                else
                    go.transform.forward = -(theLine.GetPoint3D(currOff - 0.001f) - go.transform.position);
            }

            //update iteration vars
            currOff += boxDistInterval;
            // The alpha below is computed from this advanced offset, one spacing past the box
            // itself.
            index++;

            //set alpha
            mrend = go.GetComponentInChildren<MeshRenderer>();
            if (mrend != null)
            {
                float alpha = 1;
                if (currOff < transDist)
                {
                    // Example: with transDist 2, an offset of 1 gives 0.5 in every channel.
                    alpha = currOff / transDist;
                    mrend.material.color = new Color(alpha, alpha, alpha, alpha);
                }
                else if (currOff > transEnd)
                {
                    alpha = (maxArrowDist - currOff) / transDist;
                    mrend.material.color = new Color(alpha, alpha, alpha, alpha);
                }
                else
                    mrend.material.color = Color.white;
            }
        }

        //Destroy the left over boxes.
        for (int i = boxes.Count - 1; i >= index; i--)
        {
            // Boxes beyond the last used index go back to the pool; walking from the end keeps
            // RemoveAt from shifting entries not yet visited.
            ObjectPooling.S_ReturnObjToPool(boxes[i], false, true);
            boxes.RemoveAt(i);
        }

        // Puts the arrow head at the spline end, facing along its last 1%.
        currArrow.transform.position = theLine.GetPoint3D01(1.0f);
        currArrow.transform.forward = currArrow.transform.position - theLine.GetPoint3D01(0.99f);

    } //end UpdateBoxes

    //Make static utility functions so we don't have to worry about supporting multiple targetters
    //Call Reset anytime you deal with attacks over multiple frames and funny stuff could happen
    public static void SetStartEnd(CardGOController startCardGO, Vector3 end)
    {
        // The start has to be set before the end, because SetEndPos flattens the end to startPos
        // height.
        if (tc == null)
            return;

        SetStart(startCardGO);
        tc.SetEndPos(end);
    }

    public static Vector3 GetEndPos()
    {
        if (tc == null)
            return Vector3.zero;
        return tc.endPos;
    }

    public static MagicSchoolPlayerController GetTargetter()
    {
        // Unlike the other helpers, this one does not check tc for null.
        return tc.mspc;
    }

    public static void SetStart(CardGOController cgo)
    {
        if (tc == null)
            return;

        tc.SetStartPos(cgo.transform.position);
        tc.startCardGO = cgo;
        tc.endCardGO = null;

        //Choose glow
        CardBase cb = cgo.GetCard();
        // Prophecy and counter spells glow with type 2; every other card, or no card, uses 1.
        if (cb != null && cb.GetCardType() == CardBase.CARDTYPE.SPELL &&
            (cb.GetSubType() == (int)CardBase.CARDSUBTYPE.PROPH ||
            cb.GetSubType() == (int)CardBase.CARDSUBTYPE.COUNTER))
                tc.glowType = 2;
        else
            tc.glowType = 1;

        // Other spells, equipment and minions use the alt arrow, ball and box prefab; all
        // remaining cases, including a null card, use the main set.
        int useAlt = 0;
        if (cb != null && cb.GetCardType() == CardBase.CARDTYPE.SPELL &&
            cb.GetSubType() != (int)CardBase.CARDSUBTYPE.PROPH &&
            cb.GetSubType() != (int)CardBase.CARDSUBTYPE.COUNTER)
        {
            useAlt = 1;
        }
        if (cb != null && cb.GetCardType() == CardBase.CARDTYPE.EQUIPMENT)
            useAlt = 1;
        if (cb != null && cb.GetCardType() == CardBase.CARDTYPE.MINION)
            useAlt = 1;

        if (useAlt == 0)
        {
            tc.currArrow = tc.arrow;
            tc.currDebugBall = tc.debugBall;
            tc.currBoxPrefab = tc.boxPrefab;
        }
        else
        {
            tc.currArrow = tc.arrowAlt;
            tc.currDebugBall = tc.debugBallAlt;
            tc.currBoxPrefab = tc.boxPrefabAlt;
        }
    }

    public static void ResetCursor()
    {
        if (tc == null)
            return;
        tc.Reset();
    }

    public static CardGOController GetTargettingCard()
    {
        if (tc == null)
            return null;
        return tc.startCardGO;
    }

    public static void S_AddEndPos(Vector3 pos)
    {
        if (tc == null)
            return;
        tc.AddEndPos(pos);
    }

    //Simplified utility functions
    public void Reset()
    {
        if (debugBall != null)
            debugBall.gameObject.SetActive(false);

        arrow.gameObject.SetActive(false);

        if(currArrow != null)
            currArrow.gameObject.SetActive(false);

        if(currDebugBall != null)
            currDebugBall.gameObject.SetActive(false);

        // Restores the main set until the next SetStart chooses again.
        currArrow = arrow;
        currDebugBall = debugBall;

        startCardGO = null;
        cursor.gameObject.SetActive(false);
        maxArrowDist = 0;

        hasEndPos = false;

        if (hitCards == null)
            hitCards = new List<HitStuff>();

        // Glows are turned off with the current glowType before it goes back to -1.
        foreach (HitStuff hs in hitCards)
            hs.SetGlow(false, glowType);

        hitCards.Clear();

        glowType = -1;

        //Clear last resort
        if (tcHitbox != null)
            tcHitbox.transform.position = transform.position;

    } //end Reset

    public void AddEndPos(Vector3 pos)
    {
        // Shifts the current end by pos instead of replacing it.
        endPos += pos;
        hasEndPos = true;
        RePoint();
    } //end AddEndPos

    public void SetStartPos(Vector3 pos)
    {
        startPos = pos;
    }

    public void SetEndPos(Vector3 pos)
    {
        endPos = pos;
        // Flattening the end to the start height leaves heightIncrease as the only source of the
        // arc.
        endPos.y = startPos.y; //Remove pretty arc?
        hasEndPos = true;
        RePoint();

        if (doMinimizeCards)
            mspc.animManager.SetMinimized(true);
    }

    public void SetEndPosScreenPos(Vector2 sp)
    {
        // Screen x and y are kept, and z becomes the depth of startPos along the camera forward,
        // so the end lands on the camera-facing plane through the start.
        Vector3 fake3D = sp;
        fake3D.z = Vector3.Dot(startPos - cameraToUse.transform.position, cameraToUse.transform.forward);
        endPos = cameraToUse.ScreenToWorldPoint(fake3D);
        hasEndPos = true;
        RePoint();

        if (doMinimizeCards)
            mspc.animManager.SetMinimized(true);
    }

    public void RePoint()
    {
        // Resets instead of drawing when there is no start card or no end point yet.
        if (GlobalConsts.gamePause || startCardGO == null || !hasEndPos)
        {
            Reset();
            return;
        }

        currArrow.gameObject.SetActive(true);
        cursor.gameObject.SetActive(true);

        // Rereads the card's position, so the arrow stays attached if the card moves.
        if (startCardGO != null)
            startPos = startCardGO.transform.position;


        //Handle cursor
        cursor.position = startPos;
        Vector3 cursorForward = endPos - startPos;
        cursor.forward = cursorForward;
        // Stretches the cursor to the drag length; from (0,0,0) to (3,0,4) z becomes 5.
        currScale.z = cursorForward.magnitude;
        cursor.localScale = currScale;

        if (currDebugBall != null)
        {
            currDebugBall.gameObject.SetActive(true);
            currDebugBall.position = endPos;
        }

        if (theLine != null)
        {
            //Sets the spline points 
            splinePoints[0] = startPos;
            splinePoints[3] = endPos;
            // Example: cursorForward (10,0,0) with heightIncrease 1 puts the middle points at
            // start+(3,1,0) and start+(7,1,0).
            splinePoints[1] = startPos + (cursorForward * 0.3f) + Vector3.up * heightIncrease;
            splinePoints[2] = startPos + (cursorForward * 0.7f) + Vector3.up * heightIncrease;

            theLine.MakeSpline(splinePoints);

            maxArrowDist = theLine.GetLength();

            theLine.SetDistances();
        }

        // The hitbox sits at the camera and points at the end, so its trigger volume follows the
        // line of sight to the end point.
        cursorHitbox.position = cameraToUse.transform.position;
        cursorHitbox.forward = endPos - cursorHitbox.position;

    } //end RePoint

    public void OnTargettingRelease()
    {
        if (GlobalConsts.gamePause || startCardGO == null)
        {
            Reset();
            return;
        }

        CotSTargetable chosen = null;

        // Releasing over nothing deselects the card and restores the minimized cards.
        if (hitCards == null || hitCards.Count == 0)
        {
            if (startCardGO.owner != null)
                startCardGO.owner.ResetSelectCard();
            Reset();
            if (doMinimizeCards)
                mspc.animManager.SetMinimized(false);
            return;
        }

        // The most recently entered entry is the one that glows, and it is the one chosen.
        HitStuff hs = hitCards[hitCards.Count - 1];
        chosen = hs.targetable;

        PlayerCardGO pcgo = MSBoardManager.GetMainPlayerCard();

        if (chosen != null)
        {
            // The release goes through the main player card's owner, not through
            // startCardGO.owner.
            pcgo.owner.TargetReleaseOnTargetable(chosen);
        }
        else
        {
            if (startCardGO.owner != null)
                startCardGO.owner.ResetSelectCard();
            if (doMinimizeCards)
                mspc.animManager.SetMinimized(false);
            
        }

        Reset();

    } //end OnTargettingRelease

    protected virtual void OnHitboxEnter(GameObject go)
    {
        if (startCardGO == null || go == null)
            return;

        //Grab parent if we have to and determine if we have a valid targetable
        CotSTargetable cst = null;
        HitStuff hs = null;
        // Climbs at most raycastParentLevel parents, stopping at the first CotSTargetable or at
        // the root.
        for (int i = 0; i <= raycastParentLevel; i++)
        {
            cst = go.GetComponent<CotSTargetable>();
            if (cst != null)
                break;

            if (go.transform.parent == null)
                break;

            go = go.transform.parent.gameObject;
        }

        if (cst != null)
        {
            //Build the hitstruct
            hs = new HitStuff();
            hs.targetable = cst;

            if (startCardGO != null)
                hs.glowNum = startCardGO.GetMinionSizeForPos() - 1;
        }
        else
            return;

        //Check targetable rules
        if (startCardGO.GetCardType() == CardBase.CARDTYPE.MINION || startCardGO.GetCard().CanCastOnMinionPos())
        {
            // Minions, and cards castable on a minion position, accept only STACK or AVATAR
            // targets; all other cards ask the owner's IsValidTarget.
            if (hs.targetable == null || 
                (hs.targetable.targetType != CotSTargetable.TARGETABLETYPE.STACK && hs.targetable.targetType != CotSTargetable.TARGETABLETYPE.AVATAR))
            {
                return;
            }
        }
        else
        {
            if (!startCardGO.owner.IsValidTarget(cst))
                return;
        }

        if (startCardGO.GetCardType() == CardBase.CARDTYPE.SPELL)
        {
            // When the target-number enum is 2, a spell also collects all valid targets into
            // addGlows.
            if (startCardGO.GetCard().GetTargetNumEnum() == 2)
            {
                //Also targets all other magic and goes in the same spot
                hs.addGlows = CotSTargetable.S_GetValidTargets(startCardGO.GetCard(), true, null, null);
            }
        }

        //Add to list
        if(hitCards.Count > 0)
            hitCards[hitCards.Count - 1].SetGlow(false, glowType);

        // Turns off the previous last entry first, so the list behaves as a stack in which only
        // the top glows.
        hs.SetGlow(true, glowType);
        hitCards.Add(hs);

    } //end OnHitboxEnter

    protected void OnHitboxExit(GameObject go)
    {
        if (go == null)
            return;

        CotSTargetable cst = null;
        HitStuff hs = null;
        for (int i = 0; i <= raycastParentLevel; i++)
        {
            cst = go.GetComponent<CotSTargetable>();
            if (cst != null)
                break;

            if (go.transform.parent == null)
                break;

            go = go.transform.parent.gameObject;
        }

        if (cst == null)
            return;

        int glowIndex = -1;
        //Turn off and remove the exited hitstuff
        for (int i = hitCards.Count - 1; i >= 0; i--)
        {
            hs = hitCards[i];
            // Searching from the end removes the newest entry for cst if it was entered more than
            // once.
            if (hs.targetable == cst && cst != null)
            {
                glowIndex = i;
                hs.SetGlow(false, glowType);
                hitCards.RemoveAt(i);
                break;
            }
        }

        // Glow returns to the new top only when the removed entry was the top: in [A,B,C], if C
        // exits then B glows, and if B exits then C keeps glowing.
        if (glowIndex > 0 && glowIndex == hitCards.Count)
            hitCards[glowIndex - 1].SetGlow(true, glowType);

    } //end OnHitboxExit
}
