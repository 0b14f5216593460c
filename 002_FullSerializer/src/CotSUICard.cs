/*
 * Drives a pooled 3D card view. Init first returns any stat and cost objects spawned for an
 * earlier card to the pool. NewInitStuff then picks a frame set by the card's element and a
 * portrait renderer by card type, and pulls frame, attack and defense objects from the pool under
 * anchor transforms. Text is written lazily: UpdateCardTxt without force only sets a flag that
 * Update consumes on the next frame. Gestures found on the same object in Start are forwarded to
 * the press, release and transform delegates registered through the Add methods, and DiscardMe
 * clears them and returns every spawned child and then the card itself to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;

/// description: moving the functionality of ui card outside of phton object QueryRoomCardPhotonObj (parent object instantiate on photon) makes it easier to find and refactor code.
public class CotSUICard : MonoBehaviour 
{
	/// <summary>
	/// Anchor for the pooled cost gem; when null the gem is parented to the card's own transform.
	/// </summary>
	public Transform castPos;
	/// <summary>
	/// These three are overwritten with the TextBouncer of pooled objects spawned in Init and
	/// NewInitStuff, and RemoveShields sets them back to null.
	/// </summary>
	public TextBouncer txtAtk; 
	public TextBouncer txtDef; 
	public TextBouncer txtCast;
	/// <summary>
	/// Indexed by the type argument of SetGlow; slot 3 is lit by Init when the card has any
	/// augment.
	/// </summary>
	public GameObject[] glows; 
	public bool canUseTarget;
	public GameObject cardMeshes;
	/// <summary>
	/// Indexed by the card's element value; an element outside the array falls back to slot 0.
	/// </summary>
	public EmotionFrames[] emoFrames;
	/// <summary>
	/// Slot 0 is the default gem, 1 blue, 2 red, 3 purple; a colour whose slot is missing keeps
	/// slot 0.
	/// </summary>
	public GameObject[] castingCostGemPrefabs;
	public TextBouncer txtName;
	public TextBouncer txtCardDesc;
	
	/// <summary>
	/// Only the portrait matching the card type stays active, and it receives the card's
	/// imageTexture.
	/// </summary>
	public MeshRenderer cdPortCrea;
	public MeshRenderer cdPortCreaLarge;
	public MeshRenderer cdPortSpel; 
	public MeshRenderer cdPortWpn; 
	public MeshRenderer cdPortArm; 
	
	/// <summary>
	/// Parents for the pooled attack (left) and defense (right) objects, falling back to the card
	/// transform when null.
	/// </summary>
	public Transform cardLeftShieldPos;
	public Transform cardRightShieldPos;

	/// <summary>
	/// Deactivated once in Awake.
	/// </summary>
	public GameObject[] disableOnStart;
	
	/// main data structure for card information
	protected CardBase myCard = null;	
	protected EmotionFrames currEmoFrame = null;
	/// used to listen for updates going into cards
	protected GlobalConsts.DelegateVoid updateDel = null;	
	/// helps with discarding the card from input correctly
	protected float removeTimer = 0;						
	/// if the card needs to update its txt, it is done on the next cycle rather than happening immediate
	protected bool doUpdateCardTxt = false;					

	/// for touchscript release
	protected float pressTimer = 0;						
	protected DelegateVoidUICard delegateOnPress = null;
	protected DelegateVoidUICard delegateOnRelease = null;
	protected DelegateVoidUICardTG delegateOnTransform = null;
	
	/// delegates used by touchscript to signal actions to the UI
	public delegate void DelegateVoidUICard( CotSUICard param );
	public delegate void DelegateVoidUICardTG( CotSUICard param, TransformGesture tg );
	
	/// <summary>
	/// Pooled frame pieces parented under the chosen portrait, returned to the pool before the next
	/// init and on removal.
	/// </summary>
	protected List<GameObject> frameGOList;
	
	
	
	
	// ************************************************************************************************************
	// ************************************************************************************************************
	[Serializable]
	public class EmotionFrames 
	{
		public GameObject cardTopCreature;
		public GameObject cardTopCreatureLarge;
		public GameObject cardTopSpell;
		public GameObject cardTopWeapon;
		public GameObject cardTopArmor;
		public GameObject cardBtm;
		public GameObject minionTokenRegular;
		public GameObject minionTokenLarge;
		public GameObject championToken;
	}
	
	
	
	// ************************************************************************************************************
	// ************************************************************************************************************
	
	
	public CardBase GetCard()
	{
		return myCard;
	}
	
	/// <summary>
	/// Null delegates are ignored; adding the same delegate twice makes it fire twice per gesture.
	/// </summary>
	public void AddOnTG( DelegateVoidUICardTG del )
	{
		if( del == null ) return;
		delegateOnTransform += del;
	}
	
	public void AddOnPress( DelegateVoidUICard del )
	{
		if( del == null ) return;
		delegateOnPress += del;
	}
	
	public void AddOnRelease( DelegateVoidUICard del )
	{
		if( del == null ) return;
		delegateOnRelease += del;
	}
	
	/// *virtual* since this can be used in two different places -- when in queeroom, createqueryroomcard is used, which OVERRIDES this function to do its initing
	public virtual void Init( CardBase card )
	{
		card.Reset();
		
		// Must run before new objects are spawned, otherwise the stat and cost objects of a
		// previous card would stay attached to a reused pooled card.
		RemoveShields();
		
		myCard = card;
		
		// stuff used for decksave area AND queroomcards !
		NewInitStuff( card );
		
		// the gem, which stays lit until the card is used / during casting
		if( castingCostGemPrefabs.Length > 0 )
		{
			// Example: a RED card with only two gem prefabs assigned fails the Length >= 3 check
			// and keeps slot 0.
			GameObject t = castingCostGemPrefabs[0];
			switch( card.GetGemColor() )
			{
				case CardBase.GEMCOL.BLUE: if( castingCostGemPrefabs.Length >= 2 ) t = castingCostGemPrefabs[1]; break;
				case CardBase.GEMCOL.RED: if( castingCostGemPrefabs.Length >= 3 ) t = castingCostGemPrefabs[2]; break;
				case CardBase.GEMCOL.PURPLE: if( castingCostGemPrefabs.Length >= 4 ) t = castingCostGemPrefabs[3]; break;
			}
			if( t != null )
			{
				// there is an augment that exchanges the default gem for something else
				if( card.HasAugment(CardAugments.BOOST.MANA) )
				{
					// The mana boost swaps in the gem's altGO when the TextBouncer defines one;
					// otherwise the normal gem is used.
					TextBouncer tbTemp = t.GetComponent<TextBouncer>();
					if( tbTemp != null && tbTemp.altGO != null )
						t = tbTemp.altGO;
				}
				GameObject tGO = ObjectPooling.S_GetObjFromPool( t );
				if( castPos != null )
					tGO.transform.SetParent( castPos );
				else
					tGO.transform.SetParent( gameObject.transform );
				// The chained assignment zeroes both local position and local rotation.
				tGO.transform.localPosition = tGO.transform.localEulerAngles = Vector3.zero;
				tGO.transform.localScale = Vector3.one;
				// Pointing txtCast at the pooled instance lets UpdateCardTxt write to it and
				// RemoveShields return it.
				txtCast = tGO.GetComponent<TextBouncer>();
			}	
		}
		
		
		// Not forced, so the text appears on the next Update rather than now.
		UpdateCardTxt();
		
		if( card.HasAugment() )
			SetGlow(true, 3);
	}
	
	public void NewInitStuff( CardBase card )
	{
		// Without a name text the whole frame, portrait and stat setup is skipped; the same
		// happens after the texts are set when emoFrames is null.
		if( txtName == null ) return;
		
		txtName.text = card.dispName;
		txtCardDesc.text = card.description;
		
		// assign card art
		int elemType = (int)(card.element);
		if( emoFrames == null ) return;
		
		
		bool showTxtBase = true;
		int subtype = card.GetSubType();
		CardBase.CARDTYPE cardType = card.GetCardType();
		
		// A reused card first returns its previous frame pieces to the pool.
		if( frameGOList == null ) frameGOList = new List<GameObject>();
		else FlushFrameGOList();
		
		
		// grab correct front of card
		MeshRenderer crFrame = cdPortSpel;
		GameObject prefab = null;
		
		// Example: element 5 with three frame sets assigned uses frame set 0.
		if( elemType < 0 || elemType >= emoFrames.Length )
			elemType = 0;
		EmotionFrames ef = emoFrames[elemType]; 
		currEmoFrame = ef;
		
		// crFrame keeps its spell-portrait default when no matching frame prefab exists, and the
		// bottom frame then attaches there.
		switch( cardType )
		{
			case CardBase.CARDTYPE.SPELL:
				crFrame = cdPortSpel;
				if( ef.cardTopSpell != null )
					prefab = ObjectPooling.S_GetObjFromPool( ef.cardTopSpell );				
				// Spell subtypes 1 to 4 suppress the attack object; the defense object is decided
				// separately by the DEF stat.
				switch( card.GetSubType() )
				{
					case 1:	case 3:
					case 4: case 2:
						showTxtBase = false;
						break;
				}
				break;
			case CardBase.CARDTYPE.MINION:
				// A minion larger than size 1 uses the large frame and portrait only when a large
				// frame prefab is assigned; otherwise it falls back to the regular one.
				if( card.GetMinionSize() > 1 && ef.cardTopCreatureLarge != null ) 
				{
					prefab = ObjectPooling.S_GetObjFromPool(ef.cardTopCreatureLarge);
					crFrame = cdPortCreaLarge;
				} 
				else if( ef.cardTopCreature != null )
				{
					prefab = ObjectPooling.S_GetObjFromPool(ef.cardTopCreature);
					crFrame = cdPortCrea;
				}
				break;
			case CardBase.CARDTYPE.EQUIPMENT:
				// Subtype 0 is treated as weapon, and any other subtype as armor.
				if( subtype == 0 && ef.cardTopWeapon != null ) 
				{
					prefab = ObjectPooling.S_GetObjFromPool( ef.cardTopWeapon );
					crFrame = cdPortWpn;
				}
				else if( ef.cardTopArmor != null )
				{
					prefab = ObjectPooling.S_GetObjFromPool( ef.cardTopArmor );
					crFrame = cdPortArm;
				}
				break;
		}
		if( prefab != null )
		{
			prefab.transform.SetParent( crFrame.transform );
			prefab.transform.localPosition = prefab.transform.localEulerAngles = Vector3.zero;
			prefab.transform.localScale = Vector3.one;
			
			frameGOList.Add( prefab );
			// The portrait is activated only when a top frame was spawned for it.
			crFrame.gameObject.SetActive( true );
		}

		// bottom frame
		if( ef.cardBtm != null )
		{
			// The bottom frame goes under the same portrait as the top frame so both move
			// together.
			prefab = ObjectPooling.S_GetObjFromPool( ef.cardBtm );
			prefab.transform.SetParent( crFrame.transform );
			prefab.transform.localPosition = prefab.transform.localEulerAngles = Vector3.zero;
			prefab.transform.localScale = Vector3.one;
			
			frameGOList.Add( prefab );
		}
		
		
		// Portraits of the other card types are switched off, so a pooled card reused with a
		// different type does not keep the old portrait visible.
		if( cdPortSpel != null && card.GetCardType() != CardBase.CARDTYPE.SPELL )
			cdPortSpel.gameObject.SetActive( false );
		
		if( card.GetCardType() != CardBase.CARDTYPE.MINION )
		{
			if( cdPortCrea != null ) 
				cdPortCrea.gameObject.SetActive( false );
			if( cdPortCreaLarge != null ) 
				cdPortCreaLarge.gameObject.SetActive( false );
		}
		if( card.GetCardType() != CardBase.CARDTYPE.EQUIPMENT )
		{
			if( cdPortWpn != null ) 
				cdPortWpn.gameObject.SetActive( false );
			if( cdPortArm != null ) 
				cdPortArm.gameObject.SetActive( false );
		}
		switch( card.GetCardType() )
		{
			case CardBase.CARDTYPE.SPELL:
				if( cdPortSpel != null )			
					cdPortSpel.material.mainTexture = card.imageTexture;
				break;
			case CardBase.CARDTYPE.MINION:
				// Checking crFrame catches a large minion that fell back to the regular frame.
				// Example: size 2 with no large prefab puts the texture on cdPortCrea, matching
				// its frame.
				if( card.GetMinionSize() <= 1 || crFrame == cdPortCrea )
				{
					if( cdPortCrea != null )
						cdPortCrea.material.mainTexture = card.imageTexture;
					if( cdPortCreaLarge != null )
						cdPortCreaLarge.gameObject.SetActive(false);
				}
				else
				{
					if( cdPortCreaLarge != null )
						cdPortCreaLarge.material.mainTexture = card.imageTexture;
					if( cdPortCrea != null )
						cdPortCrea.gameObject.SetActive(false);
				}
				break;
			case CardBase.CARDTYPE.EQUIPMENT:
				if( card.GetSubType() == 0 )
				{
					if( cdPortWpn != null )
						cdPortWpn.material.mainTexture = card.imageTexture;
					if( cdPortArm != null )
						cdPortArm.gameObject.SetActive(false);
				}
				else
				{
					if( cdPortArm != null )
						cdPortArm.material.mainTexture = card.imageTexture;
					if( cdPortWpn != null )
						cdPortWpn.gameObject.SetActive(false);
				}
				break;
		}
		
		
		prefab = card.GetAtkPrefab();
		// Spawned only when the card supplies an attack prefab and the spell subtype did not
		// suppress it.
		if( showTxtBase && prefab != null )
		{
			GameObject g = ObjectPooling.S_GetObjFromPool(prefab);
			Transform tPos = cardLeftShieldPos;
			if( tPos != null ) g.transform.SetParent( tPos );
			else g.transform.SetParent( gameObject.transform );
			g.transform.localPosition = g.transform.localEulerAngles = Vector3.zero;
			g.transform.localScale = Vector3.one;
			
			txtAtk = g.GetComponent<TextBouncer>();
		}
		
		prefab = card.GetDefPrefab();
		// Example: a card with DEF 0 gets no right shield, and txtDef stays null from the earlier
		// RemoveShields.
		if( prefab != null && card.GetStat( CardBase.STAT.DEF ) > 0 )
		{
			GameObject g = ObjectPooling.S_GetObjFromPool(prefab);
			Transform tPos = cardRightShieldPos;
			if( tPos != null ) g.transform.SetParent( tPos );
			else g.transform.SetParent( gameObject.transform );
			g.transform.localPosition = g.transform.localEulerAngles = Vector3.zero;
			g.transform.localScale = Vector3.one;
			
			txtDef = g.GetComponent<TextBouncer>();
		}
	}
	
	/// *virtual* 
	public virtual void DiscardMe( bool doTimed = false )
	{
		// The card goes to its owner's discard before the reference and all gesture delegates are
		// cleared.
		if( myCard != null && myCard.GetRealOwner() != null )
			myCard.GetRealOwner().PutCardIntoDiscard( myCard );
		myCard = null;
		delegateOnPress = null;
		delegateOnRelease = null;
		delegateOnTransform = null;
		
		RemoveCardFromGame();
	}
	
	/// 	type: 0 = mana glow (white), 1 = atk left card (red), 2 = def right (blue), 3 = augment (yellow)
	public void SetGlow( bool val, int type = 0 )
	{
		// An out-of-range type or an empty slot is ignored, and SetActive is called only when the
		// state actually changes.
		if( glows == null || type < 0 || type >= glows.Length ) return;
		if( glows[type] == null || glows[type].activeSelf == val ) return;
		
		glows[type].SetActive( val );
	}
	
	public void ResetGlows()
	{
		if( glows == null ) return;
		foreach( GameObject g in glows )
			if( g != null && g.activeSelf )
				g.SetActive( false );
	}
	
	protected void RemoveCardFromGame()
	{	
		currEmoFrame = null;
		RemoveShields();
		ResetGlows();
		FlushFrameGOList();
		// Reactivated so that a pooled instance comes back visible on its next use.
		if(cardMeshes != null)
			cardMeshes.SetActive(true);
		// Stops any coroutines still running on this card so they do not continue into its next
		// pooled use.
		StopAllCoroutines();
		updateDel = null;
		TargetFollower tf = GetComponent<TargetFollower>();
		if( tf != null )
		{
			tf.target = null;
			tf.StopFollowing( false );
		}
		
		// done last
		ObjectPooling.S_ReturnObjToPool( gameObject );
	}
	
	public void RemoveShields()
	{
		// Nulling the fields afterwards keeps a second call from returning the same objects to the
		// pool twice.
		if( txtDef != null )
			ObjectPooling.S_ReturnObjToPool( txtDef.gameObject );
		if( txtAtk != null )
			ObjectPooling.S_ReturnObjToPool( txtAtk.gameObject );
		if( txtCast != null )
			ObjectPooling.S_ReturnObjToPool( txtCast.gameObject );
		txtDef = null;
		txtAtk = null;
		txtCast = null;
	}
	
	
	
	
	// ************************************************************************************************************
	// ************************************************************************************************************
	
	
	void Awake()
	{
		if( disableOnStart != null )
			foreach( GameObject g in disableOnStart )
				if( g != null )
					g.SetActive( false );
	}

	void Start()
	{
		// Release and press both use StateChanged; the handlers filter for the Ended state.
		Gesture g = GetComponent<ReleaseGesture>();
		if( g != null ) g.StateChanged += OnRelease;
		
		g = GetComponent<PressGesture>();
		if( g != null ) g.StateChanged += OnPress;
		
		TransformGesture tg = GetComponent<TransformGesture>();
		if( tg != null ) tg.Transformed += OnPan;
	}

	void Update()
	{
		// Consumes the deferred refresh requested by a non-forced UpdateCardTxt.
		if( doUpdateCardTxt ) UpdateCardTxt( true );	
	}	
	
	
	// ************************************************************************************************************************************************************************************
	// ************************************************************************************************************************************************************************************
	// UI Action Logic
	
	/// *virtual*
	public virtual void UpdateCardTxt( bool force = false )
	{
		// Non-forced calls only raise the flag, so several requests in one frame collapse into one
		// refresh.
		if( !force ) { doUpdateCardTxt = true; return; }
		doUpdateCardTxt = false;
		
		if( myCard != null )
		{
			if( txtAtk != null )
				txtAtk.text = myCard.GetATKStr();
			if( txtDef != null )
				txtDef.text = myCard.GetDEFStr();
			if( txtCast != null )
			{
				txtCast.text = myCard.GetCastingCostStr();
				txtCast.gameObject.SetActive( true );
				if( txtCast.animController != null )
				{
					float maxCast = myCard.GetStat( CardBase.STAT.COST );
					if( maxCast > 0 )
					{
						// The progress is the spent fraction of the cost. Example: COST 4 with
						// COSTLEFT 1 gives (4-1)/4 = 0.75; a COST of 0 skips this and avoids
						// dividing by zero.
						txtCast.animController.SetTarget( (maxCast-myCard.GetStat( CardBase.STAT.COSTLEFT )) / maxCast );
						txtCast.animController.SetPlaying( true );
					}
				}
			}
		}
	}
	
	protected void FlushFrameGOList()
	{
		if( frameGOList == null || frameGOList.Count == 0 ) return;
		for( int i = 0; i < frameGOList.Count; ++i )
			ObjectPooling.S_ReturnObjToPool( frameGOList[i] );
		frameGOList.Clear();
	}
	
	protected void OnPress(object sender, GestureStateChangeEventArgs e)
	{
		if (e.State != Gesture.GestureState.Ended) return;
		if( delegateOnPress != null )
		   delegateOnPress( this );
	}

	protected void OnRelease(object sender, GestureStateChangeEventArgs e)
	{
		if (e.State != Gesture.GestureState.Ended) return;
		// Releases are dropped while the game is paused; presses are not.
		if( GlobalConsts.gamePause ) return;
		if( delegateOnRelease != null )
		   delegateOnRelease( this );
	}	
	   
	protected void OnPan(object sender, EventArgs e)
	{
		// tg is null when the sender is not a TransformGesture, and the delegates receive it as
		// is.
		TransformGesture tg = sender as TransformGesture;
		if( delegateOnTransform != null )
		   delegateOnTransform( this, tg );
	}		
}
