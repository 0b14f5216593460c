/*
 * Represents one slot on a board row and moves minion cards between neighbouring slots. Each
 * marker knows its two neighbours through leftRight, the card it holds in currCGO, and, during a
 * nudge, the neighbour its card is being pushed toward. OnEnterNudge picks that neighbour and
 * animates the card toward it with a TargetFollower. OnExitNudge sends the card back, and
 * MoveToNudgePos commits the move by handing the card over with SetCGO. Size-2 cards occupy this
 * slot plus one neighbour, and a second marker nudged on their behalf is tracked so that exit and
 * commit also reach it.
 */
using UnityEngine;

public class BoardMinionPosMarker : MonoBehaviour {

    public int boardPos;

    public GameObject size2GO;
    /// <summary>
    /// Index 0 is the left neighbour and index 1 the right; most neighbour helpers treat fewer than
    /// two entries as having no neighbours at all.
    /// </summary>
    public BoardMinionPosMarker[] leftRight;

    protected MagicSchoolPlayerController owner;
    public CardGOController currCGO;
    public GameObject[] glows;

    public delegate void OnReleaseDelegate(BoardMinionPosMarker param);
    protected OnReleaseDelegate onReleaseDel;

    /// <summary>
    /// Non-null while this marker's card is following a nudge target; OnEnterNudge returns early
    /// while it is set, so a repeated enter is ignored until exit or commit clears it.
    /// </summary>
    protected TargetFollower currTF;
    /// <summary>
    /// Neighbour the held card is currently pushed toward, or null when no nudge is pending.
    /// </summary>
    protected BoardMinionPosMarker currNudge;
    /// <summary>
    /// Second marker nudged when a size-2 card enters here, kept so OnExitNudge and MoveToNudgePos
    /// can pass the call on to it.
    /// </summary>
    protected BoardMinionPosMarker xtraNudgedBMPM;

    /// <summary>
    /// Returns +1 when the pending nudge goes to a higher boardPos, -1 for a lower one, and 0 when
    /// none is pending.
    /// </summary>
    public int GetNudgeDirection() {
        if(currNudge == null) {
            return 0;
        }
        else if(currNudge.boardPos > boardPos) {
            return 1;
        }
        return -1;
    }

    public void OnEnterNudge(Vector3 source, int size = 1, BoardMinionPosMarker sourceBmpm = null) {
        if(Debug.isDebugBuild) {
            Debug.Log(size);
        }

        // A size-2 arrival also needs the right neighbour, or the left one if there is none; that
        // neighbour is nudged too unless it holds the same card as this marker.
        if(size > 1) {
            xtraNudgedBMPM = GetLeftRightBMPM(false);
            if(Debug.isDebugBuild) {
                Debug.Log(xtraNudgedBMPM);
            }
            if(xtraNudgedBMPM != null) {
                if(xtraNudgedBMPM.currCGO != currCGO) {
                    xtraNudgedBMPM.OnEnterNudge(transform.position, 1, this);
                }
            }
            else {
                xtraNudgedBMPM = GetLeftRightBMPM(true);
                if(xtraNudgedBMPM != null && xtraNudgedBMPM.currCGO != currCGO) {
                    xtraNudgedBMPM.OnEnterNudge(transform.position, 1, this);
                }
            }
        }

        // Nothing to do if the card already follows a nudge target, the slot is empty, or the
        // marker lacks neighbours.
        if(currTF != null || currCGO == null || leftRight == null || leftRight.Length < 2) {
            return;
        }

        bool left = false;

        currNudge = null;

        // Push away from the source: a source at or to the right of this marker, where the x
        // difference is not negative, sends the card left.
        left = !(source.x - transform.position.x < 0f);

        // A size-1 card ignores the source side: if this is its own slot (cardPos equals boardPos)
        // it goes right, otherwise left.
        if(currCGO.GetMinionSizeForPos() == 1) {
            if(currCGO.cardPos == boardPos) {
                left = false;
            }
            else {
                left = true;
            }
        }

        currNudge = GetLeftRightBMPMNudge(left, currCGO, currCGO.GetMinionSizeForPos(), size, sourceBmpm);

        if(Debug.isDebugBuild) {
            Debug.Log(currCGO.GetCardName() + " cn " + currNudge);
        }

        // If the preferred side has no free slot or holds another card, the opposite side is
        // tried; if that also fails, the nudge is abandoned.
        if(currNudge == null || (currNudge.currCGO != null && currNudge.currCGO != currCGO)) {
            currNudge = GetLeftRightBMPMNudge(!left, currCGO, currCGO.GetMinionSizeForPos(), size, sourceBmpm);
        }
        if(currNudge == null || (currNudge.currCGO != null && currNudge.currCGO != currCGO)) {
            currNudge = null;
            return;
        }

        // Reuses a follower already on the card, or adds a waypointed one in spline mode that
        // moves at lerpSpeed 5 and stops on reaching its target or on disable.
        currTF = currCGO.GetComponent<TargetFollower>();
        if(currTF == null) {
            currTF = currCGO.gameObject.AddComponent<TargetFollowerWaypointed>();
            currTF.lerpSpeed = 5f;
            currTF.stopOnReach = true;
            currTF.stopOnDisable = true;
            ((TargetFollowerWaypointed)currTF).splineMode = true;
        }
        currTF.target = currNudge.GetNudgeGO(currCGO.GetMinionSizeForPos());
        currTF.StartFollowing();
    }

    /// <summary>
    /// Returns leftRight[0] for left and leftRight[1] for right; a positive iterateCount only
    /// counts down on this same marker before choosing.
    /// </summary>
    public BoardMinionPosMarker GetLeftRightBMPM(bool left = true, int iterateCount = 0) {
        if(leftRight == null || leftRight.Length < 2) {
            return null;
        }
        if(iterateCount > 0) {
            return GetLeftRightBMPM(left, iterateCount - 1);
        }
        if(left) {
            return leftRight[0];
        }
        else {
            return leftRight[1];
        }
    }

    /// <summary>
    /// Works out how many slots past the first neighbour the card must skip. Going right with
    /// putMinionSize 2, nudgeLength is 1, so the card lands two slots right and leaves room for the
    /// arriving card's second cell. Going left, an arriving size-2 card on a marker with a right
    /// neighbour takes that neighbour instead, so nudgeLength drops to 0; a size-2 card being moved
    /// adds minionSize - 1.
    /// </summary>
    public BoardMinionPosMarker GetLeftRightBMPMNudge(bool left, CardGOController cardToMove,
        int minionSize = 1, int putMinionSize = 1, BoardMinionPosMarker sourcebmpm = null) {
        int nudgeLength = putMinionSize - 1;
        if(left) {
            if(putMinionSize > 1 && GetLeftRightBMPM(false) != null) {
                nudgeLength = 0;
            }
            if(minionSize > 1) {
                nudgeLength += minionSize - 1;
            }
            return GetLeftBMPMNudge(cardToMove, minionSize, nudgeLength, sourcebmpm);
        }
        else {
            return GetRightBMPMNudge(cardToMove, minionSize, nudgeLength, sourcebmpm);
        }
    }

    /// <summary>
    /// Walks right one marker per recursion and returns null as soon as a step meets a missing
    /// marker or one holding a different card. After iterateCount steps it skips the source marker
    /// once, and for a size-2 card it also requires the next slot right to be free or hold the same
    /// card.
    /// </summary>
    public BoardMinionPosMarker GetRightBMPMNudge(CardGOController cardToMove, 
        int minionSize = 1, int iterateCount = 0, BoardMinionPosMarker sourcebmpm = null) {
        BoardMinionPosMarker bmpm = GetLeftRightBMPM(false, 0);
        if(bmpm == null || (bmpm.currCGO != null && cardToMove != bmpm.currCGO)) {
            return null;
        }
        if(iterateCount > 0) {
            return bmpm.GetRightBMPMNudge(cardToMove, minionSize, iterateCount - 1);
        }

        // The marker that started a secondary nudge cannot take the card, so the search goes one
        // marker further right.
        if(bmpm == sourcebmpm) {
            return bmpm.GetRightBMPMNudge(cardToMove, minionSize);
        }

        if(minionSize == 1) {
            return bmpm;
        }

        BoardMinionPosMarker nextBmpm = bmpm.GetRightBMPMNudge(cardToMove, 1);
        if(nextBmpm == null || (nextBmpm.currCGO != null && nextBmpm.currCGO != cardToMove)) {
            return null;
        }
        return bmpm;
    }

    /// <summary>
    /// Mirror of GetRightBMPMNudge going left; for a size-2 card the returned slot is accepted only
    /// if this marker is empty or already holds that card, since the card would span the returned
    /// marker and this one.
    /// </summary>
    public BoardMinionPosMarker GetLeftBMPMNudge(CardGOController cardToMove,
        int minionSize = 1, int iterateCount = 0, BoardMinionPosMarker sourcebmpm = null) {
        BoardMinionPosMarker bmpm = GetLeftRightBMPM(true, 0);
        if(bmpm == null || (bmpm.currCGO != null && cardToMove != bmpm.currCGO)) {
            return null;
        }
        if(iterateCount > 0) {
            return bmpm.GetLeftBMPMNudge(cardToMove, minionSize, iterateCount-1);
        }

        if(bmpm == sourcebmpm) {
            return bmpm.GetLeftBMPMNudge(cardToMove, minionSize);
        }

        if(minionSize == 1) {
            return bmpm;
        }

        if(currCGO == cardToMove || currCGO == null) {
            return bmpm;
        }
        return null;
    }

    /// <summary>
    /// Sends the card back to this marker's own nudge target and clears the pending nudge.
    /// </summary>
    public void OnExitNudge() {
        if(Debug.isDebugBuild) {
            Debug.Log("ONEXITNUDGE " + boardPos);
        }
        if(currTF != null) {
            currTF.target = GetNudgeGO(currCGO.GetMinionSizeForPos());
            currTF.StartFollowing();
            currTF = null;
        }
        currNudge = null;
        // The extra marker is cleared before its own exit runs, so the chain of exits is followed
        // only once.
        if(xtraNudgedBMPM != null) {
            BoardMinionPosMarker thisXTra = xtraNudgedBMPM;
            xtraNudgedBMPM = null;
            thisXTra.OnExitNudge();
        }
    }

    /// <summary>
    /// Commits the pending nudge: hands the card to the target marker and returns +1 or -1 for the
    /// direction moved, or 0 when there was nothing to move. With doXtra the secondary marker
    /// commits first.
    /// </summary>
    public int MoveToNudgePos(bool doXtra = true) {
        if(doXtra) {
            BoardMinionPosMarker thisXtra = xtraNudgedBMPM;
            xtraNudgedBMPM = null;
            if(thisXtra!=null) {
                thisXtra.MoveToNudgePos();
            }
        }

        if(currNudge == null || currCGO == null) {
            return 0;
        }

        // doMovement false keeps the card where it is, so the follower below animates it instead
        // of snapping it into place.
        currNudge.SetCGO(currCGO, false);
        if(currTF != null) {
            currTF.target = currNudge.GetNudgeGO(currCGO.GetMinionSizeForPos());
            currTF.StartFollowing();
        }

        int retVal = 0;
        if(currNudge.boardPos > boardPos) {
            retVal = 1;
        } else {
            retVal = -1;
        }

        // This marker no longer holds the card once it is handed over.
        currCGO = null;
        currTF = null;
        currNudge = null;
        return retVal;
    }

    /// <summary>
    /// Size-2 cards follow size2GO; size 1 or less follows the marker itself.
    /// </summary>
    public GameObject GetNudgeGO(int size = 1) {
        if(size <= 1) {
            return gameObject;
        }
        return size2GO;
    }

    public MagicSchoolPlayerController GetOwner() {
        return owner;
    }

    public void AddOnReleaseDelegate(OnReleaseDelegate del) {
        onReleaseDel += del;
    }

    public void SetOwner(MagicSchoolPlayerController mspc) {
        owner = mspc;
    }

    /// <summary>
    /// Puts a card in this slot. For a main marker it sets the card's cardPos, claims a second slot
    /// for a size-2 card, reparents it and, with doMovement, snaps it to zero local position and
    /// rotation. With isMainBmpm false only the card is recorded, as for the second slot. Returns
    /// this marker's transform.
    /// </summary>
    public Transform SetCGO(CardGOController cgo, 
        bool doMovement = true, 
        bool isMainBmpm = true, 
        BoardMinionPosMarker extraNudgedBMPM = null) {
        // A size-2 card on a marker with no right neighbour is placed on the left neighbour
        // instead, so its second cell is this marker; this marker's pending extra nudge is handed
        // over with it.
        if(isMainBmpm && cgo!= null && cgo.GetMinionSizeForPos() > 1) {
            BoardMinionPosMarker bmpm = GetLeftRightBMPM(left: false);
            if(bmpm == null) {
                bmpm = GetLeftRightBMPM();
                Transform retval = bmpm.SetCGO(cgo, true, true, xtraNudgedBMPM);
                xtraNudgedBMPM = null;
                return retval;
            }            
        }
        if(extraNudgedBMPM != null) {
            extraNudgedBMPM.MoveToNudgePos(true);
        }

        // A different card already here is pushed to its pending nudge slot, or destroyed if it
        // has none.
        if(cgo != null && currCGO != null && currCGO != cgo) {
            if(currNudge != null) {
                MoveToNudgePos();
            } else {
                currCGO.DestroyMe(false);
            }
        }

        currCGO = cgo;

        if(currCGO != null) {
            if(isMainBmpm) {
                currCGO.cardPos = boardPos;

                if(currCGO.GetMinionSizeForPos() == 2) {
                    BoardMinionPosMarker second = null;
                    // The second cell is the right neighbour, or the left one if the right is
                    // missing.
                    if(leftRight.Length >= 2) {
                        second = leftRight[1];
                    }
                    if(second == null) {
                        second = leftRight[0];
                    }
                    if(second != null) {
                        second.SetCGO(cgo, false, false);
                    }
                }

                // Size-1 cards become siblings of the marker; larger ones become children of
                // size2GO.
                if(currCGO.GetMinionSizeForPos() <= 1) {
                    currCGO.transform.SetParent(transform.parent);
                } else {
                    if(Debug.isDebugBuild) {
                        Debug.Log("SIZE 2" + size2GO.name);
                    }
                    currCGO.transform.SetParent(size2GO.transform);
                }

                if(doMovement) {
                    currCGO.transform.localPosition = Vector3.zero;
                    currCGO.transform.localEulerAngles = Vector3.zero;
                }

                if(currCGO.owner != null && currCGO.owner.animManager != null) {
                    currCGO.owner.animManager.SetCGOCardAtkAnim(currCGO, boardPos);
                }
            }
        }



        return transform;
    }

    public void OnReleaseTarget() {
        if(onReleaseDel != null) {
            onReleaseDel(this);
        }
    }


    /// <summary>
    /// Deactivates every glow object that is currently active.
    /// </summary>
    public void ResetGlows() {
        if(glows == null) {
            return;
        }
        foreach(GameObject go in glows) {
            if(go.activeSelf) {
                go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets the glow of the given type here and on glowNumAdd further markers, each step going
    /// right, or left where there is no right. Example: glowNumAdd 1 sets this marker and its right
    /// neighbour, which is called with 0 and stops there.
    /// </summary>
    public void SetGlow(bool val, int type = 0, int glowNumAdd = 1) {
        if(glows == null || type < 0 || type >= glows.Length) {
            return;
        }

        if(glows[type] == null) {
            return;
        }
        glows[type].SetActive(val);
        if(glowNumAdd > 0) {
            BoardMinionPosMarker bmpm = GetLeftRightBMPM(false);
            if(bmpm == null) {
                bmpm = GetLeftRightBMPM();
            }
            if(bmpm != null) {
                bmpm.SetGlow(val, type, glowNumAdd - 1);
            }
        }
    }


    // Use this for initialization
    void Start () {
	    // Without a separate size-2 anchor the marker itself is used, so size-2 targeting and
	    // parenting still have an object.
	    if(size2GO == null) {
            size2GO = gameObject;
        }
	}

	// Update is called once per frame
	void Update () {
	
	}
}
