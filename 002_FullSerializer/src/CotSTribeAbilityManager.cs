/// <summary>
/// Builds the inherent effect that a tribe grants, choosing it by tribe id and constructing a new
/// CardBase.EffectsData on each call, so callers may change the result without affecting other
/// cards. Ids -1 and 0 both give the Joy effect, 1 gives Fury and 2 gives Fear; any other id yields
/// null.
/// </summary>
public class CotSTribeAbilityManager
{
	public CotSTribeAbilityManager ()
	{
	}

	public static CardBase.EffectsData GetTribeEffect( int tribeId )
	{
		CardBase.EffectsData retData = null;

		switch( tribeId )
		{
		case -1:
		case 0:
			retData = GetTribeEffectJoy();
			break;
		case 1:
			retData = GetTribeEffectFury();
			break;
		case 2:
			retData = GetTribeEffectFear();
			break;
		}

		return retData;
	}

	public static CardBase.EffectsData GetTribeEffectJoy()
	{
		CardBase.EffectsData retData = null;

		retData = new CardBase.EffectsData();
		// The values are stored as given; what they mean is up to the code that applies
		// EffectsData.
		retData.effect = CardBase.EffectsData.EFFECT.SCALEMANAGAIN;
		retData.val1 = 1.2f;
		retData.type = CardBase.EffectsData.DURTYPE.INHERENT;

		return retData;
	}

	public static CardBase.EffectsData GetTribeEffectFear()
	{
		CardBase.EffectsData retData = null;

		retData = new CardBase.EffectsData();
		retData.effect = CardBase.EffectsData.EFFECT.REDUCEMANACOST;
		retData.val1 = 1f;
		retData.valStr = "FEAR,MINION";
		retData.type = CardBase.EffectsData.DURTYPE.INHERENT;

		return retData;
	}

	public static CardBase.EffectsData GetTribeEffectFury()
	{
		CardBase.EffectsData retData = null;

		retData = new CardBase.EffectsData();
		retData.effect = CardBase.EffectsData.EFFECT.AURA;
		retData.val1 = 1f;
		retData.val2 = 4f;
		retData.valStr = "FURY";
		retData.type = CardBase.EffectsData.DURTYPE.INHERENT;

		// Fury also carries a single on-attack effect, an aura-duration stat buff, stored as a
		// one-element array.
		CardBase.EffectsData.ApplyEffect aEffect1 = new CardBase.EffectsData.ApplyEffect();
		aEffect1.effect = CardBase.EffectsData.EFFECT.ADDSTATBUFF;
		aEffect1.val1 = 1f;
		aEffect1.val2 = 0f;
		aEffect1.type = CardBase.EffectsData.DURTYPE.AURA;

		retData.onAtkApplyEffects = new CardBase.EffectsData.ApplyEffect[1];
		retData.onAtkApplyEffects[0] = aEffect1;

		return retData;
	}
}
