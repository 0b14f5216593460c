/*
 * Pooled visual for a status effect shown on a card, with spawn, position, ping and fill
 * animations. Init activates it for a card and effect, sets it up for player or opponent, and
 * starts periodic pings when pingType is BEFOREATK. Two delegates run each frame: updateDelegate
 * drives attack pings, and waitDestroyDelegate drives either the fill bar or the despawn
 * countdown. Because they share waitDestroyDelegate, starting a despawn replaces a running fill.
 * Each exit path resets the object and returns it through ObjectPooling.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusFXBaseController : MonoBehaviour {
    public const string c_posIdx = "PipIdx";
    public const string c_posTotalIdx = "TotalPips";

    public AnimEventController[] posAnim;
    public AnimEventController[] spawnAnim;
    public AnimEventController[] pingAnim;

    public Animator mainPosAnimator;//used for things that need to be lower for opp but higher for player
    public RuntimeAnimatorController[] mainPosAnimatorControllers;//0 top, 1 bottom

    public PosChanger[] posChangers;

    [System.Serializable]
    public struct PosChanger {
        public GameObject go;
        public Transform tokenPos;
        public Transform playerPos;
        public Transform oppPos;
    }

    public enum PINGTYPE {
        MANUAL, BEFOREATK
    }

    public PINGTYPE pingType;

    public Image fillImage;

    /// <summary>
    /// Init sets this and destroy clears it. SetTimer and SetAtkTimer ignore an inactive effect,
    /// and OnDisable uses the flag to catch effects still in use.
    /// </summary>
    protected bool isActive = false;

    protected CardBase currCB;
    protected CotSStackToken currToken;

    protected GlobalConsts.DelegateVoid waitDestroyDelegate;
    /// <summary>
    /// Positive only during a despawn countdown. OnDisable reads it to pool an effect that is
    /// disabled mid-despawn.
    /// </summary>
    protected float destroyTimer = 0f;
    public float despawnTime = 1.3f;

    protected GlobalConsts.DelegateVoid updateDelegate;

    public float atkPingTime = 0.35f;
    protected float atkTime = 3f;

    protected CardBase.EffectsData.EFFECT effect;

    protected float pingTimer = 0f;

    protected float fxTimerCurr = 0f;
    protected float fxTimerMax = -1f;

    /// <summary>
    /// pingTimer starts at the attack timer read from the token or game state, minus atkPingTime.
    /// With a reading of 2.0 and 0.35, the first ping comes 1.65 seconds later. Pinging starts only
    /// for a positive atkTime, because UpdateAtkTimer adds atkTime after each ping and zero would
    /// ping every frame.
    /// </summary>
    public void SetAtkTimer() {
        if(pingType != PINGTYPE.BEFOREATK) {
            return;
        }
        if(!isActive) {
            return;
        }

        if(currToken != null) {
            pingTimer = currToken.GetCurrTime() - atkPingTime;
            atkTime = currToken.GetMaxTime();
        }
        else {
            pingTimer = CotSGameState.S_GetMinionAtkTimer(currCB as CardMinion) - atkPingTime;
            atkTime = CotSGameState.S_GetMinionAtkMaxTimer(currCB as CardMinion);
        }

        if(atkTime > 0f) {
            updateDelegate = UpdateAtkTimer;
        }
    }

    /// <summary>
    /// A negative maxTime empties the bar, and stops UpdateFill only when it owns
    /// waitDestroyDelegate, so a running despawn is left alone. Otherwise the fill restarts from
    /// the given time left.
    /// </summary>
    public void SetTimer(float maxTime, float timeLeft) {
        if(fillImage == null||!isActive) {
            return;
        }
        if(maxTime<0f) {
            fillImage.fillAmount = 0;
            if(waitDestroyDelegate == UpdateFill) {
                waitDestroyDelegate = null;
            }
        }
        else {
            waitDestroyDelegate = UpdateFill;
            fxTimerMax = maxTime;
            fxTimerCurr = timeLeft;
        }
    }

    public virtual void Init(CardBase targetCard, CardBase.EffectsData.EFFECT effect) {

        this.effect = effect;

        isActive = true;

        if(spawnAnim != null) {
            foreach(AnimEventController ac in spawnAnim) {
                if(ac!= null) {
                    ac.BoolPlayTrue(string.Empty);
                }
            }
        }

        currCB = targetCard;

        currToken = CotSStack.GetToken(currCB);

        if(currCB!=null && mainPosAnimator != null && mainPosAnimatorControllers != null && mainPosAnimatorControllers.Length > 1) {
            if(currCB.IsPlayerCard()) {
                mainPosAnimator.runtimeAnimatorController = mainPosAnimatorControllers[1];
            }
            else {
                mainPosAnimator.runtimeAnimatorController = mainPosAnimatorControllers[0];
            }
        }

        // Non-player cards use tokenPos. Player cards use playerPos for the main player's side and
        // oppPos otherwise.
        if(currCB!=null && posChangers != null) {
            bool isPlayerCard = currCB.IsPlayerCard();
            bool isMainPlayer = currCB.GetOwner().isMainPlayer;

            foreach(PosChanger pc in posChangers) {
                if(pc.go != null) {
                    if(!isPlayerCard) {
                        pc.go.transform.position = pc.tokenPos.position;
                    }
                    else if(isMainPlayer) {
                        pc.go.transform.position = pc.playerPos.position;
                    }
                    else {
                        pc.go.transform.position = pc.oppPos.position;
                    }
                }
            }
        }

        SetAtkTimer();
    }

    /// <summary>
    /// An inactive GameObject is skipped outright. Without skipDespawn, an already inactive effect
    /// is skipped too, so a second call cannot restart the despawn. skipDespawn pools the object at
    /// once instead of turning the spawn bools off and waiting despawnTime seconds.
    /// </summary>
    public virtual void DestroyMe(bool skipDespawn = false) {

        if(!gameObject.activeSelf) {
            return;
        }


        if(!skipDespawn && !isActive) {
            return;
        }

        currCB = null;
        currToken = null;
        isActive = false;

        if(skipDespawn) {
            Reset();
            ObjectPooling.S_ReturnObjToPool(this.gameObject, false, true);
            return;
        }


        if(spawnAnim != null) {
            foreach(AnimEventController ac in spawnAnim) {
                if(ac!=null) {
                    ac.BoolPlayFalse(string.Empty);
                }
            }
        }

        // This replaces any UpdateFill in progress, since both share waitDestroyDelegate.
        waitDestroyDelegate = UpdateWaitDestroy;
        destroyTimer = despawnTime;

        
    }

    public virtual void SetPos(int idx, int totalIdx) {
        bool isPlayer = (currCB!=null && currCB.IsPlayerCard());
        foreach(AnimEventController ac in posAnim) {
            if(ac != null) {
                ac.SetIntParam(c_posIdx, idx);
                ac.SetIntParam(c_posTotalIdx, totalIdx);
                ac.SetBool("Player", isPlayer);

            }
            
        }
    }

    public virtual void PingFXManual() {
        PingFX();
    }

    public virtual void PingFX() {
        if(pingAnim == null || pingAnim.Length==0) {
            return;
        }
        foreach(AnimEventController ac in pingAnim) {
            if(ac != null) {
                ac.TriggerStart();
            }
        }
        
    }

    /// <summary>
    /// Disabling mid-life or mid-despawn returns the effect to the pool at once so it is not left active.
    /// </summary>
    void OnDisable() {
        if(destroyTimer > 0f || isActive) {
            currCB = null;
            currToken = null;
            isActive = false;
            Reset();
            ObjectPooling.S_ReturnObjToPool(this.gameObject, false, true);
            // Cleared after pooling so a later disable of the returned object does not pool it
            // again.
            destroyTimer = 0f;
        }
    }

    void Start() {
    }

    // Update is called once per frame
    void Update() {
        if(updateDelegate != null) {
            updateDelegate();
        }
        if(waitDestroyDelegate != null) {
            waitDestroyDelegate();
        }
    }

    public void UpdateWaitDestroy() {
        destroyTimer -= Time.deltaTime;

        if(destroyTimer > 0f) {
            return;
        }

        waitDestroyDelegate = null;

        Reset();
        ObjectPooling.S_ReturnObjToPool(this.gameObject, false, true);
    }

    /// <summary>
    /// Clears the card references and both delegates and empties the fill, so a pooled object has
    /// no leftover state at its next Init. The callers clear isActive.
    /// </summary>
    protected virtual void Reset() {
        currCB = null;
        currToken = null;
        waitDestroyDelegate = null;
        updateDelegate = null;
        
        if(fillImage != null) {
            fillImage.fillAmount = 0f;
        }
    }

    protected void UpdateAtkTimer() {
        pingTimer -= Time.deltaTime;

        if(pingTimer > 0f) {
            return;
        }

        

        // At expiry pingTimer is zero or slightly negative, so the status is checked about
        // atkPingTime ahead. Pinging stops for good once the card no longer holds the effect at
        // that time.
        if(currCB == null || !currCB.CheckHasStatusInTime(effect, pingTimer + atkPingTime)) {
            updateDelegate = null;
            return;
        }
        // Adding atkTime rather than resetting keeps each frame's overshoot, so the pings stay on
        // the attack period. With atkTime 3, an expiry at -0.02 schedules the next ping 2.98
        // seconds later.
        pingTimer += atkTime;
        PingFX();
    }

    protected void UpdateFill() {
        if(fxTimerCurr <= 0f) {
            return;
        }

        fxTimerCurr -= Time.deltaTime;
        // The fill shows the elapsed fraction: maxTime 4 with 3 left gives 0.25. It reaches 1 as
        // the time runs out, and UpdateFill then removes itself.
        fillImage.fillAmount = 1f - fxTimerCurr / fxTimerMax;

        if(fxTimerCurr <= 0f) {
            waitDestroyDelegate -= UpdateFill;
        }
    }
}
