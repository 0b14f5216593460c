/* -----------
Purpose:  	Generic minion pass that designates a minion as a player
----------- */
using UnityEngine;
using TMPro;

/* -----------
Class Name:  CardPlayer
Purpose:  	Generic minion pass that designates a minion as a player
----------- */
public class CardPlayer : CardMinion
{
	public override bool CanCounterAtk(CardBase atkedFrom)
	{
		// A player card never counterattacks, whatever its owner.
		return false; // players cant counter atk
	}


	void OnEnable()
	{
		type = CARDTYPE.MINION;
		subType = SUBTYPE.PLAYER;
	}

	
	public override void SetOwner(MagicSchoolPlayerController val)
	{
		base.SetOwner(val);
		isOnBoard = true;
		// A player card's defence mirrors its controller's health and starts full, and the card is
		// on the board and a token from the start.
		currMaxDef = val.health;
		defense = currMaxDef;
		addDefense = 0;
		currMaxDef = defense + addDefense;
		currDef = currMaxDef;
		hasSetAsToken = true;
	}


	public override int Damage(int val)
	{
		// Damage goes to the owner's health first, then to this card, including any armour, so the
		// two stay in step.
		owner.Damage(val, true);
		int ret = base.Damage(val);

		return ret;
	}


	public override int Heal(int val)
	{
		base.Heal(val);
		return owner.Heal(val);
	}


	public override void DoBuff(int atk, int def, bool affectDef = false)
	{
		base.DoBuff(atk, def, affectDef);
		// The owner's defence buff and health track the card buff; the base DoBuff has already
		// added the attack.
		owner.AddDefBuff(def);
		if (def > 0 || affectDef)
		{
			owner.Heal(def);
		}
	}


	public override int GetStat(STAT type)
	{
		switch(type)
		{
			case STAT.DEFMAX:
				// Maximum defence is reported as the base defence, which was set from the owner's
				// health.
				return defense;
			default:
				return base.GetStat(type);
		}
	}
}
