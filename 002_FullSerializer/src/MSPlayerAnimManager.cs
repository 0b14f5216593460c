/*
 * Moves the player's hand cards by giving each card a TargetFollowerWaypointed that follows a slot
 * transform. SetCardsInXtraHand rebuilds the follower list in card order and picks a slot layout
 * by hand size, so a card's index is both its slot index and the value stored in chosenId.
 * ChooseCard and DeselectCard move the chosen card toward the cast positions and send the previous
 * one back to its slot. SetMinimized parks every unchosen card at xtraHandMinPos. When
 * hasMinimizePhase is set, board press and release delegates registered in Start toggle that
 * minimized state, gated like choosing by the controller's CanChooseCast.
 */
using UnityEngine;
using System.Collections.Generic;

public class MSPlayerAnimManager : MonoBehaviour
{
    public static float s_doubleTapTime = 0.1f;

    public const string drawStr = "SpaceDraw";
    public const string reDrawStr = "Draw";
    public const string selectedStr = "Selected";
    public const string targettingStr = "Targetting";

    public const string intParamStr = "Val";
    public const string handNumStr = "HandNum";

    public const string strPos = "Pos";
    public const string strAtkAvatar = "AtkAvatar";
    public const string strMulligan = "Mulligan";
    public const string strIsSpell = "IsSpell";
    public const string strFriendly = "Friendly";

    public static string minimizeCardBool = "Minimize";

    public MagicSchoolPlayerController mspc;

    public bool hasMinimizePhase;
    public bool minimizeOnTouchBoard = true;

    public Transform[] xtraHandCastingPos;

    /// <summary>
    /// One hand layout, used for hand counts from minSize to size inclusive, with one slot
    /// transform per card in positions.
    /// </summary>
    [System.Serializable]
    public class HandSizes
    {
        public int minSize;
        public int size;
        public Transform[] positions;
    }

    public HandSizes[] handPositions;

    public GameObject xtraHandMinPos;

    public Transform cardViewPos;
    public Transform castPositionTrans;
    public Transform castPositionTrans2;
    public Transform drawCardPos;

    protected float doubleTapTimer = 0.1f;
    /// <summary>
    /// Index into xtraHandFollowers of the chosen card, or -1 when none is chosen.
    /// </summary>
    protected int chosenId = -1;

    /// <summary>
    /// Layout currently in use; it is kept until the hand count falls outside its range.
    /// </summary>
    protected HandSizes currentHandSize;
    protected List<TargetFollowerWaypointed> xtraHandFollowers;

    protected GlobalConsts.DelegateVoid tempResolveEvent;

    protected int cardAtkAnimCounter;
    protected bool isMinimized;

    public void SetDrawCardPos(CardGOController cgo)
    {
        if (drawCardPos == null || cgo == null)
            return;

        cgo.transform.rotation = drawCardPos.rotation;
        cgo.transform.position = drawCardPos.position;
    }

    public void SetPlayerCardAtkAnimParent()
    {
    }

    public void SetDrawCards(int left, int full)
    {
    }

    public void SetCGOCardAtkAnim(CardGOController cgo, int pos)
    {
    }

    public bool GetIsMinimized()
    {
        return isMinimized;
    }
    public void UnMinimize()
    {
        OnTouchButton(false);
    }

    public bool ResetChooseCard()
    {
        return DeselectCard(true);
    }
    
    /// <summary>
    /// Retargets only the chosen card. cardViewPos falls back to castPositionTrans in Start when
    /// unset.
    /// </summary>
    public void SetSelectedCardToViewPos()
    {
        if (cardViewPos == null)
            return;

        int chosen = chosenId;

        if (chosen >= 0 && chosen < xtraHandFollowers.Count && xtraHandFollowers[chosen] != null)
        {
            var tfw = xtraHandFollowers[chosen];
            if (tfw != null)
            {
                tfw.target = cardViewPos.gameObject;
                tfw.StartFollowing();
            }
        }
    }

    /// <summary>
    /// Same move as SetSelectedCardToCastPos: both target castPositionTrans.
    /// </summary>
    public void SetSelectedCardToAnimPos()
    {
        if (castPositionTrans == null)
            return;

        int chosen = chosenId;
        if (chosen >= 0 && chosen < xtraHandFollowers.Count && xtraHandFollowers[chosen] != null)
        {
            var tfw = xtraHandFollowers[chosen];
            if (tfw != null)
            {
                tfw.target = castPositionTrans.gameObject;
                tfw.StartFollowing();
            }
        }
    }
    
    public void SetSelectedCardToCastPos()
    {
        if (castPositionTrans == null)
            return;

        int chosen = chosenId;
        if (chosen >= 0 && chosen < xtraHandFollowers.Count && xtraHandFollowers[chosen] != null)
        {
            var tfw = xtraHandFollowers[chosen];
            if (tfw != null)
            {
                tfw.target = castPositionTrans.gameObject;
                tfw.StartFollowing();
            }
        }
    }

    /// <summary>
    /// Does nothing unless casting choices are allowed. An index of -1, or one outside the list,
    /// clears the choice and only sends the previous card back.
    /// </summary>
    public void ChooseCard(int idx)
    {
        if (!mspc.CanChooseCast())
            return;

        int prevChoice = chosenId;
        chosenId = idx;

        if (idx >= 0 && idx < xtraHandFollowers.Count && xtraHandFollowers[idx] != null)
        {
            var tfw = xtraHandFollowers[idx];
            if (tfw != null)
            {
                // The lift waypoint is added only on a new choice, so choosing the same card again
                // keeps its current path. The point is in the card's own space: 1.7 forward, 0.5
                // left and 0.5 down.
                if(prevChoice != chosenId)
                {
                    tfw.ClearWaypoints();
                    tfw.AddWaypoint(tfw.transform.TransformPoint(Vector3.forward * 1.7f + Vector3.left * 0.5f + Vector3.down*0.5f), true);
                }
                // Reparented under castPositionTrans2, which defaults to castPositionTrans; the
                // follow target is not changed here.
                tfw.transform.SetParent(castPositionTrans2);
                tfw.StartFollowing();
            }
        }

        if (prevChoice != chosenId && prevChoice >= 0 && prevChoice < xtraHandFollowers.Count)
        {
            int prevIdx = prevChoice;
            var tfw = xtraHandFollowers[prevIdx];
            if (xtraHandCastingPos != null && xtraHandCastingPos.Length > prevIdx && tfw != null)
            {
                tfw.ClearWaypoints();

                    // Every slot except the last adds a waypoint 2 left and 1 up in the slot's
                    // space before the card returns to that slot.
                    if (prevIdx < xtraHandCastingPos.Length-1)
                    {
                        tfw.AddWaypoint(xtraHandCastingPos[prevIdx].TransformPoint(Vector3.left * 2f + Vector3.up), true);
                    }

                tfw.target = xtraHandCastingPos[prevIdx].gameObject;
                tfw.StartFollowing();
                tfw.transform.SetParent(xtraHandCastingPos[prevIdx]);
            }
        }

    }

    /// <summary>
    /// Returns false when nothing is chosen or choices are locked. With doAnim false, the choice is
    /// cleared but the card stays where it is.
    /// </summary>
    public virtual bool DeselectCard(bool doAnim = true)
    {
        if(chosenId < 0 || !mspc.CanChooseCast())
            return false;

        int prevChoice = chosenId;
        chosenId = -1;

        if (!doAnim)
            return true;

        if (prevChoice != chosenId && prevChoice >= 0 && prevChoice < xtraHandFollowers.Count)
        {
            int prevIdx = prevChoice;
            var tfw = xtraHandFollowers[prevIdx];
            if (xtraHandCastingPos != null && xtraHandCastingPos.Length > prevIdx && tfw != null)
            {
                tfw.ClearWaypoints();

                    if (prevIdx < xtraHandCastingPos.Length-1)
                    {
                        tfw.AddWaypoint(xtraHandCastingPos[prevIdx].TransformPoint(Vector3.left * 2f + Vector3.up), true);
                    }

                tfw.target = xtraHandCastingPos[prevIdx].gameObject;
                tfw.StartFollowing();
                tfw.transform.SetParent(xtraHandCastingPos[prevIdx]);
            }
        }
        return true;
    }

    public void AtkAnimEventEnd()
    {
        cardAtkAnimCounter--;
    }

    /// <summary>
    /// Runs the pending one-shot callback, then clears it, so a second animation event does
    /// nothing.
    /// </summary>
    public void AtkAnimEventTrigger(int param)
    {
        if(tempResolveEvent != null)
        {
            tempResolveEvent();
            tempResolveEvent = null;
        }
    }

    public void AnimEventTrigger()
    {
        if (tempResolveEvent != null)
        {
            tempResolveEvent();
            tempResolveEvent = null;
        }
    }

    /// <summary>
    /// Only follow targets change here: cards are not reparented and the chosen card keeps its
    /// target. The loop stops at the first card without a slot.
    /// </summary>
    public void SetMinimized(bool val)
    {
        if (isMinimized == val)
            return;

        Debug.Log("SETMINIMIZED " + val);

        isMinimized = val;

        if(xtraHandFollowers != null && xtraHandMinPos != null)
        {
            for (int i = 0; i < xtraHandFollowers.Count; i++)
            {
                if (xtraHandCastingPos == null || xtraHandCastingPos.Length <= i)
                    break;

                TargetFollower tf = xtraHandFollowers[i];
                if (tf != null)
                {
                    if(chosenId != i)
                    {
                        if (val)
                        {
                            tf.target = xtraHandMinPos;
                        }
                        else
                        {
                            tf.target = xtraHandCastingPos[i].gameObject;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The layout is replaced only when the count falls outside the current range, using the first
    /// entry whose range contains it. With layouts for 1-3 and 4-6 cards and 1-3 current, 5 cards
    /// switch to 4-6 while 2 cards keep 1-3. If no entry fits, the current layout stays.
    /// </summary>
    public void SetCardsInXtraHand(CardGOController[] cards, bool doUnminimize = true)
    {
        if (xtraHandFollowers == null)
            xtraHandFollowers = new List<TargetFollowerWaypointed>();

        xtraHandFollowers.Clear();

        if (currentHandSize != null && handPositions != null && handPositions.Length > 0)
        {
            int count = cards.Length;
            if (currentHandSize.size < count || count < currentHandSize.minSize)
            {
                for (int i = 0; i < handPositions.Length; i++)
                {
                    if (count >= handPositions[i].minSize && count <= handPositions[i].size)
                    {
                        currentHandSize = handPositions[i];
                        break;
                    }
                }
            }

            // Slots from the layout replace any xtraHandCastingPos set in the inspector.
            xtraHandCastingPos = currentHandSize.positions;
        }

        for (int i = 0; i < cards.Length; i++)
        {
            CardGOController cgc = cards[i];

            TargetFollowerWaypointed tfw = cgc.GetComponent<TargetFollowerWaypointed>();
            if (tfw == null)
            {
                tfw = cgc.gameObject.AddComponent<TargetFollowerWaypointed>();
            }

            tfw.splineMode = true;
            tfw.distToNextWP = 0.1f;
            tfw.followRot = true;

            xtraHandFollowers.Add(tfw);
            // Cards without a slot, and the chosen card, are added to the list but not moved or
            // reparented.
            if (xtraHandCastingPos != null && xtraHandCastingPos.Length > i && chosenId != i)
            {
                if(!isMinimized)
                    tfw.target = xtraHandCastingPos[i].gameObject;
                else
                    tfw.target = xtraHandMinPos;

                tfw.StartFollowing();
                tfw.transform.SetParent(xtraHandCastingPos[i].transform);
                tfw.lerpSpeed = 5;
            }
            cgc.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Registers touch delegates only when a minimize phase exists; the press delegate also
    /// requires minimizeOnTouchBoard.
    /// </summary>
    protected void Start()
    {
        if (hasMinimizePhase)
        {
            PlayerTouchController.GetPTC().AddReleaseDelegate(OnReleaseBoard);

            if (minimizeOnTouchBoard)
                PlayerTouchController.GetPTC().AddPressDelegate(OnTouchBoard);
        }


        if (cardViewPos == null)
            cardViewPos = castPositionTrans;
        if (castPositionTrans2 == null)
            castPositionTrans2 = castPositionTrans;

        xtraHandFollowers = new List<TargetFollowerWaypointed>();

        // Starts from the first layout, which SetCardsInXtraHand keeps if the first hand count
        // fits it.
        if (handPositions != null && handPositions.Length > 0)
            currentHandSize = handPositions[0];
    }

    protected void OnReleaseBoard()
    {
        if(isMinimized)
            OnTouchButton(false);
    }

    /// <summary>
    /// A board press clears the player's selection first, then minimizes if choices are allowed.
    /// </summary>
    protected void OnTouchBoard()
    {
        mspc.ResetSelectCard();

        if (mspc.CanChooseCast())
        {
            SetMinimized(true);
        }
    }

    /// <summary>
    /// Unminimizes only when a minimize phase exists, the hand is minimized and choices are
    /// allowed.
    /// </summary>
    protected void OnTouchButton(bool checkTime = true)
    {
        if (!hasMinimizePhase || !isMinimized)
            return;
        
        if (mspc.CanChooseCast())
        {
            SetMinimized(false);
        }
    }

    public enum CARDANIMS
    {
        CAST,
        BUFFPLAYER,
        BUFFMINION,
        BUFFOPPPLAYER,
        BUFFOPPMINION,
    }

    public enum CARDANIMSPARAM
    {
        NONE,
        O_FLAG,
        F_PC,
        F_PM,
        F_PS,
        T_OC,
        T_OM

    }

    protected void Update()
    {
        // Counts down and stops once it is no longer positive; nothing in this class resets it.
        if (doubleTapTimer > 0)
            doubleTapTimer -= Time.deltaTime;
    }
}
