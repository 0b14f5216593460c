/*
 * Drives the on-screen object for one card. Init binds a CardBase and builds the frames, portrait,
 * cost gem and attack/defence shields from pooled prefabs. Later calls change display-only
 * counters (attack, defence, durability) and mark the text dirty, and Update rebuilds it once per
 * frame. TouchScript tap, press, pan and release gestures go to the owning player controller and
 * the targeting cursor. End callbacks from the card's animation controllers all go to OnGlowMid,
 * which shows or pools the add-glow object and passes each step on to glowDel. DiscardMe or
 * DestroyMe end the card's life, either at once or after a timer run from Update, and return every
 * pooled piece plus the GameObject itself to the pool.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Card GameObject controller.
/// </summary>
public class CardGOController : MonoBehaviour
{
	/// <summary>
	/// One set of frame and token prefabs per card element. NewInitStuff and CheckCurrEmoFrame pick
	/// an entry by (int)card.element and use entry 0 when that index is out of range.
	/// </summary>
	[System.Serializable]
	public class EmotionFrames
	{
		/// <summary>
		/// Top-frame prefabs, chosen in NewInitStuff by card type and, for minions and equipment,
		/// by size or subtype.
		/// </summary>
		public GameObject cardTopCreature;
		public GameObject cardTopCreatureLarge;
		public GameObject cardTopSpell;
		public GameObject cardTopWeapon;
		public GameObject cardTopArmor;
		/// <summary>
		/// Bottom-frame prefab, added under whichever portrait was picked, whatever the card type.
		/// </summary>
		public GameObject cardBtm;

		/// <summary>
		/// Token prefabs picked in SetMinionToken: the champion token for player cards, the regular
		/// one for size 1 or less, the large one otherwise.
		/// </summary>
		public GameObject minionTokenRegular;
		public GameObject minionTokenLarge;
		public GameObject championToken;
	}

	/// <summary>
	/// Pairs a pooled glow object with the AnimEventController found on it or its children, so the
	/// two can be triggered, cleared and pooled together.
	/// </summary>
	public class GlowInfo
	{
		public GameObject go;
		public AnimEventController aec;
	}

	/// <summary>
	/// Animator parameter and trigger names. SetOnBoard sets strOnBoard to true on mullAnim.
	/// </summary>
	public const string strOnBoard = "OnBoard";
	public const string strShortCast = "ShortCast";
	public const string strLongCast = "LongCast";

	/// <summary>
	/// Receives selection and pan-targeting calls from the gesture handlers. Start reads
	/// owner.isMainPlayer without a null check whenever either CotS attack or damaged animator is
	/// assigned, so owner has to be set before Start in that case.
	/// </summary>
	public MagicSchoolPlayerController owner;

	/// <summary>
	/// Text for name and values, filled in by UpdateCardTxt. SetBonus appends the current bonus to
	/// the snapshot kept in oriText.
	/// </summary>
	public TextMesh txt;
	public Text tempText;

	/// <summary>
	/// Where hits land. Awake falls back to this transform when it is left unassigned.
	/// </summary>
	public Transform hitPos;
	public Transform castPos;
	/// <summary>
	/// Explosion and effect anchor. Awake sets it to this transform when unassigned, which
	/// DestroyMe and DoDmgExplosion rely on.
	/// </summary>
	public Transform fxPos;

	/// <summary>
	/// When true, Init seeds dispAtk/dispDef from the card's ATK/DEF, and the shield texts show
	/// those counters instead of the card's own stat strings.
	/// </summary>
	public bool useDispValues = false;

	/// <summary>
	/// Shield text objects come from the pool, through NewInitStuff or SetNewShield, and go back
	/// through RemoveShields. The temp variants are only ever nulled here, never pooled.
	/// </summary>
	public TextBouncer txtAtk;
	public TextBouncer txtDef;
	public TextBouncer txtTempDef;
	public TextBouncer txtTempAtk;
	/// <summary>
	/// Shows dispDef as a fraction of GetDefMax on each forced text refresh. DiscardMe drops this
	/// reference.
	/// </summary>
	public FillBar fillbar;

	/// <summary>
	/// Casting-cost gem built by Init or ReCheckGem. UpdateCardTxt hides it once the cost is paid
	/// and pools it once the card is on the board, unless spellbookMode is on.
	/// </summary>
	public TextBouncer txtCast;
	public TextBouncer txtWpnDurability;
	public TextBouncer txtArmDurability;
	public FillBar wpnDurBar;
	public FillBar armDurBar;

	/// <summary>
	/// Glow child of the gem, taken from TextBouncerWithGO.addGO. RemoveGemCastTxt turns it off.
	/// </summary>
	public GameObject gemGlow;

	public Transform statusFXPos;

	public GameObject explosionPrefab;
	public GameObject defaultDmgExplosion;
	/// <summary>
	/// Gem prefabs by colour: 0 default, 1 blue, 2 red, 3 purple. A colour whose slot is past the
	/// array length falls back to slot 0.
	/// </summary>
	public GameObject[] castingCostGemPrefabs;
	public GameObject defaultBuffFX;
	public GameObject defaultDurabilityFX;

	/// <summary>
	/// Glow objects indexed by the type argument of SetGlow. SetMinionToken may swap in the token's
	/// selectGlows and keeps these in oldGlows until RemoveCardFromGame restores them.
	/// </summary>
	public GameObject[] glows;
	public bool canUseTarget = false;
	public MeshRenderer meshRenderer;
	public MeshRenderer largeCardArt;

    [Header("Anims")]
	public AnimEventController mullAnim;
	public AnimEventController cardAtkAnims;

	public Transform eqParent;

    /// <summary>
    /// Init sets this to the animController of the attack or defence shield, depending on
    /// GetBonusType. SetBonus drives it while the card is in hand.
    /// </summary>
    public AnimController chargeGlowAnim;

    public int cardPos = 0;
    /// <summary>
    /// Card-face meshes, hidden once the card turns into a token and shown again by
    /// RemoveCardFromGame.
    /// </summary>
    public GameObject cardMeshes;

    /// <summary>
    /// Parent for the minion token. Start uses this GameObject when it is unassigned.
    /// </summary>
    public GameObject minionTokenPos;
    protected GameObject oldMinionTokenPos;

    /// <summary>
    /// Power already counted but not yet taken off COSTLEFT. GetAddPowerTrans subtracts it before
    /// deciding where added power goes.
    /// </summary>
    public int tempPowCount;
    public int tempVal = -1;

    /// <summary>
    /// Seconds DiscardMe waits before a timed removal.
    /// </summary>
    public float removeTimerMax = 1f;

    [Header("CotS Parameters")]
    public EmotionFrames[] emoFrames;
    public TextBouncer txtName;
    public TextBouncer txtCardDesc;
    public MeshRenderer cdPortCrea, cdPortCreaLarge, cdPortSpel, cdPortWpn, cdPortArm;
    public Transform cardLeftShieldPos, cardRightShieldPos;

    /// <summary>
    /// Objects switched off once in Awake.
    /// </summary>
    public GameObject[] disableOnStart;

    [Header("Params for Anim")]
    public bool spellbookMode = false;
    /// <summary>
    /// Per-type glow animation prefabs. NewInitStuff pools one of them as the add-glow: spell,
    /// creature, weapon for equipment subtype 0, armour otherwise.
    /// </summary>
    public GameObject animSpellCast, animArmorCast, animWpnCast, animCreatureCast;
    /// <summary>
    /// Awake registers OnGlowMid as the end callback on each of these that is assigned.
    /// </summary>
    public AnimEventController animArmEq, animWpnEq, animArmEqLarge, animWpnEqLarge, animCreature, animCreatureLarge;
    public AnimEventController animArmEqPlayer, animWpnEqPlayer;
    /// <summary>
    /// Parent of the add-glow object made in NewInitStuff.
    /// </summary>
    public Transform glowPos;
    /// <summary>
    /// Parking spots for the token in SetMinionTokenToGlowPos. The large one is used when the
    /// card's minionSize is above 1.
    /// </summary>
    public Transform minionGlowPos;
    public Transform minionGlowPosLarge;
    /// <summary>
    /// Copied onto each new token's eqAndToken in SetMinionToken.
    /// </summary>
    public bool eqAndTokenTogether = false;

	/// <summary>
	/// Attack animator. DoAtkAnim triggers it, and AddDispDef uses its end trigger as a fallback
	/// hit reaction.
	/// </summary>
	public AnimEventController cotsNewAtkAnim;
	public AnimEventController cotsNewDmgedAnim;

    /// <summary>
    /// Text of txt after the last forced refresh, so SetBonus can rebuild the bonus line without
    /// stacking earlier ones.
    /// </summary>
    protected String oriText = String.Empty;
    /// <summary>
    /// Callbacks gathered by DoAtkAnim. CotsOnEndAnim runs them and then clears them.
    /// </summary>
    protected GlobalConsts.DelegateVoid onCotsEndAnim;
    /// <summary>
    /// The controller's own glows array, kept while a token's selectGlows replace it.
    /// </summary>
    protected GameObject[] oldGlows;
    /// <summary>
    /// Frame set chosen for the bound card. It is reset to null on removal, and CheckCurrEmoFrame
    /// fills it in lazily.
    /// </summary>
    protected EmotionFrames currEmoFrame;
    protected MinionTokenPrefabManager currMinionToken;
    /// <summary>
    /// Frames taken from the pool for the current card, returned by FlushFrameGOList.
    /// </summary>
    protected List<GameObject> frameGOList;

    /// <summary>
    /// The bound card. DiscardMe sets it to null, and most getters below then return a fixed
    /// default instead.
    /// </summary>
    protected CardBase myCard;
    /// <summary>
    /// Fractional bonus. SetBonus rounds it to the nearest integer when passing it to the card.
    /// </summary>
    protected float currBonus = 0f;
    protected bool isTargetting = false;
    protected bool isPanning = false;
    protected bool isOnBoard = false;
    protected Material oriMat;
    protected GlobalConsts.DelegateVoid onDoneAnim;
    /// <summary>
    /// Called from Update each frame while set. DiscardMe sets it to UpdateRemove for a timed
    /// removal.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateDel;
    protected float removeTimer = 0f;
    protected bool doTimedRemoval = false;
    protected DelegateVoidCGO onTapCB;
    protected bool isEQCard;
    /// <summary>
    /// Receives every OnGlowMid parameter. OnGlowMid clears it after forwarding -1.
    /// </summary>
    protected GlobalConsts.DelegateInt glowDel;
    /// <summary>
    /// Display-only counters, changed by the AddDisp* methods and shown when useDispValues is on or
    /// in the durability texts and bars.
    /// </summary>
    protected int dispDef = 0;
    protected int dispAtk = 0;
    protected int dispDurability = 0;
    protected int dispArmDurability = 0;
    /// <summary>
    /// Divisors for the durability fractions. They start at 1, and the fraction getters return 0
    /// whenever a maximum is 0 or below.
    /// </summary>
    protected int dispWpnDurabilityMax = 1;
    protected int dispArmDurabilityMax = 1;

    /// <summary>
    /// Dirty flag. Non-forced UpdateCardTxt calls set it, and Update does one forced rebuild per
    /// frame.
    /// </summary>
    protected bool doUpdateCardTxt = false;
    protected GlobalConsts.DelegateVoid onResolveBoardStart;
    /// <summary>
    /// The pooled add-glow and its animator, shown by OnGlowMid(0) and pooled by OnGlowMid(-1),
    /// DiscardMe or a failed setup.
    /// </summary>
    protected GlowInfo currAddGlowInfo;

    /// <summary>
    /// Signature for tap callbacks, which get this controller.
    /// </summary>
    public delegate void DelegateVoidCGO(CardGOController param);

    /// <summary>
    /// The base version has no attack pie fill and returns null.
    /// </summary>
    virtual public Image GetAtkPieFill()
    {
        return null;
    }

    /// <summary>
    /// Gets the hit position.
    /// </summary>
    /// <returns>The hit position.</returns>
    public Transform GetHitPos()
    {
        // player characters don't have stackers
        if( myCard.IsPlayerCard() )
        {
            // Player cards skip the stack lookup and use hitPos directly.
            return hitPos;
        }

        // the default is our CardGOC hitPos
        Transform returnTrans = hitPos;

        // try and get our stacker
        CotSStackToken myStack = CotSStack.GetToken( this );
        // if it's around, use its stacker hit pos
        if( myStack != null )
        {
            // When CotSStack has a token for this controller, hits target the token's transform
            // instead.
            returnTrans = myStack.transform;
        }

        return returnTrans;
    }

    /// <summary>
    /// Plays the CotS attack and runs endCB once it finishes. With no attack animator, endCB runs
    /// at once. The tens digit of flags selects the spinning-pivot version. For example, flags 10
    /// gives (int)(1 % 10) = 1, and flags 15 gives (int)1.5 = 1, so both spin. Flags 5 gives
    /// (int)0.5 = 0, which resets the rotation unless the card has PANIC.
    /// </summary>
    public void DoAtkAnim( CardBase target, GlobalConsts.DelegateVoid endCB, float flags = 0f )
    {
        // just do your callback
        if( cotsNewAtkAnim == null )
        {
            if( endCB != null )
            {
                endCB();
            }

            return;
        }

        // Delegates run in the order added, so for minions CheckEqDispAfterAtk runs before the
        // caller's endCB.
        if( myCard.type == CardBase.CARDTYPE.MINION )
        {
            CardMinion cm = ( CardMinion )myCard;
            // old nonsense, works for now...
            onCotsEndAnim += cm.CheckEqDispAfterAtk;
        }
        onCotsEndAnim += endCB;
        // CotsOnEndAnim clears the animator's events and then fires the gathered callbacks, so a
        // finished attack does not leave this callback registered for the next one.
        cotsNewAtkAnim.AddOnEndCB( CotsOnEndAnim );

        // 1 = use panic spinny pivots
        if( HasStatus( CardBase.EffectsData.EFFECT.PANIC, true ) ||
            ( int )(flags/10f % 10f ) == 1f )
        {
            // Rotation works only through the stack token. Without one, both DoRotatePivot and
            // ResetRotate do nothing.
            DoRotatePivot( target );
        }
        else
        {
            ResetRotate();
        }

        // stacked player cards do back first...
        if( target.GetOwner() == myCard.GetOwner() &&
            IsPlayerCard() )
        {
            // A player card attacking a card of its own owner uses the "AtkBack" trigger; every
            // other attack uses the start trigger.
            cotsNewAtkAnim.TriggerStr( "AtkBack" );
        }
        else
        {
            cotsNewAtkAnim.TriggerStart();
        }
    }

    /// <summary>
    /// Turns the stack token to face the target. Does nothing when CotSStack has no token for this
    /// controller.
    /// </summary>
    virtual public void DoRotatePivot( CardBase target )
    {
        CotSStackToken myStack = CotSStack.GetToken( this );
        if( myStack != null )
        {
            myStack.DoRotate( target );
        }
    }

    /// <summary>
    /// Undoes DoRotatePivot on the stack token, if there is one.
    /// </summary>
    virtual public void ResetRotate()
    {
        CotSStackToken myStack = CotSStack.GetToken( this );
        if( myStack != null )
        {
            myStack.ResetRotate();
        }
    }

    /// <summary>
    /// End callback for the attack animator. Events are cleared before the callbacks run, so a
    /// callback that starts a new attack can register again.
    /// </summary>
    protected void CotsOnEndAnim()
    {
        if( cotsNewAtkAnim != null )
        {
            cotsNewAtkAnim.ClearEvents();
        }

        if( onCotsEndAnim != null )
        {
            onCotsEndAnim();
            // Nulled after the call, so each batch gathered by DoAtkAnim fires only once.
            onCotsEndAnim = null;
        }
    }

    /// <summary>
    /// Adds the minion type eq visual.
    /// </summary>
    /// <param name="ce">Ce.</param>
    public void AddEQVisual(CardEquipment ce, int val)
    {
        // Without a token nothing changes, not even the display counters.
        if (currMinionToken == null)
        {
            return;
        }

        if (ce.subType == CardEquipment.SUBTYPE.WEAPON)
        {
            // For a weapon, attack goes up by the equipment bonus, and durability is added with
            // its maximum set to the same amount. Adding 3 to a count of 0 gives a fraction of 3/3
            // = 1.
            currMinionToken.SetHasWpn(true, ce.GetMinionTexture(), ce.GetGemColor(), ce.cost);
            AddDispAtk(ce.GetEQBonusTotal(false));
            AddDispDur(ce.GetCurrDurability());
            SetDispWpnDurMax(ce.GetCurrDurability());
        }
        else
        {
            // For armour, the caller's val serves as both the durability added and the new
            // maximum.
            currMinionToken.SetHasArm(true, ce.GetMinionTexture(), ce.GetGemColor(), ce.cost);
            AddDispArmDur(val);
            SetDispArmDurMax(val);
        }

        // This only marks the text dirty; the rebuild happens in the next Update.
        UpdateCardTxt();
    }

    /// <summary>
    /// Removes the minion-type EQ visual.
    /// </summary>
    /// <param name="ce">Ce.</param>
    public void RemoveEQVisual(CardEquipment ce, bool doWait = false)
    {
        // Without a token nothing changes.
        if (currMinionToken == null)
        {
            return;
        }

        if (ce.subType == CardEquipment.SUBTYPE.WEAPON)
        {
            // Removing a weapon takes its bonus off dispAtk, but leaves dispDurability and its
            // maximum as they are.
            currMinionToken.SetHasWpn(false, null, CardBase.GEMCOL.WHITE, 1, doWait);
            int bonus = ce.GetEQBonusTotal(false);
            AddDispAtk(-bonus);
        }
        else
        {
            // Armour durability is taken off only when the bonus is positive, so a zero-bonus
            // armour changes no counter.
            currMinionToken.SetHasArm(false, null, CardBase.GEMCOL.WHITE, 1);
            // returning an armor back to the deck doesn't take it off automatically
            if (ce.GetEQBonusTotal(false) > 0)
            {
                AddDispArmDur(-ce.GetEQBonusTotal(false));
            }
        }
    }

    /// <summary>
    /// Adds to the shown weapon durability and marks the text dirty.
    /// </summary>
    public void AddDispDur(int val)
    {
        dispDurability += val;
        UpdateCardTxt();
    }

    /// <summary>
    /// Adds to the shown armour durability and marks the text dirty.
    /// </summary>
    public void AddDispArmDur(int val)
    {
        dispArmDurability += val;
        UpdateCardTxt();
    }

    /// <summary>
    /// Sets the divisor for the weapon bar without marking the text dirty, so the bar changes at
    /// the next refresh.
    /// </summary>
    public void SetDispWpnDurMax(int val)
    {
        dispWpnDurabilityMax = val;
    }

    public void SetDispArmDurMax(int val)
    {
        dispArmDurabilityMax = val;
    }

    /// <summary>
    /// Shown weapon durability over its maximum. For example 2 of 4 gives 0.5. A maximum of 0 or
    /// less gives 0.
    /// </summary>
    public float GetDispWpnDurFrac()
    {
        if (dispWpnDurabilityMax > 0)
        {
            return dispDurability * 1.0f / dispWpnDurabilityMax;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary>
    /// Shown armour durability over its maximum, with the same rule for a maximum of 0 or less.
    /// </summary>
    public float GetDispArmDurFrac()
    {
        if (dispArmDurabilityMax > 0)
        {
            return dispArmDurability * 1.0f / dispArmDurabilityMax;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary>
    /// Adds the disp def.
    /// </summary>
    /// <param name="val">Value.</param>
    public void AddDispDef(int val, bool doAnim = true)
    {
        // Defence always changes; the reaction below plays only when val is negative and doAnim is
        // true.
        dispDef += val;
        UpdateCardTxt();

        // Play anim if this is bad
        if ( val < 0)
            {
            // try to play dmg anim first
            // fall back to atk anim if you don't have it
            if ( doAnim )
            {
                // Prefers the dedicated damaged animator. Without one, it plays the end trigger of
                // the attack animator, and with neither nothing plays.
                if ( cotsNewDmgedAnim != null )
                {
                    cotsNewDmgedAnim.TriggerStart();
                }
                else if ( cotsNewAtkAnim != null )
                {
                    cotsNewAtkAnim.TriggerEnd();
                }
            }
        }
    }

    /// <summary>
    /// Adds the disp atk.
    /// </summary>
    /// <param name="val">Value.</param>
    public void AddDispAtk(int val)
    {
        // Adds to the shown attack and marks the text dirty.
        dispAtk += val;
        UpdateCardTxt();
    }

    /// <summary>
    /// Gets the parent trans for equipment.
    /// </summary>
    /// <returns>The trans.</returns>
    virtual public Transform GetEqParentTrans()
    {
        // Start fills eqParent from mullAnim's transform or this transform, so after Start this is
        // not null.
        return eqParent;
    }

    /// <summary>
    /// Subscribers are called by OnStartBoardResolution.
    /// </summary>
    public void AddOnResolveBoardStart( GlobalConsts.DelegateVoid del )
    {
        onResolveBoardStart += del;
    }

    /// <summary>
    /// Removes a subscriber added by AddOnResolveBoardStart.
    /// </summary>
    public void RemoveOnResolveBoardStart( GlobalConsts.DelegateVoid del )
    {
        onResolveBoardStart -= del;
    }

    /// <summary>
    /// True only when the global counter-attack switch is on and the attacker size matches this
    /// card's minion size.
    /// </summary>
    virtual public bool HasCounterAtkAgainst(int size)
    {
        if (!GlobalConsts.hasCounterAtk)
        {
            return false;
        }

        if (size == GetMinionSize())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Size of the bound card, or 1 when no card is bound.
    /// </summary>
    public int GetMinionSize()
    {
        if ( myCard == null )
        {
            return 1;
        }

        return myCard.GetMinionSize();
    }

    /// <summary>
    /// Positional size of the bound card, or 1 when no card is bound.
    /// </summary>
    public int GetMinionSizeForPos()
    {
        if ( myCard == null )
        {
            return 1;
        }

        return myCard.GetMinionSizeForPos();
    }

    /// <summary>
    /// Only minions carry statuses; other card types, or no card, give false.
    /// </summary>
    public bool HasStatus(CardBase.EffectsData.EFFECT eft, bool doPingEffect = false)
    {
        if (myCard == null ||
            myCard.type != CardBase.CARDTYPE.MINION)
        {
            return false;
        }
        return ((CardMinion)myCard).HasStatus(eft, doPingEffect);
    }

    /// <summary>
    /// Called when the play state is transitioning to resolve board.
    /// </summary>
    public void OnStartBoardResolution()
    {
        // Runs every subscriber, if there are any.
        if (onResolveBoardStart != null)
        {
            onResolveBoardStart();
        }
    }

    /// <summary>
    /// The base version does nothing.
    /// </summary>
    virtual public void OnEndCastTurn()
    {

    }

    /// <summary>
    /// True between SetTargetCursorToMe and the next release.
    /// </summary>
    public bool GetIsTargetting()
    {
        return isTargetting;
    }

    /// <summary>
    /// Pools the gem text but only deactivates the glow. Both references are then cleared, so a
    /// second call does nothing.
    /// </summary>
    public void RemoveGemCastTxt()
    {
        if (gemGlow != null)
        {
            gemGlow.SetActive( false );
        }

        if (txtCast != null)
        {
            ObjectPooling.S_ReturnObjToPool( txtCast.gameObject );
        }

        txtCast = null;
        gemGlow = null;
    }

    /// <summary>
    /// Pools the attack, defence and cost objects. The temp texts are only nulled.
    /// </summary>
    public void RemoveShields()
    {
        if (txtDef != null)
        {
            ObjectPooling.S_ReturnObjToPool( txtDef.gameObject );
        }

        if (txtAtk != null)
        {
            ObjectPooling.S_ReturnObjToPool( txtAtk.gameObject );
        }

        if (txtCast != null)
        {
            ObjectPooling.S_ReturnObjToPool( txtCast.gameObject );
        }

        txtDef = null;
        txtAtk = null;
        txtCast = null;
        txtTempDef = txtTempAtk = null;
    }

    /// <summary>
    /// Initializes a shield prefab onto a specific shield position
    /// pos: 0 = atk, 1 = def, 2 = cast
    /// </summary>
    /// <param name="prefab">Prefab.</param>
    /// <param name="pos">Position.</param>
    public void SetNewShield(GameObject prefab, int pos = 0, GameObject fxPrefab = null)
    {
        // empty prefab will just destroy the current shield
        if( prefab == null )
        {
            // A null prefab removes a shield. Position 0 clears attack, and any other position, 2
            // included, clears defence.
            TextBouncer oldTB;
            if( pos == 0 )
            {
                oldTB = txtAtk;
                txtAtk = null;
            }
            else
            {
                oldTB = txtDef;
                txtDef = null;
            }

            if( oldTB != null )
            {
                ObjectPooling.S_ReturnObjToPool( oldTB.gameObject );
            }

            return;
        }

        // Picks a parent for a new shield. Token slots are used when a token exists, the card-face
        // slots otherwise, and castPos for position 2 or any unknown position.
        Transform newParent;
        switch( pos )
        {
            case 0:
                if( currMinionToken != null )
                {
                    // An equipment card with a weapon mesh on its token hangs the attack shield on
                    // that mesh.
                    if( myCard.GetCardType() == CardBase.CARDTYPE.EQUIPMENT && currMinionToken.wpnMesh != null )
                    {
                        newParent = currMinionToken.wpnMesh.transform;
                    }
                    else
                    {
                        newParent = currMinionToken.leftShieldPos;
                    }
                }
                else
                {
                    newParent = cardLeftShieldPos;
                }
                break;
            case 1:
                if( currMinionToken != null )
                {
                    newParent = currMinionToken.rightShieldPos;
                }
                else
                {
                    newParent = cardRightShieldPos;
                }
                break;
            case 2:
            default:
                newParent = castPos;
                break;
        }

        // Local offset is zero unless an existing shield is being replaced.
        Vector3 localPos = Vector3.zero;
        TextBouncer oldTextBouncer;
        // make the new prefab, stick it somewhere:
        GameObject newObj = ObjectPooling.S_GetObjFromPool( prefab );
        // A missing slot falls back to this transform.
        if( newParent == null )
        {
            newParent = transform;
        }
        // The field is set to the new TextBouncer before the old object is pooled, so anything
        // reading it afterwards sees the new shield.
        TextBouncer newTB = newObj.GetComponent<TextBouncer>();

        switch( pos )
        {
            case 0:
                oldTextBouncer = txtAtk;
                txtAtk = newTB;
                break;
            case 1:
                oldTextBouncer = txtDef;
                txtDef = newTB;
                break;
            case 2:
            default:
                oldTextBouncer = txtCast;
                txtCast = newTB;
                break;
        }

        // Check the old one for a parent...
        if( oldTextBouncer != null )
        {
            // A replaced shield passes on its parent and local position, which overrides the slot
            // chosen above.
            newParent = oldTextBouncer.transform.parent;
            localPos = oldTextBouncer.transform.localPosition;
            ObjectPooling.S_ReturnObjToPool( oldTextBouncer.gameObject );
        }

        // once we have that, do it
        newObj.transform.SetParent( newParent );
        // Rotation and scale are reset so the pooled object matches its new parent.
        newObj.transform.localEulerAngles = Vector3.zero;
        newObj.transform.localPosition = localPos;
        newObj.transform.localScale = Vector3.one;

        // fx
        if( fxPrefab != null )
        {
            // The effect is placed at the new shield's text position in world space and only then
            // parented, so it keeps that world position.
            GameObject newFX = ObjectPooling.S_GetObjFromPool( fxPrefab );
            newFX.transform.position = newTB.GetTextPos();
            newFX.transform.eulerAngles = Vector3.zero;
            newFX.transform.SetParent( newParent );
        }

        // Marks the text dirty so the new shield gets its value in the next Update.
        UpdateCardTxt();
    }

    /// <summary>
    /// Uses the same position mapping as SetNewShield. It silently does nothing when that shield is
    /// missing or has no ThresholdChanger.
    /// </summary>
    public void TryUpdateShieldThreshold( int pos, int threshold )
    {
        ThresholdChanger tc = null;
        switch( pos )
        {
            case 0:
                tc = ( txtAtk != null ) ? txtAtk.GetComponent<ThresholdChanger>() : null;
                break;
            case 1:
                tc = ( txtDef != null ) ? txtDef.GetComponent<ThresholdChanger>() : null;
                break;
            case 2:
            default:
                tc = ( txtCast != null ) ? txtCast.GetComponent<ThresholdChanger>() : null;
                break;
        }

        if( tc != null )
        {
            tc.UpdateCheckThreshold( threshold );
        }
    }

    public void TryChangeShieldThresholdTexture( int pos, Texture texture )
    {
        // A null texture leaves the shield untouched.
        if( texture == null )
        {
            return;
        }

        ThresholdChanger tc = null;
        switch( pos )
        {
            case 0:
                tc = ( txtAtk != null ) ? txtAtk.GetComponent<ThresholdChanger>() : null;
                break;
            case 1:
                tc = ( txtDef != null ) ? txtDef.GetComponent<ThresholdChanger>() : null;
                break;
            case 2:
            default:
                tc = ( txtCast != null ) ? txtCast.GetComponent<ThresholdChanger>() : null;
                break;
        }


        // Only the first object of the first threshold is retextured, and each level of the check
        // guards against an empty array.
        if ( tc != null && 
            tc.thresholds != null &&
            tc.thresholds.Length > 0 &&
            tc.thresholds[0].gos != null &&
            tc.thresholds[0].gos.Length > 0 )
        {
            // Both the main texture and the emission map get the texture, so lit and emissive
            // parts match.
            MeshRenderer mr = tc.thresholds[0].gos[0].GetComponent<MeshRenderer>();
            if( mr != null )
            {
                mr.material.mainTexture = texture;
                mr.material.SetTexture( "_EmissionMap", texture );
            }
        }
    }

    /// <summary>
    /// Decides where added power flies to. With no card it goes to the effect anchor.
    /// </summary>
    public Transform GetAddPowerTrans()
    {
        if( myCard == null )
        {
            return GetFxTrans();
        }

        // if there's still cost left, it's the check!
        if( myCard.GetStat( CardBase.STAT.COSTLEFT ) - tempPowCount > 0 )
        {
            // Example: COSTLEFT 3 with tempPowCount 2 leaves 1, so power goes to the cost gem.
            // With tempPowCount 3 it leaves 0, and power goes to a shield.
            return GetShieldCastTrans();
        }

        // else it's the appropriate shield:
        if( GetBonusType() == 0 )
        {
            // Bonus type 0 means the card gains ATK, so the attack shield is used; otherwise the
            // defence shield.
            return GetShieldAtkTrans();
        }
        return GetShieldDefTrans();
    }

    /// <summary>
    /// Each shield getter falls back to this transform when its object is missing.
    /// </summary>
    public Transform GetShieldAtkTrans()
    {
        if( txtAtk == null )
        {
            return transform;
        }
        return txtAtk.transform;
    }

    public Transform GetShieldDefTrans()
    {
        if( txtDef == null )
        {
            return transform;
        }
        return txtDef.transform;
    }

    public Transform GetShieldCastTrans()
    {
        if( castPos == null )
        {
            return transform;
        }
        return castPos;
    }

    public Transform GetFxTrans()
    {
        if( fxPos == null )
        {
            return transform;
        }
        return fxPos;
    }

    /// <summary>
    /// Cards off the board always pass.
    /// </summary>
    virtual public bool CheckCardIntegrity()
    {
        if (!isOnBoard)
        {
            return true;
        }

        // On the board, a missing card or a FREE card fails.
        if (myCard == null ||
            myCard.type == CardBase.CARDTYPE.FREE)
        {
            return false;
        }

        // An inactive GameObject on the board also fails.
        if (!gameObject.activeSelf)
        {
            return false;
        }

        // Otherwise the card's own check decides.
        return myCard.CheckCardIntegrity(true);
    }

    /// <summary>
    /// Tap callbacks run after owner selection in OnTap. DiscardMe clears them all.
    /// </summary>
    public void AddOnTapCB(DelegateVoidCGO del)
    {
        onTapCB += del;
    }

    public void RemoveOnTapCB(DelegateVoidCGO del)
    {
        onTapCB -= del;
    }

    /// <summary>
    /// The base version is not a player card; DoAtkAnim uses this for the "AtkBack" trigger.
    /// </summary>
    virtual public bool IsPlayerCard()
    {
        return false;
    }

    /// <summary>
    /// The card's cast power, or 0 with no card.
    /// </summary>
    public int GetCastPower()
    {
        if (myCard == null)
        {
            return 0;
        }
        return myCard.GetCastPower();
    }

    /// <summary>
    /// 0 when the card adds to ATK or when no card is bound; 1 for any other stat.
    /// </summary>
    public int GetBonusType()
    {
        if (myCard == null)
        {
            return 0;
        }

        if (myCard.GetStatToAdd() == CardBase.STAT.ATK)
        {
            return 0;
        }

        return 1;
    }

    /// <summary>
    /// Alive means total defence above 0. No card counts as dead.
    /// </summary>
    virtual public bool GetIsAlive()
    {
        if (myCard == null)
        {
            return false;
        }
        return myCard.GetStat(CardBase.STAT.DEFTOTAL) > 0;
    }

    /// <summary>
    /// Empty string with no card.
    /// </summary>
    public String GetCardId()
    {
        if (myCard == null)
        {
            return String.Empty;
        }
        return myCard.cardId;
    }

    /// <summary>
    /// Falls back to the GameObject name with no card.
    /// </summary>
    public String GetCardName()
    {
        if (myCard != null)
        {
            return myCard.dispName;
        }

        return name;
    }

    /// <summary>
    /// Set by SetOnBoard, cleared by DiscardMe.
    /// </summary>
    public bool IsOnBoard()
    {
        return isOnBoard;
    }

    /// <summary>
    /// Only subscribes del to glowDel. It then receives every OnGlowMid step until step -1 clears
    /// all subscribers. The other arguments are not read here.
    /// </summary>
    public void TriggerCastGlow(GlobalConsts.DelegateInt del, bool useShortCast = false, bool ignoreAI = false)
    {
        if (del != null)
        {
            glowDel += del;
        }
    }

    /// <summary>
    /// Plays the "ATK" or "DEF" trigger on mullAnim, if one is assigned.
    /// </summary>
    public void TriggerAtkDefBounce(bool atk)
    {
        if (mullAnim != null)
        {
            if (atk)
            {
                mullAnim.TriggerStr("ATK");
            }
            else
            {
                mullAnim.TriggerStr("DEF");
            }
        }
    }

    /// <summary>
    /// Returns false only when no minion is bound; otherwise it buffs the card and returns true.
    /// </summary>
    virtual public bool DoBuff(int atk, int def, bool affectDef = false)
    {
        if (myCard == null || myCard.type != CardBase.CARDTYPE.MINION)
        {
            return false;
        }
        else
        {
            // The cast relies on the type check above.
            CardMinion cm = (CardMinion)myCard;
            cm.DoBuff(atk, def, affectDef);
            // Attack and defence gains each fire their own trigger, so one buff can play both.
            if (mullAnim != null)
            {
                if (atk > 0)
                {
                    mullAnim.TriggerStr("ATK");
                }
                if (def > 0)
                {
                    mullAnim.TriggerStr("DEF");
                }
            }

            // Effects spawn only for positive gains. Negative or zero values change the card but
            // show no effect.
            if( defaultBuffFX != null ) {
                // do one for atk and/or one for def?
                // probably just do one for each for now

                GameObject fxToUse = null;

                // Without an attack shield, the effect uses cardLeftShieldPos, which then has to
                // be assigned.
                if( atk > 0 ) {
                    fxToUse = ObjectPooling.S_GetObjFromPool( defaultBuffFX );
                    // they're hidden on the atk/def shields now...
                    // so do a quick thing if they aren't assigned:
                    if( txtAtk != null ) {
                        fxToUse.transform.position = txtAtk.transform.position;
                    } else {
                        fxToUse.transform.position = cardLeftShieldPos.position;
                    }
                }
                // The defence effect falls back to cardRightShieldPos when there is no defence
                // shield.
                if( def > 0 ) {
                    fxToUse = ObjectPooling.S_GetObjFromPool( defaultBuffFX );
                    if( txtDef != null ) {
                        fxToUse.transform.position = txtDef.transform.position;
                    } else {
                        fxToUse.transform.position = cardRightShieldPos.position;
                    }
                }
            }
        }
        // Reached only for minions.
        return true;
    }

    /// <summary>
    /// Rebuilds every text, bar and gem from the card and the display counters. Without force it
    /// just marks the text dirty, so several changes in one frame lead to one rebuild in Update.
    /// </summary>
    public virtual void UpdateCardTxt( bool force = false )
    {
        // Non-forced calls return here, before anything reads myCard.
        if( !force )
        {
            doUpdateCardTxt = true;
            return;
        }

        // old grimoire info
        if (txt != null)
        {
            // The legacy text needs a bound card.
            txt.text = myCard.dispName;

            // GetValues is read only when the card's values field is not null.
            if (myCard.values != null)
            {
                int[] tempInt = myCard.GetValues();
                txt.text += "\n";
                // Example: name "Imp" with values [2, 5] gives "Imp\n2 5 ", with a trailing space.
                for (int i = 0; i < tempInt.Length; i++)
                {
                    txt.text += tempInt[i] + " ";
                }
            }

            // Snapshot used by SetBonus to append the bonus line.
            oriText = txt.text;
        }

        // card durabilities
        if( txtWpnDurability != null ) {
            // Durability texts show the display counters, not the card's stats.
            txtWpnDurability.text = dispDurability.ToString();
        }
        if( txtArmDurability != null ) {
            txtArmDurability.text = dispArmDurability.ToString();
        }

        // durability frac bars
        if( wpnDurBar != null ) {
            // Bars get the fractions from GetDispWpnDurFrac and GetDispArmDurFrac.
            wpnDurBar.SetFillBarFrac( GetDispWpnDurFrac() );
        }
        if( armDurBar != null ) {
            armDurBar.SetFillBarFrac( GetDispArmDurFrac() );
        }

        // temp def / atk - MAYBE DISPLAY THESE?
        if( txtTempDef != null && useDispValues ) {
            // Temp texts are written only when useDispValues is on.
            txtTempDef.text = GetDispDefString();
        }
        if( txtTempAtk != null && useDispValues ) {
            txtTempAtk.text = GetDispAtkString();
        }
        // NEW FILLBARS
        if( fillbar != null ) {
            // Float division, so dispDef 3 with maximum 6 gives 0.5.
            fillbar.SetFillBarFrac( ( float )dispDef / ( float )GetDefMax() );
        }

        // new stuff here
        // if we have a card, update ATK/DEF/COSTLEFT
        if ( myCard != null )
        {
            // With useDispValues, attack shows the coloured display counter; otherwise the card's
            // own ATK string.
            if( txtAtk != null ) {
                if( useDispValues )
                {
                    txtAtk.text = GetDispAtkString();
                } else {
                    txtAtk.text = myCard.GetATKStr();
                }
            }

            if (txtDef != null) {
                if ( useDispValues )
                {
                    txtDef.text = GetDispDefString();
                } else
                {
                    txtDef.text = myCard.GetDEFStr();
                }
            }

            // cast only if not on the board and not hidden already and is not empty
            if (txtCast != null)
            {
                // In hand, or in spellbook mode, the gem shows the cost. On the board otherwise it
                // goes back to the pool and the reference is cleared, so later refreshes skip it.
                if ( !isOnBoard || spellbookMode )
                {
                    txtCast.text = myCard.GetCastingCostStr();

                    // if card cost is not 0, but we have no cost left
                    // basically, don't show charge number, this is just a gem / shield / temp display
                    if ( myCard.GetStat( CardBase.STAT.COST ) > 0 &&
                        myCard.GetStat( CardBase.STAT.COSTLEFT ) <= 0 )
                    {
                        // A card with a cost that is fully paid hides its gem and stops the charge
                        // animation.
                        if( txtCast.animController != null )
                        {
                            txtCast.animController.SetPlaying( false );
                        }
                        txtCast.gameObject.SetActive( false );
                    } else
                    {
                        // The gem shows while cost remains or when the cost is 0.
                        txtCast.gameObject.SetActive( true );

                        // charge bar stuff
                        if( txtCast.animController != null )
                        {
                            // The charge bar fills by the fraction paid. Cost 4 with COSTLEFT 1
                            // gives (4 - 1) / 4 = 0.75. A zero-cost card leaves the bar as it is.
                            float cardCost = myCard.GetStat( CardBase.STAT.COST );
                            if( cardCost > 0 )
                            {
                                // The result is a float because cardCost is a float.
                                txtCast.animController.SetTarget(
                                    ( cardCost - myCard.GetStat( CardBase.STAT.COSTLEFT ) ) / cardCost );
                                txtCast.animController.SetPlaying( true );
                            }
                        }
                    }
                }
                else
                {
                    if (txtCast != null)
                    {
                        ObjectPooling.S_ReturnObjToPool(txtCast.gameObject);
                    }
                    txtCast = null;
                }
            }
        }
    }

    /// <summary>
    /// Sets the owner here and on the bound card, if there is one.
    /// </summary>
    public void SetOwner(MagicSchoolPlayerController own)
    {
        owner = own;

        if (myCard != null)
        {
            myCard.SetOwner(own);
        }
    }

    /// <summary>
    /// Puts the card into its real owner's discard pile and unbinds it. Removal happens now, or
    /// after removeTimerMax seconds when doTimed is true.
    /// </summary>
    public virtual void DiscardMe( bool doTimed = false )
    {
        // With no card, or no real owner, nothing is put into a discard pile; the cleanup below
        // still runs.
        if (myCard != null &&
            myCard.GetRealOwner() != null)
        {
            myCard.GetRealOwner().PutCardIntoDiscard(myCard);
            Debug.Log("Destroying " + myCard.GetCardGameId());
        }

        // cleanup
        onTapCB = null;
        // Callbacks, the attack animator reference and the card are dropped first, so later steps
        // and getters see no card.
        cardAtkAnims = null;
        myCard = null;
        // Stored so RemoveCardFromGame knows whether to spawn the death explosion and camera
        // shake.
        doTimedRemoval = doTimed;
        isOnBoard = false;
        glowDel = null;

        // An immediate removal pools the GameObject at once, and the cleanup lines below still run
        // on the pooled instance.
        if (!doTimed)
        {
            RemoveCardFromGame();
        }
        else
        {
            // A timed removal counts down in Update through UpdateRemove.
            updateDel = UpdateRemove;
            removeTimer = removeTimerMax;
        }

        // cleanup for the old Acid Burst bug
        if( currAddGlowInfo != null ) {
            // Pools any add-glow still alive, so it does not outlast the card.
            currAddGlowInfo.aec.ClearEvents();
            ObjectPooling.S_ReturnObjToPool( currAddGlowInfo.go );
        }
        // Always cleared, whether or not a glow existed.
        currAddGlowInfo = null;

        // temp stuff cleanup:
        dispDef = dispAtk = 0;
        // Display counters were zeroed just above. Dropping these references stops later refreshes
        // from writing into objects that may be reused.
        txtTempDef = null;
        fillbar = null;
    }

    /// <summary>
    /// The explosion spawns here only for an immediate removal; a timed removal spawns its own in
    /// RemoveCardFromGame.
    /// </summary>
    public virtual void DestroyMe( bool doTimedRemoval = false, bool onFxPos = true )
    {
        // onFxPos picks fxPos, which Awake guarantees, or this object's position.
        if (!doTimedRemoval &&
            explosionPrefab != null)
        {
            GameObject newExp = ObjectPooling.S_GetObjFromPool(explosionPrefab);

            if(onFxPos)
            {
                newExp.transform.position = fxPos.position;
            }
            else
            {
                newExp.transform.position = transform.position;
            }
        }

        // A bound card handles its own destruction; with no card the controller discards itself.
        if (myCard != null)
        {
            myCard.DestroyMe();
        }
        else
        {
            // Passes the timing choice on to DiscardMe.
            DiscardMe(doTimedRemoval);
        }
    }

    /// <summary>
    /// Needs a bound card.
    /// </summary>
    virtual public void Heal(int val)
    {
        myCard.Heal(val);
    }

    /// <summary>
    /// The base version returns this transform's world position.
    /// </summary>
    public virtual Vector3 GetPos()
    {
        return transform.position;
    }

    /// <summary>
    /// Only toggles cardMeshes, when assigned.
    /// </summary>
    public void HideCard(bool hide = true)
    {
        if( cardMeshes != null ) {
            cardMeshes.SetActive( !hide );
        }
    }

    /// <summary>
    /// The current token's manager, or null when no token has been made.
    /// </summary>
    public MinionTokenPrefabManager GetMinionToken()
    {
        return currMinionToken;
    }

    /// <summary>
    /// Turns the card into a token. A size of -1 means the card's own minion size. Any old token
    /// goes back to the pool first.
    /// </summary>
    public void SetMinionToken( int size = -1, bool isPlayer = false)
    {
        // With no card, a negative size stays negative, which counts as regular size below.
        if (size < 0 && myCard != null)
        {
            size = myCard.GetMinionSize();
        }
        if ( currMinionToken != null )
        {
            ObjectPooling.S_ReturnObjToPool( currMinionToken.gameObject );
        }

        // cardMeshes has to be assigned here, unlike in HideCard.
        cardMeshes.SetActive( false );
        // Makes sure a frame set is chosen before its token prefabs are read.
        CheckCurrEmoFrame();
        GameObject newMinToken;
        // Champion first, then regular for sizes up to 1, then large.
        if( isPlayer )
        {
            newMinToken = ObjectPooling.S_GetObjFromPool( currEmoFrame.championToken );
        }
        else if ( size <= 1 )
        {
            newMinToken = ObjectPooling.S_GetObjFromPool( currEmoFrame.minionTokenRegular );
        }
        else
        {
            newMinToken = ObjectPooling.S_GetObjFromPool( currEmoFrame.minionTokenLarge );
        }
        // Parented to minionTokenPos, which Start fills in when unassigned.
        newMinToken.transform.SetParent( minionTokenPos.transform );
        // A chained assignment: position and rotation both become zero.
        newMinToken.transform.localPosition = 
            newMinToken.transform.localEulerAngles = 
            Vector3.zero;
        newMinToken.transform.localScale = Vector3.one;

        currMinionToken = newMinToken.GetComponent<MinionTokenPrefabManager>();
        // A prefab without MinionTokenPrefabManager stays parented, but shields and glows stay
        // where they are.
        if( currMinionToken == null )
        {
            return;
        }

        // The token's eqAndToken copies this controller's eqAndTokenTogether setting.
        currMinionToken.eqAndToken = eqAndTokenTogether;

        // The token's mesh shows the card's minion texture, also as its emission map.
        if( currMinionToken.minionMesh != null )
        {
            currMinionToken.minionMesh.material.mainTexture = myCard.GetMinionTexture();
            currMinionToken.minionMesh.material.SetTexture( "_EmissionMap", myCard.GetMinionTexture() );
        }

        // Attack and defence shields move from the card face onto the token.
        MoveShieldsToTokenPos();

        // replace our glows?
        if( currMinionToken.selectGlows != null && currMinionToken.selectGlows.Length >= glows.Length )
        {
            // The token's selectGlows are used only when there are at least as many as the current
            // glows. Current glows are switched off first and kept in oldGlows for
            // RemoveCardFromGame.
            ResetGlows();
            oldGlows = glows;
            glows = currMinionToken.selectGlows;
        }
    }

    /// <summary>
    /// Puts the token back under minionTokenPos with a zeroed local transform, undoing
    /// SetMinionTokenToGlowPos.
    /// </summary>
    public void SetMinionTokenToRealPos()
    {
        if( currMinionToken == null )
        {
            return;
        }

        GameObject minToken = currMinionToken.gameObject;
        minToken.transform.SetParent( minionTokenPos.transform );
        minToken.transform.localPosition = minToken.transform.localEulerAngles = Vector3.zero;
        minToken.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Moves the token under the glow anchor for its size. This local glowPos hides the field of
    /// the same name.
    /// </summary>
    public void SetMinionTokenToGlowPos()
    {
        if( currMinionToken == null )
        {
            return;
        }

        // Reads the card's minionSize field directly, so a card has to be bound.
        Transform glowPos = minionGlowPos;
        if( myCard.minionSize > 1 )
        {
            glowPos = minionGlowPosLarge;
        }

        // With no anchor for that size the token stays where it is.
        if( glowPos == null )
        {
            return;
        }

        GameObject minToken = currMinionToken.gameObject;
        minToken.transform.SetParent( glowPos );
        minToken.transform.localPosition = minToken.transform.localEulerAngles = Vector3.zero;
        minToken.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Moves each shield only when the token has the matching slot. The offsets are zeroed so the
    /// shields sit on the slot.
    /// </summary>
    public void MoveShieldsToTokenPos()
    {
        if( currMinionToken == null )
        {
            return;
        }

        // move shields
        if( txtAtk != null && currMinionToken.leftShieldPos != null )
        {
            // An equipment card's attack shield goes on the token's weapon mesh when there is one.
            if( myCard.GetCardType() == CardBase.CARDTYPE.EQUIPMENT && currMinionToken.wpnMesh != null )
            {
                txtAtk.transform.SetParent( currMinionToken.wpnMesh.transform );
            }
            else
            {
                txtAtk.transform.SetParent( currMinionToken.leftShieldPos );
            }
            txtAtk.transform.localPosition = txtAtk.transform.localEulerAngles = Vector3.zero;
            txtAtk.transform.localScale = Vector3.one;
        }
        // The defence shield follows the token's right slot.
        if( txtDef != null && currMinionToken.rightShieldPos != null )
        {
            txtDef.transform.SetParent( currMinionToken.rightShieldPos );
            txtDef.transform.localPosition = txtDef.transform.localEulerAngles = Vector3.zero;
            txtDef.transform.localScale = Vector3.one;
        }
    }


    /// <summary>
    /// Marks the card as on the board, which stops casting and stops cost gem updates outside
    /// spellbook mode.
    /// </summary>
    public void SetOnBoard(bool doMinionMeshes = true)
    {
        isOnBoard = true;

        // The animator's OnBoard flag is set only when mullAnim is assigned.
        if (mullAnim != null)
        {
            mullAnim.SetBool(strOnBoard, true);
        }

        // Passing false keeps the card face and makes no token.
        if (doMinionMeshes)
        {
            SetMinionToken();

            if( cardMeshes != null )
            {
                cardMeshes.SetActive( false );
            }
        }
    }

    /// <summary>
    /// False with no card or once on the board; otherwise the card decides.
    /// </summary>
    public bool CanCast()
    {
        if (myCard == null || isOnBoard)
        {
            return false;
        }

        return myCard.CanCast();
    }

    /// <summary>
    /// The card's ADDPOWER stat, or 0 with no card.
    /// </summary>
    public int GetCardAddPower()
    {
        if (myCard == null)
        {
            return 0;
        }

        return myCard.GetStat(CardBase.STAT.ADDPOWER);
    }

    /// <summary>
    /// The card's cost field, not its current COST stat; 0 with no card.
    /// </summary>
    public int GetCardCost()
    {
        if (myCard == null)
        {
            return 0;
        }

        return myCard.cost;
    }

    /// <summary>
    /// Remaining cost from the card, or 0 with no card.
    /// </summary>
    public int GetCardCostLeft()
    {
        if (myCard == null)
        {
            return 0;
        }

        return myCard.GetStat(CardBase.STAT.COSTLEFT);
    }

    public CardBase GetCard()
    {
        return myCard;
    }

    /// <summary>
    /// With no card, immune targets are allowed.
    /// </summary>
    public bool CanTargetImmune()
    {
        if (myCard == null)
        {
            return true;
        }

        return myCard.CanTargetImmune();
    }

    /// <summary>
    /// A controller with no card reports SPELL.
    /// </summary>
    public CardBase.CARDTYPE GetCardType()
    {
        if (myCard == null)
        {
            return CardBase.CARDTYPE.SPELL;
        }
        return myCard.GetCardType();
    }

    /// <summary>
    /// Init and load the CardBase derived card
    /// </summary>
    /// <param name="card">Card.</param>
    /// make sure arraries are > 0
    virtual public void Init( CardBase card )
    {
        // Binding over an existing card is allowed, and only logs a warning.
        if (myCard != null)
        {
            Debug.LogWarning("Swapping old with new " + myCard.GetOwner() + " " + card);
        }

        // Prepare this card
        card.Reset();

        // hmm... thoughts...
        RemoveShields();

        // Glows and frames from any earlier card are cleared before the new card is bound.
        ResetGlows();
        FlushFrameGOList();

        // Binds both ways, so the card can reach this controller.
        myCard = card;
        card.SetCardGO( this );
        // Targeting state and bonus start fresh for each new card.
        currBonus = 0f;
        isTargetting = false;

        // CotS Info change:
        NewInitStuff( card );

        // new values
        if( useDispValues )
        {
            // Display counters start at the card's base ATK and DEF.
            dispAtk = card.GetStat( CardBase.STAT.ATK );
            dispDef = card.GetStat( CardBase.STAT.DEF );
        }

        // An empty gem array means no cost gem.
        if (castingCostGemPrefabs.Length > 0)
        {
            // Slot 0 serves white and any other colour, and any colour whose slot is missing. A
            // red card with two prefabs gets slot 0.
            GameObject thisGem = castingCostGemPrefabs[0];
            switch (card.GetGemColor())
            {
                case CardBase.GEMCOL.BLUE:
                    if (castingCostGemPrefabs.Length > 1)
                    {
                        thisGem = castingCostGemPrefabs[1];
                    }
                    break;
                case CardBase.GEMCOL.RED:
                    if (castingCostGemPrefabs.Length > 2)
                    {
                        thisGem = castingCostGemPrefabs[2];
                    }
                    break;
                case CardBase.GEMCOL.PURPLE:
                    if (castingCostGemPrefabs.Length > 3)
                    {
                        thisGem = castingCostGemPrefabs[3];
                    }
                    break;
            }

            // A null entry in the chosen slot means no gem.
            if (thisGem != null)
            {
                // test for mana boost:
                if (card.HasAugment(CardAugments.BOOST.MANA))
                {
                    // A mana-boosted card uses the prefab's altGO when it has one.
                    TextBouncer tb = thisGem.GetComponent<TextBouncer>();
                    if (tb != null && tb.altGO != null)
                    {
                        thisGem = tb.altGO;
                    }
                }

                // The gem sits under castPos, or under this transform, with a zeroed local
                // transform.
                GameObject gemOb = ObjectPooling.S_GetObjFromPool(thisGem);
                if (castPos != null)
                {
                    gemOb.transform.SetParent(castPos);
                }
                else
                {
                    gemOb.transform.SetParent(transform);
                }
                gemOb.transform.localPosition = Vector3.zero;
                gemOb.transform.localEulerAngles = Vector3.zero;
                gemOb.transform.localScale = Vector3.one;
                // txtCast is set here, after RemoveShields cleared it earlier in Init.
                txtCast = gemOb.GetComponent<TextBouncer>();
                TextBouncerWithGO twg = gemOb.GetComponent<TextBouncerWithGO>();
                if (twg != null)
                {
                    gemGlow = twg.addGO;
                }
            }
        }

        // The charge glow follows the shield that will receive bonus power. With no matching
        // shield or animator it is null, and SetBonus skips the glow.
        if (GetBonusType() == 0)
        {
            if (txtAtk != null && txtAtk.animController != null)
            {
                chargeGlowAnim = txtAtk.animController;
            }
            else
            {
                chargeGlowAnim = null;
            }
        }
        else
        {
            if (txtDef != null && txtDef.animController != null )
            {
                chargeGlowAnim = txtDef.animController;
            }
            else
            {
                chargeGlowAnim = null;
            }
        }

        // Marks the text dirty; the first real refresh happens in the next Update.
        UpdateCardTxt();

        isEQCard = card.GetCardType() == CardBase.CARDTYPE.EQUIPMENT;

        //cardinfo exch stuff
        if ( card.HasAugment() )
        {
            // Cards with any augment light glow slot 3, if glows has that many entries.
            SetGlow( true, 3 );
        }
    }

    /// <summary>
    /// Rebuilds the cost gem for the bound card, for example after its colour or augment changes.
    /// Needs a bound card.
    /// </summary>
    public void ReCheckGem()
    {
        // The old gem is pooled first, so there is never more than one.
        RemoveGemCastTxt();

        if (castingCostGemPrefabs.Length > 0)
        {
            GameObject thisGem = castingCostGemPrefabs[0];
            switch (myCard.GetGemColor())
            {
                case CardBase.GEMCOL.BLUE:
                    if (castingCostGemPrefabs.Length > 1)
                    {
                        thisGem = castingCostGemPrefabs[1];
                    }
                    break;
                case CardBase.GEMCOL.RED:
                    if (castingCostGemPrefabs.Length > 2)
                    {
                        thisGem = castingCostGemPrefabs[2];
                    }
                    break;
                case CardBase.GEMCOL.PURPLE:
                    if (castingCostGemPrefabs.Length > 3)
                    {
                        thisGem = castingCostGemPrefabs[3];
                    }
                    break;
            }

            if (thisGem != null)
            {
                // test for mana boost:
                if (myCard.HasAugment(CardAugments.BOOST.MANA))
                {
                    TextBouncer tb = thisGem.GetComponent<TextBouncer>();
                    if (tb != null && tb.altGO != null)
                    {
                        thisGem = tb.altGO;
                    }
                }

                GameObject gemOb = ObjectPooling.S_GetObjFromPool(thisGem);
                if (castPos != null)
                {
                    gemOb.transform.SetParent(castPos);
                }
                else
                {
                    gemOb.transform.SetParent(transform);
                }
                gemOb.transform.localPosition = Vector3.zero;
                gemOb.transform.localEulerAngles = Vector3.zero;
                gemOb.transform.localScale = Vector3.one;
                txtCast = gemOb.GetComponent<TextBouncer>();
                TextBouncerWithGO twg = gemOb.GetComponent<TextBouncerWithGO>();
                if (twg != null)
                {
                    gemGlow = twg.addGO;
                }
                else
                {
                    // Here, unlike Init, a gem without a glow child clears gemGlow.
                    gemGlow = null;
                }
            }
        }
    }

    /// <summary>
    /// Builds the CotS face: name, description, frames, portrait art, shield prefabs and the
    /// add-glow. Without txtName it does nothing, and with txtName it needs txtCardDesc too.
    /// </summary>
    public void NewInitStuff(CardBase card)
    {
        if( txtName == null )
        {
            return;
        }

        // textMesh things:
        txtName.text = card.dispName;
        txtCardDesc.text = card.description;

        // Element index, checked against the frame array below.
        int ele = (int)card.element;

        // we bail real quick because we're probably an InGamePlayerCard
        // that won't have any art
        if( emoFrames == null )
        {
            // With no frame sets, the name and description are the only things built.
            return;
        }

        // Spells of subtype 1 to 4 clear this below and get no attack shield.
        bool doAttackPrefab = true;
        int subType = card.GetSubType();
        CardBase.CARDTYPE cardType = card.GetCardType();

        // frames
        if( frameGOList == null )
        {
            // The list is created once and reused after that.
            frameGOList = new List<GameObject>();
        }
        else
        {
            FlushFrameGOList();
        }

        // The spell portrait is the default when no case below picks another.
        MeshRenderer toShowPort = cdPortSpel;
        GameObject newFrame = null;

        // nipping potential issues in the bud
        if( ele < 0 || ele >= emoFrames.Length )
        {
            // Out-of-range elements use set 0. With 3 sets, element 5 or -1 becomes 0.
            ele = 0;
        }

        // Also kept as currEmoFrame for SetMinionToken.
        EmotionFrames theseFrames = emoFrames[ele];
        currEmoFrame = theseFrames;

        // show and update
        switch( cardType )
        {
            // we're the same as having an AtkPrefab.
            case CardBase.CARDTYPE.SPELL:
                // Spells use the spell portrait even without a spell top frame.
                toShowPort = cdPortSpel;
                if( theseFrames.cardTopSpell != null )
                {
                    newFrame = ObjectPooling.S_GetObjFromPool( theseFrames.cardTopSpell );
                }

                // Spell subtypes 1 to 4 suppress the attack shield; any other subtype keeps it.
                switch( subType )
                {
                    // all atk/def prefabs will be the same
                    // CotS params
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        doAttackPrefab = false;
                        break;
                }
                break;
            case CardBase.CARDTYPE.MINION:
                // "large" minions will have a different frame
                if( card.GetMinionSize() > 1 && theseFrames.cardTopCreatureLarge != null )
                {
                    // Large minions use the large frame and portrait only when that frame exists;
                    // otherwise the regular one.
                    newFrame = ObjectPooling.S_GetObjFromPool( theseFrames.cardTopCreatureLarge );
                    toShowPort = cdPortCreaLarge;
                }
                else if ( theseFrames.cardTopCreature != null )
                {
                    newFrame = ObjectPooling.S_GetObjFromPool( theseFrames.cardTopCreature );
                    toShowPort = cdPortCrea;
                }
                break;
            case CardBase.CARDTYPE.EQUIPMENT:
                // Equipment subtype 0 is a weapon; any other subtype uses the armour frame.
                if( subType == 0 &&
                    theseFrames.cardTopWeapon != null )
                {
                    newFrame = ObjectPooling.S_GetObjFromPool( theseFrames.cardTopWeapon);
                    toShowPort = cdPortWpn;
                } else if ( theseFrames.cardTopArmor != null )
                {
                    newFrame = ObjectPooling.S_GetObjFromPool( theseFrames.cardTopArmor);
                    toShowPort = cdPortArm;
                }
                break;
        }

        // The top frame hangs under the chosen portrait, which is switched on, and is listed for
        // FlushFrameGOList.
        if( newFrame != null )
        {
            newFrame.transform.SetParent( toShowPort.transform );
            newFrame.transform.localPosition = Vector3.zero;
            newFrame.transform.localEulerAngles = Vector3.zero;
            newFrame.transform.localScale = Vector3.one;

            frameGOList.Add( newFrame );
            toShowPort.gameObject.SetActive( true );
        }

        // everything uses the same bottom frame
        if( theseFrames.cardBtm != null )
        {
            // The bottom frame goes under the same portrait as the top frame.
            newFrame = ObjectPooling.S_GetObjFromPool( theseFrames.cardBtm );
            newFrame.transform.SetParent( toShowPort.transform );
            newFrame.transform.localPosition = Vector3.zero;
            newFrame.transform.localEulerAngles = Vector3.zero;
            newFrame.transform.localScale = Vector3.one;

            frameGOList.Add( newFrame );
        }

        // hide the card portrait, and hide the art not in use
        if( cdPortSpel != null &&
            card.GetCardType() != CardBase.CARDTYPE.SPELL )
        {
            // Portraits not matching the card type are switched off. The matching ones were
            // switched on above only when a top frame was made.
            cdPortSpel.gameObject.SetActive( false );
        }

        // Minion portraits are hidden for non-minions.
        if( card.GetCardType() != CardBase.CARDTYPE.MINION )
        {
            if( cdPortCrea != null ) {
                cdPortCrea.gameObject.SetActive( false );
            }
            if( cdPortCreaLarge != null ) {
                cdPortCreaLarge.gameObject.SetActive( false );
            }
        }

        // Weapon and armour portraits are hidden for non-equipment cards.
        if( card.GetCardType() != CardBase.CARDTYPE.EQUIPMENT )
        {
            if(cdPortWpn != null ) {
                cdPortWpn.gameObject.SetActive( false );
            }
            if ( cdPortArm != null )
            {
                cdPortArm.gameObject.SetActive( false );
            }
        }

        // Puts the card art on the active portrait and hides its sibling.
        switch( card.GetCardType() )
        {
            case CardBase.CARDTYPE.SPELL:
                if( cdPortSpel != null ) {
                    cdPortSpel.material.mainTexture = card.imageTexture;
                }
                break;
            case CardBase.CARDTYPE.EQUIPMENT:
                // Subtype 0 shows weapon art and hides armour; otherwise the reverse.
                if( card.GetSubType() == 0 ) {
                    if( cdPortWpn != null ) {
                        cdPortWpn.material.mainTexture = card.imageTexture;
                    }
                    if( cdPortArm != null ) {
                        cdPortArm.gameObject.SetActive( false );
                    }
                } else {
                    if( cdPortArm != null ) {
                        cdPortArm.material.mainTexture = card.imageTexture;
                    }
                    if( cdPortWpn != null ) {
                        cdPortWpn.gameObject.SetActive( false );
                    }
                }
                break;
            case CardBase.CARDTYPE.MINION:
                // Small minions, or large ones that fell back to the regular frame, show art on
                // the regular portrait.
                if( card.GetMinionSize() <= 1 || toShowPort == cdPortCrea ) {
                    if( cdPortCrea != null ) {
                        cdPortCrea.material.mainTexture = card.imageTexture;
                    }
                    if( cdPortCreaLarge != null ) {
                        cdPortCreaLarge.gameObject.SetActive( false );
                    }
                } else {
                    if( cdPortCreaLarge != null ) {
                        cdPortCreaLarge.material.mainTexture = card.imageTexture;
                    }
                    if( cdPortCrea != null ) {
                        cdPortCrea.gameObject.SetActive( false );
                    }
                }
                break;
        }

        // atk and def
        Transform shieldPos;
        // The attack shield is made when allowed and the card has an attack prefab, then placed at
        // cardLeftShieldPos or, failing that, this transform.
        GameObject atkObj = card.GetAtkPrefab( false );
        if( doAttackPrefab && atkObj != null )
        {
            newFrame = ObjectPooling.S_GetObjFromPool( atkObj );
            shieldPos = cardLeftShieldPos;
            if( shieldPos != null )
            {
                newFrame.transform.SetParent( shieldPos );
            } else
            {
                newFrame.transform.SetParent( transform );
            }
            newFrame.transform.localPosition = Vector3.zero;
            newFrame.transform.localEulerAngles = Vector3.zero;
            newFrame.transform.localScale = Vector3.one;
            txtAtk = newFrame.GetComponent<TextBouncer>();
        }

        GameObject defObj = card.GetDefPrefab( false );
        // The defence shield is made only when the card has a prefab and DEF above 0.
        if( defObj != null && card.GetStat(CardBase.STAT.DEF) > 0 )
        {
            newFrame = ObjectPooling.S_GetObjFromPool( defObj );
            shieldPos = cardRightShieldPos;
            if( shieldPos != null ) {
                newFrame.transform.SetParent( shieldPos );
            } else {
                newFrame.transform.SetParent( transform );
            }
            newFrame.transform.localPosition = Vector3.zero;
            newFrame.transform.localEulerAngles = Vector3.zero;
            newFrame.transform.localScale = Vector3.one;
            txtDef = newFrame.GetComponent<TextBouncer>();
        }

        // new tech for moving cards around
        // might be totally replaced or not when everything else is squared away...
        // for only needing this here?  seems a bit redundant but w.e

        GameObject prefabGloAnimGO = null;
        // The add-glow prefab is chosen by card type, using the same weapon and armour split as
        // the portraits.
        switch( card.type )
        {
            case CardBase.CARDTYPE.SPELL:
                prefabGloAnimGO = animSpellCast;
                break;
            case CardBase.CARDTYPE.MINION:
                prefabGloAnimGO = animCreatureCast;
                break;
            case CardBase.CARDTYPE.EQUIPMENT:
                // left atk is a weapon, right def is an armor piece
                if( card.GetSubType() == 0 )
                {
                    prefabGloAnimGO = animWpnCast;
                }
                else
                {
                    prefabGloAnimGO = animArmorCast;
                }
                break;
        }

        // new anims for card powerup glows, hidden until reshuffling
        if( prefabGloAnimGO != null )
        {
            // A fresh GlowInfo per card.
            newFrame = ObjectPooling.S_GetObjFromPool( prefabGloAnimGO );

            GlowInfo tempGI = new GlowInfo();
            tempGI.go = newFrame;
            tempGI.aec = newFrame.GetComponent<AnimEventController>();
            // Falls back to a child animator when the root has none.
            if( tempGI.aec == null )
            {
                tempGI.aec = newFrame.GetComponentInChildren<AnimEventController>();
            }

            // Without an animator the glow cannot be driven, so it goes straight back to the pool
            // and no add-glow is kept.
            if( tempGI.aec == null )
            {
                ObjectPooling.S_ReturnObjToPool( newFrame );
                currAddGlowInfo = null;
            }
            else
            {
                // Parented under glowPos with a zeroed local transform.
                newFrame.transform.SetParent( glowPos );
                newFrame.transform.localEulerAngles = Vector3.zero;
                newFrame.transform.localPosition = Vector3.zero;
                newFrame.transform.localScale = Vector3.one;

                // Hidden until OnGlowMid receives step 0.
                newFrame.SetActive(false);

                // The glow's own end events come back through OnGlowMid too.
                tempGI.aec.AddOnEndCB( OnGlowMid );
                currAddGlowInfo = tempGI;
            }
        }
    }

	/// <summary>
	/// this is used to fake out position for followers, so the visual will always be correct, without throwing animation off
	/// </summary>
	public void DetachAddGlow()
	{
		// No add-glow, nothing to detach.
		if (currAddGlowInfo == null)
			return;

		// Unparented, so it keeps its world position while the card moves.
		currAddGlowInfo.go.transform.SetParent(null);
	}

	/// <summary>
	/// Add the bonus.
	/// </summary>
	/// <param name="val">Value.</param>
	public void AddBonus(float val)
    {
        // Adds to the stored bonus and applies the total.
        SetBonus(currBonus + val);
    }

    /// <summary>
    /// Sets the bonus.
    /// </summary>
    /// <param name="val">Value.</param>
    public void SetBonus(float val)
    {
        // The stored value stays fractional; only the card sees the rounded one.
        currBonus = val;

        if (myCard != null)
        {
            // Mathf.RoundToInt rounds halves to even, so 2.5 sends 2 and 3.5 sends 4.
            bool powerSet = myCard.SetCastPower( Mathf.RoundToInt(currBonus) );
            UpdateCardTxt();
            // When the card accepts the power, the receiving shield bounces and the charge glow
            // updates. Otherwise mullAnim plays "GEM".
            if (powerSet)
            {
                // Any added power turns the charge glow fully on, and none turns it off.
                float addPower = myCard.GetStat(CardBase.STAT.ADDPOWER);
                // The bounce follows the stat the card adds to, like GetBonusType.
                if (myCard.GetStatToAdd() == CardBase.STAT.ATK)
                {
                    TriggerAtkDefBounce(true);
                }
                else
                {
                    TriggerAtkDefBounce(false);
                }

                // The charge glow changes only while the card is in hand.
                if( !isOnBoard &&
                    chargeGlowAnim != null ) {
                    if( addPower > 0 )
                    {
                        chargeGlowAnim.SetTarget( 1f );
                    }
                    else
                    {
                        chargeGlowAnim.SetTarget( 0f );
                    }
                    chargeGlowAnim.SetPlaying( true );
                }
            }
            else if (mullAnim != null)
            {
                // Rejected power plays the "GEM" trigger instead.
                mullAnim.TriggerStr("GEM");
            }
        }

        // The legacy text becomes oriText plus a line such as "+1.5", because {0:N1} keeps one
        // decimal.
        if (txt != null)
        {
            // old mostly unused stuff
            txt.text = string.Format(oriText + "\n+{0:N1}", currBonus);
        }
    }

    // Use for ending targetting
    /// <summary>
    /// Ons the release.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    public void OnRelease(object sender, GestureStateChangeEventArgs e)
    {
        // Only the Ended state does anything, and nothing happens while the game is paused.
        switch (e.State)
        {
            case Gesture.GestureState.Ended:
                if (GlobalConsts.gamePause)
                {
                    return;
                }

                // Pan targeting is stopped only if a pan was in progress.
                if (isPanning && owner != null)
                {
                    owner.StopPanTargetting();
                }
                // The cursor is told about the release whenever one exists, even without panning.
                if (TargettingCursor.tc != null)
                {
                    TargettingCursor.tc.OnTargettingRelease();
                }
                // Both flags reset, so the next pan starts targeting again.
                isTargetting = false;
                isPanning = false;
                break;
        }
    }

    /// <summary>
    /// What happens when we get tapped.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    public void OnTap(object sender, GestureStateChangeEventArgs e)
    {
        // Only Ended counts as a tap; the other states are ignored.
        switch (e.State)
        {
            case Gesture.GestureState.Recognized:
                break;
            case Gesture.GestureState.Failed:
                break;
            case Gesture.GestureState.Cancelled:
                break;
            case Gesture.GestureState.Ended:
                // Taps are ignored while the game is paused.
                if (GlobalConsts.gamePause)
                {
                    return;
                }

                Debug.Log("ONTAP " + name);

                // The main player's card is selected and confirmed in one step.
                if (owner != null)
                {
                    if (owner.isMainPlayer)
                    {
                        owner.SelectCard(this);
                        owner.ConfirmSelect();
                    }
                }
                // Tap callbacks fire for any owner, or with no owner at all.
                if (onTapCB != null)
                {
                    onTapCB(this);
                }

                break;
        }
    }

    public void OnPress(object sender, GestureStateChangeEventArgs e)
    {
        // A press selects, confirms and shows the card in the view slot. This needs the main
        // player and the owner's permission to choose a cast.
        switch (e.State)
        {
            case Gesture.GestureState.Recognized:
                break;
            case Gesture.GestureState.Failed:
                break;
            case Gesture.GestureState.Cancelled:
                break;
            case Gesture.GestureState.Ended:
                if (GlobalConsts.gamePause)
                {
                    return;
                }

                if (owner != null)
                {
                    if (owner.CanChooseCast() && owner.isMainPlayer )
                    {
                        owner.SelectCard(this);
                        owner.ConfirmSelect();
                        owner.SelectedCardToViewCardPos();
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Starts targeting from this card. The cursor end moves on later pans.
    /// </summary>
    public void SetTargetCursorToMe()
    {
        isTargetting = true;
        isPanning = false;
        TargettingCursor.SetStart(this);
    }

    /// <summary>
    /// On the first pan event after a release, this starts the owner's pan targeting. While
    /// isTargetting is true, each event moves the cursor end to the gesture's screen position.
    /// </summary>
    virtual public void OnPan(object sender, EventArgs e)
    {
        // The sender is expected to be a TransformGesture, as registered in InitGestures.
        TransformGesture curT = sender as TransformGesture;
        //if new start targeting
        if (!isPanning)
        {
            // The cursor end moves only after SetTargetCursorToMe has set isTargetting.
            if (TargettingCursor.tc != null && isTargetting)
            {
                TargettingCursor.tc.SetEndPosScreenPos(curT.ScreenPosition);
            }

            // Set before the owner call, so later events take the else branch.
            isPanning = true;
            if (owner != null)
            {
                owner.StartPanTargetting();
            }
        }
        else
        {
            if (TargettingCursor.tc != null && isTargetting)
            {
                TargettingCursor.tc.SetEndPosScreenPos(curT.ScreenPosition);
            }
        }
    }

    /// <summary>
    /// Formats the number and passes it to the string version.
    /// </summary>
    public void DoDmgExplosion(int val, GameObject[] prefabs = null, bool onStackToken = false)
    {
        DoDmgExplosion(val.ToString(), prefabs, onStackToken);
    }

    /// <summary>
    /// Spawns the default damage explosion and any extra prefabs, all labelled with val, then ends
    /// the attack animation and shakes the camera.
    /// </summary>
    public void DoDmgExplosion(String val, GameObject[] prefabs = null, bool onStackToken = false)
    {
        // A null prefab list becomes empty, so the loop below is skipped.
        if (prefabs == null)
        {
            prefabs = new GameObject[0];
        }

        GameObject defExplosion = defaultDmgExplosion;
        Transform fxTrans = fxPos;

        // With onStackToken, the explosion uses the stack token's effect anchor when such a token
        // exists.
        if( onStackToken )
        {
            CotSStackToken myStack = CotSStack.GetToken( this );
            if( myStack != null )
            {
                fxTrans = myStack.fxPos;
            }
        }

        // A null default explosion spawns nothing, and the extras still spawn.
        SpawnPrefabExplosion( defExplosion, 
            CotSGameAnimManager.GetAnimParent(), fxTrans.position, 
            val );

        foreach (GameObject prefab in prefabs)
        {
            SpawnPrefabExplosion(prefab,
                CotSGameAnimManager.GetAnimParent(), fxTrans.position, val);
        }

        // The attack animation's end trigger plays only while the reference exists; DiscardMe
        // clears it.
        if( cardAtkAnims != null )
        {
            cardAtkAnims.TriggerEnd();
        }

        // The camera shakes even when nothing spawned.
        CameraShake.DoShake( CameraShake.SHAKE.DMG );
    }

    /// <summary>
    /// Spawns one pooled explosion in the shared anim parent at pos, and shows text on its
    /// ParticleExplosion if it has one. A null prefab does nothing.
    /// </summary>
    public void SpawnPrefabExplosion(GameObject prefab, Transform goParent, Vector3 pos, String text = "")
    {
        if ( prefab != null)
        {
            GameObject newExp = ObjectPooling.S_GetObjFromPool(prefab);
            // worldPositionStays is true, and the position is then set explicitly.
            newExp.transform.SetParent(CotSGameAnimManager.GetAnimParent(), true);

            newExp.transform.position = pos;
            newExp.transform.localEulerAngles = Vector3.zero;
            ParticleExplosion pe = newExp.GetComponent<ParticleExplosion>();
            if ( pe != null )
            {
                pe.SetText( text );
            }
        }
    }

    /// <summary>
    /// Checks whether the given card is a valid target for this card
    /// </summary>
    virtual public bool CheckValidTarget(CardGOController cgo)
    {
        // Uses the card reference's boolean test; with no card nothing is a valid target.
        if (!myCard)
        {
            return false;
        }

        return myCard.CheckValidTarget(cgo);
    }

    /// <summary>
    /// Checks whether a player may be targeted, through the card. With no card the answer is false.
    /// </summary>
    public bool CheckValidTargetOwner(MagicSchoolPlayerController mspc)
    {
        if (!myCard)
        {
            return false;
        }

        return myCard.CheckValidTargetOwner(mspc);
    }

    /// <summary>
    /// Switches off every active glow; null entries are skipped.
    /// </summary>
    public void ResetGlows()
    {
        if (glows == null)
        {
            return;
        }

        foreach (GameObject go in glows)
        {
            if (go != null && go.activeSelf)
            {
                go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows or hides the gem glow, when there is one.
    /// </summary>
    public void SetGemGlow(bool val)
    {
        if (gemGlow != null)
        {
            gemGlow.SetActive(val);
        }
    }

    // Glow types of SetGlow: 1 the card can be cast, 2 it can't.
    public static class GLOW { public const int HERE = 1, CANT = 2; }

    /// <summary>
    /// Turns one glow on or off. A type outside the array, or no array, is ignored.
    /// </summary>
    public void SetGlow(bool val, int type = 0)
    {
        if (glows == null || type < 0 || type >= glows.Length)
        {
            return;
        }

        // A missing object, or one already in the wanted state, means nothing changes.
        if (glows[type] == null ||
            glows[type].activeSelf == val)
        {
            return;
        }



        glows[type].SetActive(val);
    }

    /// <summary>
    /// Spawns a durability effect on a shield after a delay: 1 second for attack (pos 0), none for
    /// defence (pos 1). Without a fitting shield it spawns at this transform with no delay.
    /// </summary>
    public void DoDelayedPingEqFX( GameObject fxPrefab, int pos )
    {
        if( fxPrefab == null )
        {
            fxPrefab = defaultDurabilityFX;
        }
        // No prefab and no default means nothing is spawned.
        if( fxPrefab == null )
        {
            return;
        }

        // text3 gives the effect a zero local offset from the chosen parent.
        Transform spawnTransform = transform;
        float animOffset = 0f;
        Vector3 text3 = Vector3.zero;

        if( pos == 0 && txtAtk != null )
        {
            spawnTransform = txtAtk.GetTextTrans();
            animOffset = 1f;
        }
        if( pos == 1 && txtDef != null )
        {
            spawnTransform = txtDef.GetTextTrans();
        }

        // Runs as a coroutine, so RemoveCardFromGame's StopAllCoroutines cancels a pending effect.
        StartCoroutine( SpawnFXIn( text3, fxPrefab, animOffset, spawnTransform ) );
    }

    #region Unity_Funcs

    void Awake()
    {
        // Glow animation callbacks are registered once per instance. Pooled reuse does not add
        // them again, since Awake runs once.
        DoAddGlowEvents();

        // The mulligan animator's end events also go through OnGlowMid.
        if (mullAnim != null)
        {
            mullAnim.AddOnEndCB(OnGlowMid);
        }

        // Fallbacks here let later code use fxPos and hitPos without null checks.
        if (fxPos == null)
        {
            fxPos = transform;
        }
        if (disableOnStart != null)
        {
            foreach (GameObject go in disableOnStart)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
        }

        // hitPos falls back to this transform when unassigned.
        if (hitPos == null)
        {
            hitPos = transform;
        }
    }

    // Use this for initialization
    void Start()
    {
        // A TapGesture component is required; the other gestures are optional.
        InitGestures();

        // Default token parent, used by SetMinionToken and SetMinionTokenToRealPos.
        if( minionTokenPos == null )
        {
            minionTokenPos = gameObject;
        }

        // hacky?
        if( cotsNewAtkAnim != null )
        {
            // Animators get an "IsAI" flag for cards whose owner is not the main player.
            cotsNewAtkAnim.SetBool( "IsAI", !owner.isMainPlayer );
        }
        if( cotsNewDmgedAnim != null )
        {
            cotsNewDmgedAnim.SetBool( "IsAI", !owner.isMainPlayer );
        }

        // Equipment parent falls back first to mullAnim's transform, then to this transform.
        if( eqParent == null &&
            mullAnim != null )
        {
            eqParent = mullAnim.transform;
        }
        if( eqParent == null )
        {
            eqParent = transform;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Runs the removal countdown when one is set.
        if (updateDel != null)
        {
            updateDel();
        }

        // The flag is cleared before the forced rebuild, so a non-forced call during the rebuild
        // marks the next frame.
        if (doUpdateCardTxt)
        {
            doUpdateCardTxt = false;
            UpdateCardTxt(true);
        }
    }

    #endregion

    /// <summary>
    /// Registers OnGlowMid on every assigned equip and creature glow animator.
    /// </summary>
    protected void DoAddGlowEvents()
    {
        if ( animArmEq != null )
        {
            animArmEq.AddOnEndCB( OnGlowMid );
        }
        if ( animWpnEq != null )
        {
            animWpnEq.AddOnEndCB( OnGlowMid );
        }
        if ( animArmEqLarge != null )
        {
            animArmEqLarge.AddOnEndCB( OnGlowMid );
        }
        if ( animWpnEqLarge != null )
        {
            animWpnEqLarge.AddOnEndCB( OnGlowMid );
        }
        if ( animCreature != null )
        {
            animCreature.AddOnEndCB( OnGlowMid );
        }
        if ( animCreatureLarge != null )
        {
            animCreatureLarge.AddOnEndCB( OnGlowMid );
        }
        if ( animArmEqPlayer != null )
        {
            animArmEqPlayer.AddOnEndCB( OnGlowMid );
        }
        if ( animWpnEqPlayer != null )
        {
            animWpnEqPlayer.AddOnEndCB( OnGlowMid );
        }
    }

    /// <summary>
    /// Central handler for animation steps. 0 shows and starts the add-glow, 2 hides the card face
    /// and detaches the glow, and -1 pools the glow. Steps 0, -1 and 3 also stop any TargetFollower
    /// and snap the card to its parent. Every step then goes to glowDel.
    /// </summary>
    protected void OnGlowMid( int param )
    {
        // Logs each step, in debug builds only.
        if (Debug.isDebugBuild)
        {
            Debug.Log("cgo OnGlowMid " + param);
        }
        // Snapping to the local origin ends a follow, so the card settles in its slot.
        if (param == 0 || param == -1 || param == 3)
        {
            TargetFollower tf = GetComponent<TargetFollower>();
            if (tf != null && tf.IsFollowing())
            {
                tf.StopFollowing(false);
                transform.localPosition = Vector3.zero;
            }
        }
        switch (param)
        {
            // Step 0 shows and starts the hidden add-glow.
            case 0:
                if (currAddGlowInfo != null)
                {
                    currAddGlowInfo.go.SetActive( true );
                    currAddGlowInfo.aec.TriggerStart();
                }
                break;
            case 1:
                break;
            // Step 2 hides the card face and leaves the glow in world space.
            case 2:
                // do mid anim action
                HideCard(true);
                DetachAddGlow();
                break;
            // Step -1 clears the glow's events and pools it.
            case -1:
                if (currAddGlowInfo != null)
                {
                    currAddGlowInfo.aec.ClearEvents();
                    ObjectPooling.S_ReturnObjToPool( currAddGlowInfo.go );
                    currAddGlowInfo = null;
                }
                break;
        }

        // nothing to do with combat powerup
        if ( glowDel != null )
        {
            // Listeners see every step, including -1.
            glowDel( param );
        }

        // After -1 all listeners are dropped, so each TriggerCastGlow subscription lasts one
        // sequence.
        if ( param == -1 )
        {
            glowDel = null;
        }
    }

    /// <summary>
    /// Hooks the gesture components on this GameObject to their handlers.
    /// </summary>
    protected void InitGestures()
    {
        // A missing TapGesture fails here, since tap is used without a null check.
        TapGesture tap = GetComponent<TapGesture>();
        tap.StateChanged += OnTap;

        // Pan, release and press are hooked only when their components exist.
        var myTransform = GetComponent<TransformGesture>();
        if (myTransform != null)
        {
            myTransform.Transformed += OnPan;
        }

        var releaseGesture = GetComponent<ReleaseGesture>();
        if( releaseGesture != null )
        {
            releaseGesture.StateChanged += OnRelease;
        }

        var press = GetComponent<PressGesture>();
        if( press != null )
        {
            press.StateChanged += OnPress;
        }
    }

    /// <summary>
    /// Does the remove.
    /// </summary>
    protected void UpdateRemove()
    {
        // Counts down one frame's time per Update. With removeTimerMax 1 at 60 frames per second,
        // removal comes after about 60 frames.
        removeTimer -= Time.deltaTime;
        if (removeTimer > 0f)
        {
            return;
        }

        // Cleared before removal so it runs only once.
        updateDel = null;

        RemoveCardFromGame();

    }

    /// <summary>
    /// Returns every pooled piece, restores the card face and glows, and pools this GameObject.
    /// </summary>
    protected void RemoveCardFromGame()
    {
        GameObject newExp;
        // Only timed removals spawn the death explosion and shake here; immediate ones got
        // DestroyMe's explosion.
        if (doTimedRemoval)
        {
            if (explosionPrefab != null)
            {
                newExp = ObjectPooling.S_GetObjFromPool(explosionPrefab);
                newExp.transform.position = fxPos.position;
            }
            CameraShake.DoShake( CameraShake.SHAKE.CARDDIE );
        }

        // new cleanup stuff
        currEmoFrame = null;

        // Shields, glows and frames are released before the token.
        RemoveShields();
        ResetGlows();
        FlushFrameGOList();

        // The token goes back to the pool, and the reference is cleared even when there was none.
        if ( currMinionToken != null )
        {
            ObjectPooling.S_ReturnObjToPool( currMinionToken.gameObject );
        }
        currMinionToken = null;
        // The controller's own glows come back if a token replaced them.
        if( oldGlows != null )
        {
            glows = oldGlows;
        }
        oldGlows = null;

        // The card face is shown again, ready for reuse.
        if( cardMeshes != null )
        {
            cardMeshes.SetActive( true );
        }

        // Cancels any pending SpawnFXIn.
        StopAllCoroutines();

        // temp def txt stuff - OLD STUFF - needs to be in fillbar now?
        if( tempText != null )
        {
            // Clears the legacy temp text.
            tempText.text = String.Empty;
        }

        // Also cleared here for the immediate path.
        updateDel = null;

        // off screen - put in pool
        TargetFollower tf = GetComponent<TargetFollower>();
        // Any follow target is dropped so the pooled object stays put.
        if( tf != null )
        {
            tf.target = null;
            tf.StopFollowing( false );
        }
        ObjectPooling.S_ReturnObjToPool( gameObject );
    }

    /// <summary>
    /// Optionally waits, refreshes the text, then spawns the effect at position under parentTrans.
    /// With no prefab it just refreshes the text.
    /// </summary>
    protected IEnumerator SpawnFXIn( Vector3 position, GameObject fxPrefab, float time, Transform parentTrans ) 
    {
        if( fxPrefab == null )
        {
            UpdateCardTxt();
            yield break;
        }

        // A wait of 0 or less spawns in the same frame.
        if ( time > 0f )
        {
            yield return new WaitForSeconds( time );
        }

        // This marks the text dirty, so the refresh lands in the next Update.
        UpdateCardTxt();

        GameObject go = ObjectPooling.S_GetObjFromPool( fxPrefab );
        if( parentTrans != null )
        {
            go.transform.SetParent( parentTrans );
        }
        // The offset is local to parentTrans when one is given, and world-relative otherwise.
        go.transform.localPosition = position;
    }

    /// <summary>
    /// Pools every listed frame and empties the list. A null or empty list does nothing.
    /// </summary>
    protected void FlushFrameGOList()
    {
        if( frameGOList == null ||
            frameGOList.Count == 0 )
        {
            return;
        }

        // putting stuff back in the pool doesn't actually take them
        // off the list, so just count it normally
        for( int i = 0; i < frameGOList.Count; i++ )
        {
            ObjectPooling.S_ReturnObjToPool( frameGOList[i] );
        }

        // Emptied so a second flush does not pool the same objects again.
        frameGOList.Clear();
    }

    /// <summary>
    /// Picks the frame set for the bound card only if none is chosen yet. No card, or no sets,
    /// leaves it null.
    /// </summary>
    protected void CheckCurrEmoFrame()
    {
        if( myCard == null ||
            currEmoFrame != null )
        {
            return;
        }

        if( emoFrames == null ||
            emoFrames.Length == 0 )
        {
            return;
        }

        // Elements at or past the array length use set 0; the value is not checked against 0 from
        // below.
        int cardEle = ( int )myCard.element;
        if( emoFrames.Length <= cardEle )
        {
            currEmoFrame = emoFrames[0];
        }
        else
        {
            currEmoFrame = emoFrames[cardEle];
        }
    }

    /// <summary>
    /// Attack text wrapped in rich-text colour: red below the card's ATK, green above it, plain
    /// when equal. dispAtk 2 with ATK 3 gives "&lt;color=red&gt;2&lt;/color&gt;".
    /// </summary>
    virtual protected String GetDispAtkString()
    {
        if( myCard == null )
        {
            return dispAtk.ToString();
        }

        string retVal = dispAtk.ToString();
        if( dispAtk < myCard.GetStat( CardBase.STAT.ATK ) )
        {
            retVal = "<color=red>" + retVal + "</color>";
        }
        else if( dispAtk > myCard.GetStat( CardBase.STAT.ATK ) )
        {
            retVal = "<color=green>" + retVal + "</color>";
        }

        return retVal;
    }

    /// <summary>
    /// Red when below DEFMAX, green when above DEF, plain otherwise. With DEFMAX 5 and DEF 5,
    /// showing 3 is red, 6 is green and 5 is plain.
    /// </summary>
    virtual protected String GetDispDefString()
    {
        if( myCard == null )
        {
            return dispDef.ToString();
        }

        string retVal = dispDef.ToString();
        if( dispDef < myCard.GetStat( CardBase.STAT.DEFMAX ) )
        {
            retVal = "<color=red>" + retVal + "</color>";
        }
        else if( dispDef > myCard.GetStat( CardBase.STAT.DEF ) )
        {
            retVal = "<color=green>" + retVal + "</color>";
        }

        return retVal;
    }

    /// <summary>
    /// Status total for minions; 0 for other cards or no card.
    /// </summary>
    virtual public int GetStatusAggregate(bool dispellableOnly = false)
    {
        if (myCard == null ||
            myCard.type != CardBase.CARDTYPE.MINION)
        {
            return 0;
        }

        return ((CardMinion)(myCard)).GetStatusAggregate(dispellableOnly);
    }

    /// <summary>
    /// Total attack, or 0 with no card.
    /// </summary>
    virtual public int GetCurrAtk()
    {
        if (myCard != null)
        {
            return myCard.GetStat(CardBase.STAT.ATKTOTAL);
        }
        return 0;
    }

    /// <summary>
    /// The display counters, not the card's stats.
    /// </summary>
    public int GetDispDef()
    {
        return dispDef;
    }

    public int GetDispAtk()
    {
        return dispAtk;
    }

    /// <summary>
    /// Total defence, or 0 with no card.
    /// </summary>
    virtual public int GetCurrDef()
    {
        if (myCard != null)
        {
            return myCard.GetStat(CardBase.STAT.DEFTOTAL);
        }
        return 0;
    }

    /// <summary>
    /// Missing defence. DEFMAX 6 with DEFTOTAL 4 gives 2; with no card, 0.
    /// </summary>
    virtual public int GetDefDeficit()
    {
        if (myCard != null)
        {
            return myCard.GetStat(CardBase.STAT.DEFMAX) - myCard.GetStat(CardBase.STAT.DEFTOTAL);
        }
        return 0;
    }

    /// <summary>
    /// Maximum defence, or 0 with no card; used as the fill bar divisor.
    /// </summary>
    virtual public int GetDefMax()
    {
        if (myCard != null)
        {
            return myCard.GetStat(CardBase.STAT.DEFMAX);
        }
        return 0;
    }

    // for prettier backend
    public Transform GetStatusFXTransformParent()
    {
        // Status effects use statusFXPos, else the token position, else this transform.
        if( statusFXPos != null )
        {
            return statusFXPos;
        }
        return GetMinionTokenPosTransform();
    }

    /// <summary>
    /// The token parent, or this transform when minionTokenPos is unset.
    /// </summary>
    public Transform GetMinionTokenPosTransform()
    {
        if( minionTokenPos != null )
        {
            return minionTokenPos.transform;
        }
        return gameObject.transform;
    }

    /// <summary>
    /// Pools the shields and hides the face. cardMeshes has to be assigned.
    /// </summary>
    public void HideCardMeshes()
    {
        RemoveShields();
        cardMeshes.SetActive( false );
    }

    /// <summary>
    /// Gives other objects the step handler, so they can drive this card's glow sequence.
    /// </summary>
    public GlobalConsts.DelegateInt GetGlowMidDel()
    {
        return OnGlowMid;
    }

    /// <summary>
    /// If this card can succesfully target attack the other card
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public bool CanAttack(CardGOController target)
    {
        // A terrified attacker cannot attack.
        if (HasStatus(CardBase.EffectsData.EFFECT.TERRIFY))
        {
            return false;
        }

        // A charmed target cannot be attacked.
        if (target.HasStatus(CardBase.EffectsData.EFFECT.CHARM))
        {
            return false;
        }

        // this should've checked supremacy status already...
        if (myCard != null)
        {
            // With a card bound, total attack of 0 or less blocks the attack. With no card only
            // the status checks apply.
            if (myCard.GetStat(CardBase.STAT.ATKTOTAL) <= 0)
            {
                return false;
            }
        }

        return true;
    }
}
