/*
 * Drives the player's avatar card on the board. Attack comes from its own currAtk, while health,
 * maximum and temporary defense are read from the owning player controller. Start moves the object
 * into refGO's place in the hierarchy and uses championFrame as its minion token. Buffs, heals and
 * temporary defense only mark the text dirty, and UpdateCardTxt with force draws it. DoRotatePivot
 * and ResetRotate turn the champion frame's pivots toward a target and back.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerCardGO : CardGOController {
	public GameObject refGO;
	public Image pieFillAtk;
	public MinionTokenPrefabManager championFrame;

	protected int currAtk;
	protected CardGOController atkTarget;
	protected CardGOController counterAtkTarg;
	protected int attackCount;

	/// <summary>
	/// Holds one delegate at a time; SetAttackDel replaces whatever was there.
	/// </summary>
	protected GlobalConsts.DelegateDelegateVoid attackDel;

	public override void DoRotatePivot( CardBase target )
	{
		if( championFrame == null || championFrame.mainPivot == null || championFrame.counterPivot == null ) return;

		Transform tribeRef = championFrame.gameBoardPivot;
		Transform mainTrans = championFrame.mainPivot;
		Transform counterTrans = championFrame.counterPivot;

		CotSTargetable targGo = CotSTargetable.GetTargetable( target.GetCardGO() );
		if( targGo == null ) return;

		Vector3 targPos = targGo.transform.position;
		// Flattening the target to the pivot's height keeps the angle purely horizontal.
		targPos.y = tribeRef.position.y;
		
		// Takes the signed angle about the up axis from the direction to the target to world
		// forward and applies it as a z rotation; the counter pivot gets the negated angles.
		// Example: a target straight along +x gives -90 on the main pivot and 90 on the counter
		// pivot.
		Vector3 angles = new Vector3( 0, 0, Vector3.SignedAngle( targPos-tribeRef.position, Vector3.forward, Vector3.up ) );
		mainTrans.localEulerAngles = angles;
		counterTrans.localEulerAngles = mainTrans.localEulerAngles * -1;
	}
	
	public override void ResetRotate()
	{
		if( championFrame == null || championFrame.mainPivot == null || championFrame.counterPivot == null ) return;
		
		Transform mainTrans = championFrame.mainPivot;
		
		Vector3 angles = Vector3.zero;
		championFrame.counterPivot.localEulerAngles = angles;
		mainTrans.localEulerAngles = angles;
	}

	public override Image GetAtkPieFill()
	{
		return pieFillAtk;
	}

	public override Transform GetEqParentTrans ()
	{
		if( currMinionToken == null ) return base.GetEqParentTrans();

		return currMinionToken.transform;
	}

	public void SetAttackDel( GlobalConsts.DelegateDelegateVoid del )
	{
		attackDel = del;
	}

	public void RemoveAttackDel( GlobalConsts.DelegateDelegateVoid del )
	{
		// Only the delegate that was set can be removed, which leaves attackDel null; passing any
		// other delegate leaves it unchanged.
		if( attackDel == del ){
			attackDel -= del;
		}
	}


	public override bool HasCounterAtkAgainst (int size)
	{
		// size is ignored; the answer depends on the global counter-attack flag alone.
		if( !GlobalConsts.hasCounterAtk ) return false;

		return true;
	}

	public void SetParentToEndAnim()
	{
		if( refGO != null )
		{
			transform.SetParent( refGO.transform );
			transform.localPosition = Vector3.zero;
			
			// Cleared so that the reparenting runs only once.
			refGO = null;
		}
	}
	
	public string GetATKStr()
	{
		// Zero attack shows no text; any other value, negative included, is shown in green.
		if( currAtk == 0 ) return "";
		
		return "<color=green>"+currAtk+"</color>";
	}
	
	public override bool IsPlayerCard ()
	{
		return true;
	}

	public override bool CheckCardIntegrity ()
	{
		if( !gameObject.activeSelf ) return false;
		// A player at zero or less health has this card destroyed here, and the check reports
		// false.
		if( owner.health <= 0 ){
			DestroyMe( false, false );
			return false;
		}
		
		return true;
	}
	
	public override bool GetIsAlive ()
	{
		if( owner.health > 0 ) return true;
		return false;
	}
	
	public override void UpdateCardTxt( bool force = false )
	{
		// Without force, only doUpdateCardTxt is set and nothing is drawn here.
		if( !force ){
			doUpdateCardTxt = true;
			return;
		}

		if( owner == null ) return;
		if( txtWpnDurability != null ){
			txtWpnDurability.text = dispDurability.ToString();
		}
		
		if( txtArmDurability != null ){
			txtArmDurability.text = dispArmDurability.ToString();
		}
		
		if( fillbar != null ){
			fillbar.SetFillBarFrac( (float)dispDef/(float)GetDefMax(), false );
		}
		
		if( wpnDurBar != null ){
			wpnDurBar.SetFillBarFrac( GetDispWpnDurFrac(), false );
		}
		
		if( armDurBar != null ){
			armDurBar.SetFillBarFrac( GetDispArmDurFrac(), false );
		}
		
		if( txtDef != null ){
			if( useDispValues ){
				txtDef.text = GetDispDefString();
			} else if( owner.GetTempDef() > 0 ){
				txtDef.text = "<color=cyan>"+(owner.health+owner.GetTempDef())+"</color>";
			} else {
				txtDef.text = owner.GetHealthString();
			}
		}

		if( txtAtk != null )
		{
			if( useDispValues ){
				txtAtk.text = GetDispAtkString();
			} else {
				txtAtk.text = GetATKStr();
			}
		}
	}

	public override bool DoBuff(int atk, int def, bool affectDef = false)
	{
		// def always goes to the owner's defense buff but heals only when it is positive or
		// affectDef is set; atk accumulates in currAtk, which drives the attack text.
		owner.AddDefBuff( def );
		if( def > 0 || affectDef ){
			Heal( def );
		}

		currAtk += atk;

		doUpdateCardTxt = true;

		if( mullAnim != null ){
			if( atk > 0 ) mullAnim.TriggerStr( "ATK" );
			if( def > 0 ) mullAnim.TriggerStr( "DEF" );
		}
		
		return true;
	}

	public override void Heal(int val)
	{
		if( owner == null ) return;

		owner.Heal( val );

		if( txt != null ){
			txt.text = owner.health.ToString();
		}

		doUpdateCardTxt = true;
	}

	public override void DiscardMe( bool doTimed = false )
	{
		// doTimed is ignored; the card reference is dropped and the object is hidden, not
		// destroyed.
		myCard = null;

		gameObject.SetActive( false );
	}

	public override int GetCurrAtk ()
	{
		return currAtk;
	}

	public override int GetCurrDef ()
	{
		if( owner == null ) return 0;

		return owner.health;
	}
	
	public override int GetDefDeficit ()
	{
		if( owner == null ) return 0;
		// Example: a maximum of 30 and health of 22 give a deficit of 8.
		return owner.GetMaxHealth() - owner.health;
	}
	
	public override int GetDefMax ()
	{
		if( owner == null ) return 0;
		return owner.GetMaxHealth(true);
	}

	public override void Init (CardBase card)
	{
		// Links card and object both ways and, when display values are in use, seeds them from the
		// current attack and the owner's health.
		myCard = card;
		card.SetCardGO( this );

		currBonus = 0;
		isTargetting = false;
		if( useDispValues ){
			dispAtk = currAtk;
			dispDef = owner.health;
		}
	}
	
	void OnEnable () {
		if( mullAnim != null ){
			mullAnim.SetBool( strOnBoard, true );
		}
	}
	
	void Start () {
		if( txt != null && owner != null ){
			txt.text = owner.health.ToString();
		}
		doUpdateCardTxt = true;

		isOnBoard = true;

		if( owner != null ){
			// Changes to temporary defense only mark the text dirty.
			owner.onAddTempDefense += OnAddTempDefense;
		}
		
		if( refGO != null )
		{
			// Takes refGO's place: same position and parent, with refGO becoming a child. refGO
			// then points at the adopted parent, which SetParentToEndAnim later parents back to at
			// zero local offset.
			transform.position = refGO.transform.position;
			
			transform.parent = refGO.transform.parent;
			refGO.transform.parent = transform;
			
			name = refGO.name;

			if( transform.parent != null ){
				refGO = transform.parent.gameObject;
			} else {
				refGO = null;
			}
		}
		
		cardPos = 1;

		if( minionTokenPos == null ){
			minionTokenPos = gameObject;
		}
		
		// The champion frame serves as the minion token, so GetEqParentTrans parents equipment
		// under it.
		currMinionToken = championFrame;
		if( currMinionToken != null ){
			currMinionToken.eqAndToken = eqAndTokenTogether;
		}

		if( cotsNewAtkAnim != null ){
			// The animators get IsAI set to true for any owner that is not the main player.
			cotsNewAtkAnim.SetBool( "IsAI", !owner.isMainPlayer );
		}

		if( cotsNewDmgedAnim != null ){
			cotsNewDmgedAnim.SetBool( "IsAI", !owner.isMainPlayer );
		}
	}

	protected void OnAddTempDefense( int val )
	{
		doUpdateCardTxt = true;
	}


	protected override string GetDispAtkString()
	{
		if( dispAtk == 0 ) return string.Empty;
		
		return "<color=green>"+dispAtk+"</color>";
	}

	protected override string GetDispDefString()
	{
		if( owner == null ) return dispDef.ToString();
		
		string retStr = dispDef.ToString();
		
		int maxHealth = owner.GetMaxHealth(true);
		// Compares against the same maximum as GetDefMax; with a maximum of 30, 25 shows red, 32
		// shows green and 30 stays plain.
		if( dispDef < maxHealth ){
			retStr = "<color=red>"+retStr+"</color>";
		}
		else if( dispDef > maxHealth ){
			retStr = "<color=green>"+retStr+"</color>";
		}
		
		return retStr;
	}
}
