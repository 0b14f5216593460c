/*
 * Holds the setup for one challenge: display text and materials, objectives, reward, timer, quips,
 * cards to cast, and minion targets and buffs. It also provides virtual hooks for challenge flow.
 * The base hooks only call SlideInBI when a tracker is set and return false. The tutorial
 * subclasses override them to run dialog and return true.
 */
using UnityEngine;

public class MSPGObjectivesGroup : MonoBehaviour {
    public string name = "Challenge Name";
    public string id;

    public string addDescription = "addDescription";

    public Material scrollMat;
    public Material avatarMat;

    public string bubbleDesc = "bubbleDesc";

    public bool hasRRGraph = false;

    public bool useObjTimer = false;

    public MSPGObjectivesBase[] objectives;

    public CardBase reward;

    public float timer = 180f;//in seconds

    public string[] startQuips;
    public string[] endQuips;

    public bool hasCastCard;
    public CardBase[] cardsToCast;

    public bool spawnAllMinions = true;
    public CardMinion[] targetCards;//which minions to target with the objective
    public CardBase[] minionBuffs;//which buffs are on init on the minions AND the player's minions

    public MSPGObjectiveTracker mspgObjTracker;
    
    public MSPGObjectivesBase[] GetObjectives() {
        return objectives;
    }

    public virtual bool OnStartChallenge() {
        if(mspgObjTracker != null) {
            mspgObjTracker.SlideInBI();
        }
        return false;
    }

    public virtual bool CheckDoProc() {
        return false;
    }

    public virtual void OnTap(bool checkCanTap = true) {
    }
}
