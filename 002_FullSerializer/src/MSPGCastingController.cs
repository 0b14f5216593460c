/*
 * Runs a spell challenge driven by heart-rate variability. While charging, each frame turns the
 * HRV reading from a sibling HRVWrapper into magic power and banks one fireball each time that
 * power reaches smallFBThreshold. Once the banked fireballs cover the cast card's cost, it hands
 * them to the projectile manager. A per-frame delegate switches between charging, a one-second
 * pause after minions die, and doing nothing, while the phase moves from CASTING to WAIT on
 * firing, to SHOOT when the projectile manager reports a hit, and back to CASTING in OnDoneDamage.
 * Card objects come from the object pool and are spawned lazily in CheckBoardCards, and a static
 * instance lets other code register cast, damage and defeat callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;

public class MSPGCastingController : MonoBehaviour {
  public enum PHASE {
    CASTING,
    WAIT,
    SHOOT
  }

  public delegate void DelegateCardGO(CardGOController param);

  /// <summary>
  /// Set in Awake to the newest instance and cleared in OnDestroy only if it still points at the
  /// destroyed one. The static Add and Remove methods do nothing while it is null, so callbacks
  /// registered before any controller wakes are dropped.
  /// </summary>
  public static MSPGCastingController mspgcc;

  /// <summary>
  /// Magic power per banked fireball, also passed to the projectile manager in Start. With 1 the
  /// power text equals the fireball count; with 0.5, four fireballs show as 2.
  /// </summary>
  public float smallFBThreshold = 1f;

  protected float chargeRate = 1f;
  protected float waitTimer = 1f;
  public Text powerText;
  public AnimController[] fillingAnims;
  public MSCastingProjectileManager projManager;

  public GameObject cardGoPrefab;
  public Transform castCardPos;

  public GameObject castCardMovementAnimPrefab;
  public Transform[] minionPos;
  public GameObject minionMovementAnimPrefab;

  private HRVWrapper hrvWrapper;

  protected MSPGCastingController.PHASE currPhase;
  protected bool ended;
  protected bool started;

  protected CardGOController[] minionTargetCGOs;
  protected GameObject[] minionMovementAnims;
  protected CardMinion[] minionTargetCards;
  protected bool spawnAllMinions;
  protected CardBase[] minionBuffs;

  protected CardGOController autoShootCard;
  protected CardBase castCard;
  protected AnimatorTriggerer castCardMovementAnim;
  /// <summary>
  /// Fireballs needed per cast, taken from the cast card's cost when CheckBoardCards spawns it; -1
  /// until then.
  /// </summary>
  protected int castCost = -1;

  /// <summary>
  /// Partial charge toward the next fireball; the filling animations show it as
  /// storedMagicPower/smallFBThreshold.
  /// </summary>
  protected float storedMagicPower;

  protected float chargeTimer;
  protected float maxTime;
  protected int dmgDealt;
  protected int defeated;

  protected float nextCheck;
  protected float waitMoveIn;
  /// <summary>
  /// Banked fireballs; each cast consumes castCost of them, and the power text shows
  /// floor(fireballsSpawned*smallFBThreshold).
  /// </summary>
  protected int fireballsSpawned;

  /// <summary>
  /// Per-frame work run by Update: UpdateFBChargerCB while charging, UpdateWaitDie during the pause
  /// after a defeat, and null when stopped.
  /// </summary>
  protected GlobalConsts.DelegateVoid updateDelegate;

  protected MSPGCastingController.DelegateCardGO onCastDel;

  protected GlobalConsts.DelegateInt onDmgDel;
  protected GlobalConsts.DelegateInt onDefeatDel;

  protected int castDmg;

  protected bool hasInitCards;
  /// <summary>
  /// Set after minions are defeated so that the next charging frame respawns their empty slots.
  /// </summary>
  protected bool checkSpawnCards;


  public static void AddOnCastDel(MSPGCastingController.DelegateCardGO del) {
    if (mspgcc == null) {
      return;
    }

    mspgcc.onCastDel += del;
  }

  public static void RemoveOnCastDel(MSPGCastingController.DelegateCardGO del) {
    if (mspgcc == null) {
      return;
    }

    try {
      mspgcc.onCastDel -= del;
    }
    catch (System.Exception e) {

    }
  }

  public static void AddOnDefeatDel(GlobalConsts.DelegateInt del) {
    if (mspgcc == null) {
      return;
    }

    mspgcc.onDefeatDel += del;
  }

  public static void RemoveOnDefeatDel(GlobalConsts.DelegateInt del) {
    if (mspgcc == null) {
      return;
    }

    try {
      mspgcc.onDefeatDel -= del;
    }
    catch (System.Exception e) {

    }
  }

  public static void AddOnDmgDel(GlobalConsts.DelegateInt del) {
    if (mspgcc == null) {
      return;
    }

    mspgcc.onDmgDel += del;
  }

  public static void RemoveOnDmgDel(GlobalConsts.DelegateInt del) {
    if (mspgcc == null) {
      return;
    }

    try {
      mspgcc.onDmgDel -= del;
    }
    catch (System.Exception e) {

    }
  }

  /// <summary>
  /// Clears only the damage and defeat listeners; cast listeners added through AddOnCastDel stay
  /// registered.
  /// </summary>
  public void ResetDels() {
    onDefeatDel = null;
    onDmgDel = null;
  }

  /// <summary>
  /// Zeroes the charge and pushes that empty fraction to the fill animations before charging
  /// starts.
  /// </summary>
  public void StartChallenge() {
    storedMagicPower = 0f;
    if (fillingAnims != null) {
      foreach (AnimController ac in fillingAnims) {
        ac.SetTarget(storedMagicPower/smallFBThreshold);
      }
    }
    currPhase = PHASE.CASTING;
    StartDoCharge();

    if (fillingAnims != null) {
      foreach (AnimController ac in fillingAnims) {
        ac.SetTarget(storedMagicPower/smallFBThreshold);
      }
    }
  }

  /// <summary>
  /// Returns everything CheckBoardCards spawned to the pool and stops charging. Dropping
  /// minionTargetCGOs means no minions respawn until SetMinionTargetCard runs again, and clearing
  /// hasInitCards makes the next DoInitCards or charging frame spawn a new cast card.
  /// </summary>
  public void StopChallenge() {
    if (autoShootCard != null) {
      autoShootCard.DestroyMe(false, true);
      autoShootCard.transform.SetParent(castCardPos);
      autoShootCard = null;

      if (castCardMovementAnim != null) {
        ObjectPooling.S_ReturnObjToPool(castCardMovementAnim.gameObject, false, true);
      }
      castCardMovementAnim = null;
    }

    if (minionTargetCGOs != null) {
      for (int i = 0; i < minionTargetCGOs.Length; ++i) {
        if (minionTargetCGOs[i] != null) {
          minionTargetCGOs[i].DestroyMe(false, true);
        }

        if (minionMovementAnims != null && minionMovementAnims.Length > i) {
          ObjectPooling.S_ReturnObjToPool(minionMovementAnims[i], false, true);
        }
      }
    }
    minionTargetCGOs = null;
    minionMovementAnims = null;
    StopCharge();
    hasInitCards = false;
  }

  public void SetCastCard(CardBase card) {
    if (card != null) {
      // Keeps its own copy so that Reset and in-play stat changes leave the passed-in card asset
      // alone.
      castCard = Object.Instantiate(card);
    }
    else {
      castCard = null;
    }
  }

  /// <summary>
  /// With spawnAll there is one board slot per card, each showing its matching card; otherwise
  /// there is a single slot that GetMinionCard fills at random. minionMovementAnims is allocated
  /// only when a movement prefab exists, matching CheckBoardCards, which touches it only in that
  /// case.
  /// </summary>
  public void SetMinionTargetCard(CardMinion[] cards, bool spawnAll) {
    spawnAllMinions = spawnAll;

    if (cards == null) {
      minionTargetCGOs = null;
      return;
    }

    //if target cards change then any saved minion GOs are invalid
    if (spawnAllMinions) {
      minionTargetCGOs = new CardGOController[cards.Length];

      if (minionMovementAnimPrefab != null) {
        minionMovementAnims = new GameObject[cards.Length];
      }
    }
    else {
      minionTargetCGOs = new CardGOController[1];

      if (minionMovementAnimPrefab != null) {
        minionMovementAnims = new GameObject[1];
      }
    }

    minionTargetCards = new CardMinion[cards.Length];

    for (int i = 0; i < cards.Length; ++i) {
      minionTargetCards[i] = Object.Instantiate(cards[i]);
    }
  }

  public void SetMinionBuffs(CardBase[] cards) {
    if (cards == null) {
      minionBuffs = null;
      return;
    }

    minionBuffs = new CardBase[cards.Length];

    for (int i = 0; i < cards.Length; ++i) {
      minionBuffs[i] = Object.Instantiate(cards[i]);
    }
  }

  /// <summary>
  /// Spawns the board cards once; later calls are ignored until StopChallenge clears hasInitCards.
  /// </summary>
  public void DoInitCards() {
    if (hasInitCards) {
      return;
    }

    CheckBoardCards();
  }

  void OnDestroy() {
    if (mspgcc == this) {
      mspgcc = null;
    }
  }

  void Awake() {
    mspgcc = this;
  }

  void Start() {
    // The HRV source must sit on this same GameObject, because UpdateFBCharger reads it every
    // charging frame.
    hrvWrapper = GetComponent<HRVWrapper>();

    if (projManager != null) {
      projManager.SetPowerPerBall(smallFBThreshold);
      projManager.AddOnSingleFBHit(OnCastFBHit);
    }

    // maxTime is the session length in seconds and chargeRate is its reciprocal, so a steady HRV
    // of 1 yields 10 power per session. For example, 6 breaths at 6 BPM gives maxTime 60 and
    // chargeRate 1/60, which is 1/6 power per second, or one fireball every 6 seconds at threshold
    // 1.
    maxTime = MMMeterBase.breathNum * 60f / GlobalConsts.BPM;
    chargeRate = 1f / maxTime;
  }

  void Update() {
    if (updateDelegate != null) {
      updateDelegate();
    }
  }

  /// <summary>
  /// Called by the projectile manager when the fired fireball lands, and needs autoShootCard to be
  /// set. Its total attack becomes castDmg for the damage callbacks, and the slot is cleared so the
  /// next CheckBoardCards spawns a fresh cast card.
  /// </summary>
  protected void OnCastFBHit() {
    currPhase = PHASE.SHOOT;

    castDmg = autoShootCard.GetCard().GetStat(CardBase.STAT.ATKTOTAL);
    autoShootCard.TriggerCastGlow(null, true, true);

    if (onCastDel != null) {
      onCastDel(autoShootCard);
    }

    if (castCardMovementAnim != null) {
      castCardMovementAnim.TriggerStart();
    }
    autoShootCard = null;
  }

  /// <summary>
  /// CheckBoardCards runs before the defeat scan, so minions emptied here are only respawned on a
  /// charging frame after the pause. Each minion failing CheckCardIntegrity adds castDmg to
  /// dmgDealt (two defeats at castDmg 3 give 6) and is moved from its movement anim under its
  /// minionPos anchor.
  /// </summary>
  protected void OnDoneDamage() {
    CheckBoardCards();

    currPhase = PHASE.CASTING;
    dmgDealt = 0;
    defeated = 0;
    for (int i = 0; i < minionTargetCGOs.Length; ++i) {
      if (minionTargetCGOs[i] != null && !minionTargetCGOs[i].CheckCardIntegrity()) {
        dmgDealt += castDmg;
        defeated++;

        if (minionPos.Length > i) {
          minionTargetCGOs[i].transform.SetParent(minionPos[i]);
        }
        minionTargetCGOs[i] = null;

        if (minionMovementAnims != null && minionMovementAnims.Length > i) {
          ObjectPooling.S_ReturnObjToPool(minionMovementAnims[i], false, true);
        }
      }
    }

    // With defeats, the callbacks wait out a one-second pause in UpdateWaitDie; otherwise castDmg
    // goes to the damage listeners at once and updateDelegate is left as it was.
    if (defeated > 0) {
      updateDelegate = UpdateWaitDie;
      waitTimer = 1f;

      checkSpawnCards = true;
    }
    else {
      if (onDefeatDel != null && defeated > 0) {
        onDefeatDel(defeated);
      }

      if (onDmgDel != null) {
        onDmgDel(castDmg);
      }
    }
  }

  protected void StartDoCharge() {
    updateDelegate = UpdateFBChargerCB;

    foreach (AnimController ac in fillingAnims) {
      ac.SetPlaying(true);
    }
  }

  /// <summary>
  /// Parks the fill animations at position 1.0; with updateDelegate null, Update does nothing until
  /// StartDoCharge runs.
  /// </summary>
  protected void StopCharge() {
    updateDelegate = null;

    foreach (AnimController ac in fillingAnims) {
      ac.SetPlaying(false);
      ac.SetCurrPos(1.0f, false);
    }
  }

  /// <summary>
  /// Counts waitTimer down, then resumes charging and reports the defeat count followed by castDmg.
  /// </summary>
  protected void UpdateWaitDie() {
    waitTimer-=Time.deltaTime;

    if (waitTimer > 0f) {
      return;
    }

    updateDelegate = UpdateFBChargerCB;

    if (onDefeatDel != null && defeated > 0) {
      onDefeatDel(defeated);
    }

    if (onDmgDel != null) {
      onDmgDel(castDmg);
    }
  }

  protected void UpdateFBChargerCB() {
    UpdateFBCharger();
  }

  /// <summary>
  /// last lets a bar within 0.0001 of the threshold count as a full fireball, which can leave
  /// storedMagicPower slightly below zero. No charge is added while the game is paused.
  /// </summary>
  protected void UpdateFBCharger(bool last = false) {
    if (GlobalConsts.gamePause) {
      return;
    }

    float delta = Time.deltaTime;
    // HRV 0.5 at chargeRate 1/60 gives 1/12 power per second.
    float dMagic = delta*chargeRate*(hrvWrapper.HRV * 10f);

    storedMagicPower += dMagic;

    // Runs before the phase switch so that castCost comes from a newly spawned cast card when it
    // is compared.
    if (!hasInitCards || checkSpawnCards) {
      CheckBoardCards();
    }

    switch (currPhase) {
    case PHASE.CASTING:
      // For example, 5 banked fireballs at cost 3 shoots 3 and leaves 2. Only CASTING can fire, so
      // no further cast happens until OnDoneDamage restores that phase.
      if (fireballsSpawned >= castCost) {
        if (projManager != null) {
          projManager.ForceShootFB(autoShootCard, castCost);
        }
        currPhase = PHASE.WAIT;
          fireballsSpawned -= castCost;

        if (powerText != null)
          powerText.text = Mathf.FloorToInt(fireballsSpawned*smallFBThreshold).ToString();
      }
      break;
    }

    // At most one fireball is banked per frame, and any surplus carries over: 1.3 at threshold 1
    // becomes 0.3.
    if (storedMagicPower >= smallFBThreshold || (last && smallFBThreshold - storedMagicPower < 0.0001f)) {
      storedMagicPower -= smallFBThreshold;

      fireballsSpawned++;

      if (powerText != null) {
        powerText.text = Mathf.FloorToInt(fireballsSpawned*smallFBThreshold).ToString();
      }

      CachedDataLogging.SetEventDict("MagicPower", Mathf.FloorToInt(fireballsSpawned*smallFBThreshold).ToString());
    }

    if (fillingAnims != null) {
      foreach (AnimController ac in fillingAnims) {
        ac.SetTarget(storedMagicPower/smallFBThreshold);
      }
    }
  }

  /// <summary>
  /// Fills empty card slots from the pool. Each card is parented to its anchor, or to a pooled
  /// movement-animation object whose scale is copied from its prefab, and is then set to zero local
  /// position and unit scale. The cast slot refills only when castCard is set.
  /// </summary>
  protected void CheckBoardCards() {
    hasInitCards = true;
    checkSpawnCards = false;

    if (autoShootCard == null && cardGoPrefab != null && castCard != null) {
      GameObject go = ObjectPooling.S_GetObjFromPool(cardGoPrefab, false);

      if (castCardMovementAnimPrefab == null) {
        go.transform.SetParent(castCardPos);
      }
      else {
        castCardMovementAnim = ObjectPooling.S_GetObjFromPool(castCardMovementAnimPrefab, false).GetComponent<AnimatorTriggerer>();
        castCardMovementAnim.transform.SetParent(castCardPos);
        go.transform.SetParent(castCardMovementAnim.transform);

        castCardMovementAnim.transform.localScale = castCardMovementAnimPrefab.transform.localScale;
      }

      go.transform.localScale = Vector3.one;
      go.transform.localPosition = Vector3.zero;
      go.transform.localEulerAngles = Vector3.zero;

      autoShootCard = go.GetComponent<CardGOController>();
      castCard.Reset();
      autoShootCard.Init(castCard);
      autoShootCard.TriggerCastGlow(null, true, true);

      castCost = castCard.cost;
    }

    if (minionTargetCGOs != null) {
      for (int i = 0; i < minionTargetCGOs.Length; ++i) {
        CardGOController cgo = minionTargetCGOs[i];
        if (cgo == null && cardGoPrefab != null && minionTargetCards[i] != null) {
          GameObject go = ObjectPooling.S_GetObjFromPool(cardGoPrefab, false);

          if (minionMovementAnimPrefab == null) {
            if (minionPos.Length > i) {
              go.transform.SetParent(minionPos[i]);
            }
            else {
              // When there are fewer anchors than slots, the extra minion sits at the scene root.
              go.transform.SetParent(null);
            }
          }
          else {
            minionMovementAnims[i] = ObjectPooling.S_GetObjFromPool(minionMovementAnimPrefab, false);
            if (minionPos.Length > i) {
              minionMovementAnims[i].transform.SetParent(minionPos[i]);
            }
            else {
              minionMovementAnims[i].transform.SetParent(null);
            }
            go.transform.SetParent(minionMovementAnims[i].transform);

            minionMovementAnims[i].transform.localScale = minionMovementAnimPrefab.transform.localScale;
          }

          go.transform.localScale = Vector3.one;
          go.transform.localPosition = Vector3.zero;

          minionTargetCGOs[i] = cgo = go.GetComponent<CardGOController>();
          // GetMinionCard returns a further copy, so each spawned minion has its own stats.
          CardMinion cmr = GetMinionCard(i);
          cmr.Reset();
          cgo.Init(cmr);
          cgo.SetOnBoard(true);
          cgo.SetMinionToken(-1, false);
          cgo.UpdateCardTxt(false);
          cmr.SetIsOnBoardForPG(true);

          DoAddMinionBuffs(cmr);
        }
      }
    }
  }

  /// <summary>
  /// Gives a freshly spawned minion one random buff. A pooled card object is parked at world
  /// position (0,0,100), initialised with a copy of the buff card, and given a bonus equal to that
  /// card's cost.
  /// </summary>
  protected void DoAddMinionBuffs(CardMinion minion) {
    if (minion == null || minion.GetCardGO() == null || minionBuffs == null || minionBuffs.Length == 0) {
      return;
    }

    GameObject newbie = ObjectPooling.S_GetObjFromPool(cardGoPrefab, false);
    newbie.transform.position = Vector3.forward*100f;

    CardBase cb = Object.Instantiate(minionBuffs[Random.Range(0, minionBuffs.Length)]);

    CardGOController cgc = newbie.GetComponent<CardGOController>();
    cgc.Init(cb);
    cgc.AddBonus(cb.cost);
  }

  /// <summary>
  /// An index past the list falls back to the first card, spawnAll uses the matching card, and
  /// otherwise the pick is random; the int form of Random.Range excludes the top, so three cards
  /// give 0 to 2. Returns null when no cards are set.
  /// </summary>
  protected CardMinion GetMinionCard(int index) {
    if (minionTargetCards == null || minionTargetCards.Length == 0) {
      return null;
    }

    CardMinion newCard = null;

    if (index >= minionTargetCards.Length) {
      newCard = Object.Instantiate(minionTargetCards[0]);
    }
    else if (spawnAllMinions) {
      newCard = Object.Instantiate(minionTargetCards[index]);
    }
    else {
      newCard = Object.Instantiate(minionTargetCards[Random.Range(0, minionTargetCards.Length)]);
    }

    newCard.Reset();

    return newCard;
  }
}
