/*
 * Keeps the most recently awakened instance in a static field so DoShake can be called from
 * anywhere. DoShake maps each shake type to a trigger on that instance's AnimatorTriggerer, and
 * does nothing when no instance or triggerer exists.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour {
	public enum SHAKE{
		WINLOSE,
		DRAW,
		DMG,
		DISCARD,
		CARDDIE,
		CHARGE,
	}
	protected static CameraShake camShake;
	
	public AnimatorTriggerer anim;
	
	protected const string strDraw = "Draw";
	protected const string strDiscard = "Discard";
	protected const string strCardDIe = "CardDie";
	protected const string strCharge = "Draw";
	
	protected const string strDmg = "Dmg";
	
	public static void DoShake(SHAKE type = SHAKE.DMG){
		if(camShake == null || camShake.anim == null){
			return;
		}
		switch(type){
		case SHAKE.WINLOSE:
			camShake.anim.TriggerEnd();
			break;
		case SHAKE.DRAW:
			camShake.anim.TriggerStr(strDraw);
			break;
		case SHAKE.DMG:
			camShake.anim.TriggerStr(strDmg);
			break;
		case SHAKE.DISCARD:
			camShake.anim.TriggerStr(strDiscard);
			break;
		case SHAKE.CARDDIE:
			camShake.anim.TriggerStr(strCardDIe);
			break;
		case SHAKE.CHARGE:
			camShake.anim.TriggerStr(strDraw);
			break;
		// Only reached for values cast from outside the enum.
		default:
			camShake.anim.TriggerStart();
			break;
		}
	}
	
	void OnDestroy(){
		// Clears the static field only if it still points here, so destroying an older instance
		// leaves a newer one registered.
		if(camShake == this){
			camShake = null;
		}
	}
	void Awake(){
		camShake = this;
	}
}
