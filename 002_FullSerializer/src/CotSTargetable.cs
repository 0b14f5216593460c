/*
 * Keeps every live targetable board object in a static registry, added in Awake and removed in
 * OnDestroy, and answers targeting questions for cards by scanning it. Each entry is one of four
 * kinds (spell, minion, avatar, stack) and has an owner, an active flag and usually a card object.
 * S_CheckIsValidTarget judges a single target for a source card. S_GetValidTargets collects
 * candidates by kind and owner through GetLiveMinions, GetPlayerAvatarTargetable,
 * GetSpellTargetables and GetStackTargetables, then filters them. Results come back as fresh
 * arrays, so callers may keep them even though the list behind them is shared and reused.
 */
using UnityEngine;
using System.Collections.Generic;

public class CotSTargetable : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances and null until the first Awake, so every static query checks for
	/// null before scanning.
	/// </summary>
	protected static List<CotSTargetable> targetables;
	public TARGETABLETYPE targetType;
	/// <summary>
	/// Scratch list reused by both S_GetValidTargets overloads; only its ToArray copy leaves them.
	/// </summary>
	protected static List<CotSTargetable> tempList;

	public CardGOController cgo;
	public CotSStack stack;
	public MagicSchoolPlayerController owner;
	/// <summary>
	/// Inactive entries fail S_CheckIsValidTarget and are skipped by GetSpellTargetables and
	/// GetLiveMinions, but the avatar and stack lookups ignore this flag.
	/// </summary>
	public bool isActive = true;

	/// <summary>
	/// Indexed by the type argument of SetGlow; null slots are allowed.
	/// </summary>
	public GameObject[] glows;

	public float actTimer;

	//statics
	public static CotSTargetable GetStackTargetable( MagicSchoolPlayerController owner, bool getOpp = false )
	{
		// Returns the first stack in registry order whose owner matches, or with getOpp the first
		// whose owner differs; isActive is not checked.
		if( targetables == null || targetables.Count == 0 ) return null;
		for( int i=0; i<targetables.Count; i++ )
		{
			if( targetables[i].targetType == TARGETABLETYPE.STACK ){
				if( !getOpp && targetables[i].owner == owner ){
					return targetables[i];
				} else if( getOpp && targetables[i].owner != owner ){
					return targetables[i];
				}
			}
		}

		return null;
	}

	public static bool S_CheckIsValidTarget( CardBase source, CotSTargetable target )
	{
		// Checks run in order and the first decisive one wins; source must be non-null, since its
		// fields are read without a guard.
		if( target == null ) return false;

		if( !target.isActive ) return false;

		if( target.targetType == TARGETABLETYPE.STACK
			&& source.type == CardBase.CARDTYPE.EQUIPMENT ){
			return false;
		}

		// A minion card accepts any stack or avatar here, before its targetType is consulted; any
		// other target falls through to the switch below.
		if( source.type == CardBase.CARDTYPE.MINION ){
			if( target.targetType == TARGETABLETYPE.STACK
			   || target.targetType == TARGETABLETYPE.AVATAR
			   ){
				return true;
			}
		}

		// Each case rejects targets of the wrong kind or owner; for example OPP_MINION rejects a
		// minion whose owner equals source.GetOwner(). Target types without a case go straight on
		// to the immunity check.
		switch( source.targetType ){
		case CardBase.TARGET.MINIONS:
			if( target.targetType != TARGETABLETYPE.MINION ) return false;
			break;
		case CardBase.TARGET.PLAYERS:
			if( target.targetType != TARGETABLETYPE.AVATAR ) return false;
			break;
		case CardBase.TARGET.OPP_CARDS:
			if( ( target.targetType != TARGETABLETYPE.AVATAR && target.targetType != TARGETABLETYPE.MINION && target.targetType != TARGETABLETYPE.SPELL ) || target.owner == source.GetOwner() ) return false;
			break;
		case CardBase.TARGET.OPP_MINION:
			if( ( target.targetType != TARGETABLETYPE.MINION ) || target.owner == source.GetOwner() ) return false;
			break;
		case CardBase.TARGET.OPP_PLAYER:
			if( ( target.targetType != TARGETABLETYPE.AVATAR ) || target.owner == source.GetOwner() ) return false;
			break;
		case CardBase.TARGET.OWN_CARDS:
			if( ( target.targetType != TARGETABLETYPE.AVATAR && target.targetType != TARGETABLETYPE.MINION && target.targetType != TARGETABLETYPE.SPELL ) || target.owner != source.GetOwner() ) return false;
			break;
		case CardBase.TARGET.OWN_MINION:
			if( ( target.targetType != TARGETABLETYPE.MINION ) || target.owner != source.GetOwner() ) return false;
			break;
		case CardBase.TARGET.OWN_PLAYER:
			if( ( target.targetType != TARGETABLETYPE.AVATAR ) || target.owner != source.GetOwner() ) return false;
			break;
		case CardBase.TARGET.ALL_CARDS:
			if( target.targetType != TARGETABLETYPE.AVATAR && target.targetType != TARGETABLETYPE.MINION && target.targetType != TARGETABLETYPE.SPELL ) return false;
			break;
		// STACK accepts any kind of target and returns before the SPELLPROOF check, so immunity
		// never blocks it.
		case CardBase.TARGET.STACK:
			return true;
		}

		// Only targets with a card object can carry SPELLPROOF; stacks and other entries without
		// one pass.
		if( !source.CanTargetImmune() ){
			if( target.cgo != null 
			   && target.cgo.HasStatus( CardBase.EffectsData.EFFECT.SPELLPROOF ) ){
				return false;
			}
		}

		return true;
	}

	public static CotSTargetable[] S_GetValidTargets( CardBase source, bool addPlayersforStack = false, CardBase.CARDTAG[] tags = null, CardBase exclude = null )
	{
		// Created on first use and shared with the other overload.
		if( tempList == null ) tempList = new List<CotSTargetable>();
		tempList.Clear();
		if( targetables == null || targetables.Count == 0 ) return tempList.ToArray();

		// Minion cards get only the stack targetables, without the owner, tag or exclude filters.
		if( source.type == CardBase.CARDTYPE.MINION ){
			return GetStackTargetables();
		}

		// When type and subtype both cast to 0, this flag goes in as targetStack, which appends
		// every stack to the result.
		bool excludeMinions = (int)source.type == 0 && source.GetSubType() == 0;

		return S_GetValidTargets(source.targetType, source.GetOwner(), source.CanTargetImmune(), excludeMinions, addPlayersforStack, tags, exclude);
	}

	public static CotSTargetable[] S_GetValidTargets( CardBase.TARGET targetType, MagicSchoolPlayerController sourceOwner, bool canTargetImmune = false, bool targetStack = false, bool addPlayersforStack = false, CardBase.CARDTAG[] tags = null, CardBase exclude = null )
	{
		// Fills the shared tempList, cleared first, so a direct call of this overload does not
		// return what a previous call left there.
		if( tempList == null ) tempList = new List<CotSTargetable>();
		tempList.Clear();
		List<CotSTargetable> retList = tempList;
		// Each case appends the candidates for one target kind; the avatar helper can add a null
		// when no avatar matches. For ALL_CARDS, minions, avatars and spells of both players go
		// in, own side first.
		switch( targetType ){
		case CardBase.TARGET.MINIONS:
			retList.AddRange( GetLiveMinions(sourceOwner) );
			retList.AddRange( GetLiveMinions(sourceOwner, true ) );
			break;
		case CardBase.TARGET.PLAYERS:
			retList.Add( GetPlayerAvatarTargetable( sourceOwner ) );
			retList.Add( GetPlayerAvatarTargetable( sourceOwner, true ) );
			break;
		case CardBase.TARGET.OPP_CARDS:
			retList.AddRange( GetLiveMinions(sourceOwner, true ) );
			retList.Add( GetPlayerAvatarTargetable( sourceOwner, true ) );
			retList.AddRange( GetSpellTargetables( sourceOwner, true ) );
			break;
		case CardBase.TARGET.OPP_MINION:
			retList.AddRange( GetLiveMinions(sourceOwner, true ) );
			break;
		case CardBase.TARGET.OPP_PLAYER:
			retList.Add( GetPlayerAvatarTargetable( sourceOwner, true ) );
			break;
		case CardBase.TARGET.OWN_CARDS:
			retList.AddRange( GetLiveMinions(sourceOwner) );
			retList.Add( GetPlayerAvatarTargetable( sourceOwner ) );
			retList.AddRange( GetSpellTargetables( sourceOwner ) );
			break;
		case CardBase.TARGET.OWN_MINION:
			retList.AddRange( GetLiveMinions(sourceOwner) );
			break;
		case CardBase.TARGET.OWN_PLAYER:
			retList.Add( GetPlayerAvatarTargetable( sourceOwner ) );
			break;
		case CardBase.TARGET.ALL_CARDS:
			retList.AddRange( GetLiveMinions(sourceOwner) );
			retList.AddRange( GetLiveMinions(sourceOwner, true ) );
			retList.Add( GetPlayerAvatarTargetable( sourceOwner ) );
			retList.Add( GetPlayerAvatarTargetable( sourceOwner, true ) );
			retList.AddRange( GetSpellTargetables( sourceOwner ) );
			retList.AddRange( GetSpellTargetables( sourceOwner, true ) );
			break;
		// With addPlayersforStack both avatars join the stacks, and the SPELLPROOF filter below
		// keeps them even when immune, because they are player cards.
		case CardBase.TARGET.STACK:
			retList.AddRange( GetStackTargetables() );
			if( addPlayersforStack ){
				retList.Add( GetPlayerAvatarTargetable( sourceOwner ) );
				retList.Add( GetPlayerAvatarTargetable( sourceOwner, true ) );
			} 
			break;
		}

		// Appended after the switch, so a STACK target type combined with targetStack lists each
		// stack twice.
		if( targetStack )
			retList.AddRange( GetStackTargetables() );

		// The loop runs only when immunity or tags filter something, and then it also drops every
		// entry without a card object, nulls included. Only a stack-targeting card keeps the stacks,
		// which carry no card object, as S_CheckIsValidTarget accepts them for it.
		if( !canTargetImmune || ( tags != null && tags.Length > 0 ) ){
			// Walks backwards so RemoveAt never shifts an entry that is still to be visited.
			for( int i=retList.Count-1; i>=0; i--){
				if( retList[i] == null || retList[i].cgo == null ){
					if( retList[i] == null || targetType != CardBase.TARGET.STACK )
						retList.RemoveAt(i);
					continue;
				}
				if( !canTargetImmune
				   && retList[i].cgo.HasStatus( CardBase.EffectsData.EFFECT.SPELLPROOF)
				   ){
					// Example: with addPlayersforStack, a SPELLPROOF avatar whose card reports
					// IsPlayerCard stays; without it the avatar is dropped like any immune minion.
					if( !addPlayersforStack || !retList[i].cgo.GetCard().IsPlayerCard() ){
						retList.RemoveAt(i);
						continue;
					}
				}

				// Tags are tested only on entries that survived the immunity test; an entry whose
				// card fails CardBase.HasTagAND against the array is removed.
				if( tags != null && !CardBase.HasTagAND( retList[i].cgo.GetCard(), tags ) ){
					retList.RemoveAt(i);
				}
			}
		}

		// Removes every entry whose card is exclude, after the filters above have run.
		if( exclude != null ){
			for( int i=retList.Count-1; i>=0; i--){
				if( retList[i] != null && retList[i].cgo != null && retList[i].cgo.GetCard() == exclude ){
					retList.RemoveAt(i);
				}
			}
		}

		return retList.ToArray();
	}

	/// <summary>
	/// Lists every stack in registry order regardless of isActive or owner; returns an empty array
	/// when none are registered.
	/// </summary>
	public static CotSTargetable[] GetStackTargetables()
	{
		if( targetables == null ) return new CotSTargetable[0];
		List<CotSTargetable> retList = new List<CotSTargetable>();

		for( int i=0; i<targetables.Count; i++ )
		{
			if( targetables[i].targetType == TARGETABLETYPE.STACK )
				retList.Add( targetables[i] );
		}

		return retList.ToArray();
	}

	/// <summary>
	/// Keeps only active spell entries; opp flips the owner test from equal to different.
	/// </summary>
	public static CotSTargetable[] GetSpellTargetables( MagicSchoolPlayerController sourceOwner, bool opp = false )
	{
		if( targetables == null ) return new CotSTargetable[0];
		List<CotSTargetable> retList = new List<CotSTargetable>();

		for( int i=0; i<targetables.Count; i++ )
		{
			CotSTargetable targ = targetables[i];
			if( !targ.isActive || targ.targetType != TARGETABLETYPE.SPELL ) continue;

			if( !opp )
			{
				if( targ.owner == sourceOwner )
					retList.Add( targ );
			}else{
				if( targ.owner != sourceOwner )
					retList.Add( targ );
			}
		}
		
		return retList.ToArray();
	}

	/// <summary>
	/// Like GetSpellTargetables, but an entry also needs a card object whose GetIsAlive is true, so
	/// dead or card-less minions never become candidates.
	/// </summary>
	public static CotSTargetable[] GetLiveMinions( MagicSchoolPlayerController sourceOwner, bool opp = false )
	{
		if( targetables == null ) return new CotSTargetable[0];
		List<CotSTargetable> retList = new List<CotSTargetable>();

		for( int i=0; i<targetables.Count; i++ )
		{
			CotSTargetable targ = targetables[i];
			if( !targ.isActive || targ.targetType != TARGETABLETYPE.MINION
			   || targ.cgo == null || !targ.cgo.GetIsAlive() ) continue;


			if( !opp )
			{
				if( targ.owner == sourceOwner )
					retList.Add( targ );
			}else{
				if( targ.owner != sourceOwner )
					retList.Add( targ );
			}
		}

		return retList.ToArray();
	}

	/// <summary>
	/// Matches on the card object's owner rather than the owner field and returns the first hit in
	/// registry order, or null; isActive is not checked.
	/// </summary>
	public static CotSTargetable GetPlayerAvatarTargetable( MagicSchoolPlayerController sourceOwner, bool opp = false )
	{
		if( targetables == null ) return null;

		for( int i=0; i<targetables.Count; i++ )
		{
			CotSTargetable targ = targetables[i];
			if( targ.targetType != TARGETABLETYPE.AVATAR || targ.cgo == null ) continue;

			if( !opp )
			{
				if( targ.cgo.owner == sourceOwner )
					return targ;
			}else{
				if( targ.cgo.owner != sourceOwner )
					return targ;
			}
		}

		return null;
	}

	/// <summary>
	/// Linear search for the entry bound to a card object; returns null when there is none.
	/// </summary>
	public static CotSTargetable GetTargetable( CardGOController cgo )
	{
		if( targetables == null ) return null;

		for( int i=0; i<targetables.Count; i++ )
		{
			if( targetables[i].cgo == cgo ) return targetables[i];
		}
		
		return null;
	}

	public void SetGlow( bool val, int type )
	{
		// Out-of-range indices and empty slots are ignored, so callers may pass a glow type this
		// object lacks.
		if( glows.Length <= type || type < 0 ) return;
		if( glows[type] == null ) return;

		glows[type].SetActive( val );
	}
	
	void OnDestroy()
	{
		// Unregistering keeps destroyed objects out of later scans.
		if( targetables != null )
			targetables.Remove( this );
	}

	void Awake()
	{
		if( targetables == null )
			targetables = new List<CotSTargetable>();
		
		// Registering in Awake makes the entry findable before any Start runs.
		targetables.Add( this );
	}
	
	// Use this for initialization
	void Start () {
		// Falls back to the card object's owner when none was assigned; until this runs,
		// owner-based queries see the field as it was set before.
		if( owner == null && cgo != null )
			owner = cgo.owner;
	}

	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Kind of entry, which the card target rules and the lookup helpers match on.
	/// </summary>
	public enum TARGETABLETYPE
	{
		SPELL,
		MINION,
		AVATAR,
		STACK
	}
}
