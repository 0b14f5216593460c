/*
 * Fetches the backend card list and a card-id map asynchronously, then walks the backend records
 * in order and checks each one against the local card definition from CardDeck. The scan starts
 * only once both replies have arrived: each callback sets its own flag, and whichever reply lands
 * second starts the scan. The scan stops on the first record that fails comparison, leaves
 * currCardIdx on it and shows it field by field, marking each field that conflicts.
 * DoContinueCheck steps past the shown record and resumes the scan, and DoCheckCurrent shows the
 * same record again.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardConsolidatingController : MonoBehaviour
{
	/// <summary>
	/// One display row per backend field. DisplayCardData writes the backend value into each row
	/// and marks the row when it disagrees with the local card.
	/// </summary>
	public CardConsolidatingStat	textId;
	public CardConsolidatingStat 	textType;
	public CardConsolidatingStat 	textRarity;
	public CardConsolidatingStat	textSchool;
	public CardConsolidatingStat 	textCost;
	public CardConsolidatingStat 	textGemCol;
	public CardConsolidatingStat	textCastTime;
	public CardConsolidatingStat 	textDmg;
	public CardConsolidatingStat	textDef;
	public CardConsolidatingStat 	textDur;
	public CardConsolidatingStat	textHidden;
	public CardConsolidatingStat 	textDesc;
	public CardConsolidatingStat	textEffectText;

	/// <summary>
	/// When true, the description and effect text must also match for a card to pass the scan.
	/// CheckHasConflict compares them whatever this flag says.
	/// </summary>
	public bool						checkDesc;

	/// <summary>
	/// Set only by OnGetBackendCardData, and only from a non-null array.
	/// </summary>
	protected DataLogging.GetBackendCardData[] cardData;
	protected bool						doneGetCardData;
	protected bool						doneGetCardMap;
	/// <summary>
	/// Index into cardData. -1 means the scan has not started yet.
	/// </summary>
	protected int						currCardIdx = -1;

	protected List<CardBase.CARDTAG> cardTags;

	/// <summary>
	/// Chooses which field CheckHasConflict compares. There is no entry for id or hidden.
	/// </summary>
	public enum CARDSTAT
	{
		TYPE=0,
		RARITY,
		SCHOOL,
		COST,
		GEMCOL,
		CASTTIME,
		DMG,
		DEF,
		DUR,
		DESC,
		EFFECTTEXT,
	};

	/// <summary>
	/// Shows the current record again without moving on. The range check covers the -1 "not
	/// started" state.
	/// </summary>
	public void DoCheckCurrent(){
		if (currCardIdx >= 0 && currCardIdx < cardData.Length)
			DisplayCardData (cardData[currCardIdx]);
	}

	/// <summary>
	/// Moves past the mismatched record that is on screen, then resumes the scan from the next one.
	/// From -1 this starts at index 0.
	/// </summary>
	public void DoContinueCheck(){
		currCardIdx++;
		ContinueDoStartConsolidateData ();
	}

	public void ToggleCheckDesc(bool val){
		checkDesc = val;
	}

	/// <summary>
	/// Both requests go out together. The order of their replies is not fixed, which is why the two
	/// done flags exist.
	/// </summary>
	void Start ()
	{
		cardTags = new List<CardBase.CARDTAG> ();
		DataLogging.S_GetAllBackendCardData (OnGetBackendCardData);
		DataLogging.S_InitCardIdMapper (GetCardMapRet);
	}

	void Update ()
	{
	}

	/// <summary>
	/// 0 means success. Any other value logs a message and leaves doneGetCardMap false, so the scan
	/// cannot start from either callback.
	/// </summary>
	protected void GetCardMapRet(int param){
		if (param != 0) {
			DebugPlayerUI.AddSystemText ("Fail get card map");
			return;
		}
		doneGetCardMap = true;
		if (doneGetCardData)
			ContinueDoStartConsolidateData ();
	}

	protected void OnGetBackendCardData(DataLogging.GetBackendCardData[] data)
	{
		// A null reply is ignored and doneGetCardData stays false.
		if (data == null)
			return;
		
		doneGetCardData = true;
		
		cardData = data;
		
		if (doneGetCardMap)
			ContinueDoStartConsolidateData ();
	}

	/// <summary>
	/// Resumes from currCardIdx and moves -1 up to 0. Records that pass are skipped. Example:
	/// records 0 and 1 match and record 2 does not, so record 2 is shown and currCardIdx stays 2;
	/// DoContinueCheck then resumes at 3.
	/// </summary>
	protected void ContinueDoStartConsolidateData(){
		
		if (currCardIdx < 0)
			currCardIdx = 0;
		
		while (currCardIdx < cardData.Length) {
			
			if (!CompareCards (cardData [currCardIdx])) {
				DisplayCardData (cardData [currCardIdx]);
				return;
			}
			currCardIdx++;
		}
		// Reached only when every remaining record passed.
		DebugPlayerUI.AddSystemText ("Done Checks");
	}

	/// <summary>
	/// Picks the comparison by the lower-cased type string. Champion and both creature types use
	/// the minion checks. Any other type string returns true, so that record is never shown.
	/// </summary>
	protected bool CompareCards(DataLogging.GetBackendCardData backendCard){
		switch (backendCard.type.ToLower ()) {
		case "spell": return CompareCardsSpell (backendCard); 
		case "armour": return CompareCardsArmour (backendCard); 
		case "weapon": return CompareCardsWeapon (backendCard); 
		case "champion": return CompareCardsCreature (backendCard); 
		case "creature": return CompareCardsCreature (backendCard); 
		case "creature ghost": return CompareCardsCreature (backendCard); 
		}

		return true;
	}

	/// <summary>
	/// Returns false when the card is null (logged as missing) or when any shared field differs.
	/// Enum fields are compared by name against the upper-cased backend text, so "rare" must match
	/// an enum value named RARE.
	/// </summary>
	protected bool CompareCardsBase(DataLogging.GetBackendCardData backendCard, CardBase cb){
		// compare base
		if (cb == null) {
			DebugPlayerUI.AddSystemText (backendCard.id + " " + backendCard.name + " missing");
			return false;
		} else
			DebugPlayerUI.AddSystemText (cb.cardId + " " + backendCard.id + " checked");

		if (backendCard.casting_cost != cb.cost)
			return false;
		if (backendCard.casting_time != cb.castTime)
			return false;
		
		if (backendCard.rarity.ToUpper () != cb.rarity.ToString ())
			return false;
		if (backendCard.school.ToUpper () != cb.element.ToString ())
			return false;
		if (backendCard.natural_gem_colour.ToUpper () != cb.gemColor.ToString ())
			return false;
		if (checkDesc && backendCard.description != cb.description)
			return false;
		if (checkDesc && backendCard.effect_text != cb.spellbookDesc)
			return false;

		// Each space-separated word of the backend type that maps to a tag must be present on the
		// card. Words that do not map are ignored. Example: "creature ghost" requires MINION, plus
		// GHOST if that name exists in CARDTAG.
		string[] splitTags = backendCard.type.Split (' ');
		
		// only compare what is available in the spreadsheet ignore others
		if (cardTags == null)
			cardTags = new List<CardBase.CARDTAG> ();
		cardTags.Clear ();
		
		int i = 0;
		CardBase.CARDTAG currTag;
		for (; i < splitTags.Length; i++) {
			if (TryGetTagFromString (splitTags [i], out currTag) == false)
				continue;
			
			if (!cb.HasTag (currTag))
				return false;
		}
		return true;
	}
	/// <summary>
	/// The "as" cast yields null when the card is not a CardSpell, and CompareCardsBase then
	/// reports it as missing. HEAL spells skip the defence check.
	/// </summary>
	protected bool CompareCardsSpell(DataLogging.GetBackendCardData backendCard){
		string stringid = DataLogging.GetStringIdFromCardIntId(backendCard.id);
		CardSpell cardSpell = CardDeck.GetCard (stringid) as CardSpell;
		
		if (!CompareCardsBase (backendCard, cardSpell))
			return false;

		if (backendCard.damage != cardSpell.GetStat(CardBase.STAT.ATK))
			return false;
		if (cardSpell.subtype != CardSpell.SUBTYPE.HEAL)
			if (backendCard.defence != cardSpell.GetStat(CardBase.STAT.DEF))
				return false;
		return true;
	}
	/// <summary>
	/// Backend defence is checked against both the DEF stat and the ORIDURABILITY stat.
	/// </summary>
	protected bool CompareCardsArmour(DataLogging.GetBackendCardData backendCard){
		string stringid = DataLogging.GetStringIdFromCardIntId(backendCard.id);
		CardEquipment cardEquip = CardDeck.GetCard (stringid) as CardEquipment;
		
		if (!CompareCardsBase (backendCard, cardEquip))
			return false;

		if (backendCard.damage != cardEquip.GetStat(CardBase.STAT.ATK))
			return false;
		if (backendCard.defence != cardEquip.GetStat(CardBase.STAT.DEF))
			return false;
		if (backendCard.defence != cardEquip.GetStat(CardBase.STAT.ORIDURABILITY))
			return false;
		return true;
	}
	/// <summary>
	/// For weapons, backend durability is checked against ORIDURABILITY.
	/// </summary>
	protected bool CompareCardsWeapon(DataLogging.GetBackendCardData backendCard){
		string stringid = DataLogging.GetStringIdFromCardIntId(backendCard.id);
		CardEquipment cardEquip = CardDeck.GetCard (stringid) as CardEquipment;
		
		if (!CompareCardsBase (backendCard, cardEquip))
			return false;

		if (backendCard.damage != cardEquip.GetStat(CardBase.STAT.ATK))
			return false;
		if (backendCard.durability != cardEquip.GetStat(CardBase.STAT.ORIDURABILITY))
			return false;
		return true;
	}
	/// <summary>
	/// For minions, backend durability is checked against the DEF stat.
	/// </summary>
	protected bool CompareCardsCreature(DataLogging.GetBackendCardData backendCard){
		string stringid = DataLogging.GetStringIdFromCardIntId(backendCard.id);
		CardMinion cardMinion = CardDeck.GetCard (stringid) as CardMinion;
		
		if (!CompareCardsBase (backendCard, cardMinion))
			return false;
		
		if (backendCard.damage != cardMinion.GetStat(CardBase.STAT.ATK))
			return false;
		if (backendCard.durability != cardMinion.GetStat(CardBase.STAT.DEF))
			return false;
		return true;

	}

	/// <summary>
	/// Always writes every row from the backend record, whether or not the local card exists. When
	/// CardDeck has no card, every row except hidden is marked as a conflict.
	/// </summary>
	protected void DisplayCardData(DataLogging.GetBackendCardData backendCard){

		string stringid = DataLogging.GetStringIdFromCardIntId(backendCard.id);
		CardBase card = CardDeck.GetCard (stringid);
		textId.SetText(backendCard.id + stringid, CheckHasConflict(backendCard, card, CARDSTAT.TYPE));

		// get card data and compare!
		textType.SetText(backendCard.type, CheckHasConflict(backendCard, card, CARDSTAT.TYPE));
		textRarity.SetText(backendCard.rarity,CheckHasConflict(backendCard, card, CARDSTAT.RARITY));
		textSchool.SetText(backendCard.school,CheckHasConflict(backendCard, card, CARDSTAT.SCHOOL));
		textCost.SetText(backendCard.casting_cost.ToString(),CheckHasConflict(backendCard, card, CARDSTAT.COST));
		textGemCol.SetText(backendCard.natural_gem_colour,CheckHasConflict(backendCard, card, CARDSTAT.GEMCOL));
		textCastTime.SetText(backendCard.casting_time.ToString(),CheckHasConflict(backendCard, card, CARDSTAT.CASTTIME));
		textDmg.SetText(backendCard.damage.ToString(),CheckHasConflict(backendCard, card, CARDSTAT.DMG));
		textDef.SetText(backendCard.defence.ToString(),CheckHasConflict(backendCard, card, CARDSTAT.DEF));
		textDur.SetText(backendCard.durability.ToString(),CheckHasConflict(backendCard, card, CARDSTAT.DUR));
		textDesc.SetText(backendCard.description,CheckHasConflict(backendCard, card, CARDSTAT.DESC));
		textEffectText.SetText(backendCard.effect_text,CheckHasConflict(backendCard, card, CARDSTAT.EFFECTTEXT));
		// A chest_reward of 0 displays "Yes". The row conflicts when that answer differs from
		// card.hidden. Example: chest_reward 0 with hidden false is marked. With no card, this row
		// is never marked.
		textHidden.SetText((backendCard.chest_reward != 0) ? "No" : "Yes", (card != null && ((backendCard.chest_reward == 0) != card.hidden)));
	}

	/// <summary>
	/// A null card counts as a conflict for every stat. Stat and card-type pairs that have no
	/// comparison below fall through to hasConflict, which stays false.
	/// </summary>
	protected bool CheckHasConflict(DataLogging.GetBackendCardData backendCard, CardBase cb, CARDSTAT stat){
		if (cb == null)
			return true;
		
		bool hasConflict = false;
		switch (stat) {
		// Uses the same tag rule as CompareCardsBase: unmapped words are ignored, and the first
		// mapped tag missing from the card is a conflict.
		case CARDSTAT.TYPE:
		{
			// split tags 
			string[] splitTags = backendCard.type.Split (' ');
			
			// only compare what is available in the spreadsheet ignore others
			if (cardTags == null)
				cardTags = new List<CardBase.CARDTAG> ();
			cardTags.Clear ();
			
			int i=0;
			CardBase.CARDTAG currTag;
			for (; i < splitTags.Length; i++) 
			{
				if (TryGetTagFromString (splitTags [i], out currTag)==false)
					continue;
				
				if (!cb.HasTag (currTag)) 
					return true;
			}
		}
			break;
		case CARDSTAT.RARITY: return (backendCard.rarity.ToUpper() != cb.rarity.ToString());
		case CARDSTAT.SCHOOL: return (backendCard.school.ToUpper() != cb.element.ToString());
		case CARDSTAT.COST: return (backendCard.casting_cost != cb.cost);
		case CARDSTAT.GEMCOL: return (backendCard.natural_gem_colour.ToUpper() != cb.gemColor.ToString());
		case CARDSTAT.CASTTIME: return (backendCard.casting_time != cb.castTime);
		// DESC and EFFECTTEXT are compared against the same card fields as the ones used in
		// CompareCardsBase.
		case CARDSTAT.DESC: return ( backendCard.description != cb.description);
		case CARDSTAT.EFFECTTEXT: return (backendCard.effect_text != cb.spellbookDesc);
		case CARDSTAT.DMG: return (backendCard.damage != cb.GetStat(CardBase.STAT.ATK));
		// Defence is only compared for equipment whose subtype is 1. For any other card this
		// reports no conflict.
		case CARDSTAT.DEF:
			{
				if( cb.type == CardBase.CARDTYPE.EQUIPMENT && cb.GetSubType() == 1 )
					return (backendCard.defence != cb.GetStat(CardBase.STAT.DEF));
			}
			break;
		// Minions compare durability to DEF, and so does equipment with subtype 0. Every other
		// card reports no conflict.
		case CARDSTAT.DUR:
			{
				if (cb.type == CardBase.CARDTYPE.MINION)
					return (backendCard.durability != cb.GetStat(CardBase.STAT.DEF));
				else if (cb.type == CardBase.CARDTYPE.EQUIPMENT)
				{
					if( cb.GetSubType() == 0 )
						return (backendCard.durability != cb.GetStat(CardBase.STAT.DEF));
				}
			}
			break;
		}
		
		return hasConflict;
	}

	/// <summary>
	/// Upper-cases the word first and maps "CREATURE" straight to MINION. Unknown names make
	/// Enum.Parse throw ArgumentException, which logs a warning. Numeric text parses but fails the
	/// IsDefined name check, so it returns false.
	/// </summary>
	protected bool TryGetTagFromString(string val, out CardBase.CARDTAG currTag)
	{
		val = val.ToUpper ();
		if (val == "CREATURE")
		{
			currTag = CardBase.CARDTAG.MINION;
			return true;
		}
		
		try 
		{
			currTag = (CardBase.CARDTAG)System.Enum.Parse(typeof(CardBase.CARDTAG), val);
			
			if(System.Enum.IsDefined(typeof(CardBase.CARDTAG),val))
				return true;
		}
		catch(System.ArgumentException)
		{
			Debug.LogWarning("No such tag " + val);
		}
		
		// Placeholder required by the out parameter. Callers ignore it whenever the method returns
		// false.
		currTag = CardBase.CARDTAG.ARMOUR;
		
		return false;
	}
}
