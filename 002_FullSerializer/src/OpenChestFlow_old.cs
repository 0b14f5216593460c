/*
 * Plays a chest-opening sequence. StartChestFlow stores the chest. With an animator, it builds one
 * gold item plus one item per distinct card. Without one, it shows a text summary for ten seconds.
 * Taps from the TapGesture wired in Start step through the items and place the current and
 * previous ones on rewardPos slots. EndChestFlow runs on an animator end callback with param 0, or
 * when the placeholder timer runs out; it destroys the items, hides the hitbox and fires the
 * queued end callbacks once.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using TouchScript.Gestures;

public class OpenChestFlow_old : MonoBehaviour
{
  public AnimEventController mainAnim;
  public Text placeholderText;
  public GameObject hitbox;
  public Transform[] rewardPos;
  public ChestItemController rewardCardPrefab;
  public ChestItemController rewardGoldPrefab;

  public SpriteRenderer chestSpriteRenderer;
  public MeshRenderer chestOutlineMesh;

  /// <summary>
  /// EXPLODE is set on start with an animator and PLACEHOLDER without one. CLOSING is set once taps
  /// pass the last item, and READY is set after the flow ends.
  /// </summary>
  protected ANIMSTATE currAnimState;
  protected GlobalConsts.DelegateVoid onEndFlow;

  protected bool startedChestFlow;
  protected CotSChestData chestData;
  /// <summary>
  /// Seconds left, counted down in Update; taps are ignored while it is above 0.
  /// </summary>
  protected float timer;
  protected List<ChestItem>chestItems;

  protected bool animHasSplitCards;
  /// <summary>
  /// Index into rewardPos of the slot for the next shown item.
  /// </summary>
  protected int animCurrShowCycleIdx;
  /// <summary>
  /// Index of the item shown last; -1 before the first tap, so the first tap shows item 0.
  /// </summary>
  protected int currShown = -1;

  public const string c_menuidx = "MenuIdx";
  public const string c_ItemsLeft = "ItemsLeft";

  public enum ANIMSTATE
  {
    READY,
    EXPLODE,
    SHOWING,
    CLOSING,
    PLACEHOLDER
  }

  /// <summary>
  /// Each renderer is optional; the sprite and outline texture are looked up by chestId.
  /// </summary>
  public void SetChest(CotSChestData chest)
  {
    if(chestSpriteRenderer != null) {
      chestSpriteRenderer.sprite = ChestShopController.GetChestSprite(chest.chestId);
    }
    if(chestOutlineMesh != null) {
      chestOutlineMesh.material.mainTexture = ChestShopController.GetChestOutlineGlow(chest.chestId);
    }
    if(chestOutlineMesh != null) {
      Debug.Log(chestOutlineMesh.name + " " + ChestShopController.GetChestOutlineGlow(chest.chestId).name);
    }
  }

   /// <summary>
   /// onEndCB is added to onEndFlow rather than replacing it, and EndChestFlow clears all of them
   /// and then fires them once.
   /// </summary>
   public void StartChestFlow(CotSChestData chest, GlobalConsts.DelegateVoid onEndCB = null, int sourcePos = 0)
  {
    gameObject.SetActive(true);
    Debug.Log("START CHEST FLOW " + chest);
    chestData = chest;
    currShown = -1;
    animCurrShowCycleIdx = 0;
    if (onEndCB != null)
      onEndFlow += onEndCB;

    startedChestFlow = true;
    if (mainAnim != null)
    {
      mainAnim.SetIntParam(c_menuidx, sourcePos);
      mainAnim.TriggerStart();
      currAnimState = ANIMSTATE.EXPLODE;
      ExplodeGenerateItems();

      // Taps stay blocked for the first 5 seconds of the animation.
      timer = 5;
    }
    else
    {
      placeholderText.text = chest.chestDispName + "\n";
      placeholderText.text += "Gold : " + chest.rolledGold + "\n";
      // A null card list prints as an empty list instead of failing.
      placeholderText.text += "Cards : " + string.Join(", ", chest.rolledCards ?? new string[0]);
      timer = 10;
      currAnimState = ANIMSTATE.PLACEHOLDER;
    }

    if (hitbox != null)
      hitbox.SetActive(true);

    SetChest(chest);
  }

  public void SetSeasonRewardChest()
  {
    if (Debug.isDebugBuild)
      Debug.Log("set season reward chest " + gameObject.activeInHierarchy);
    if (mainAnim != null)
    {
      mainAnim.SetIntParam(c_menuidx, -1);
    }
  }

  protected void EndChestFlow()
  {
    // Only the first call after a StartChestFlow does any work, so the animator callback and the
    // timer cannot end the same flow twice.
    if (!startedChestFlow)
      return;

    currAnimState = ANIMSTATE.READY;

    startedChestFlow = false;
    if (mainAnim != null)
    {
      mainAnim.BoolPlayFalse(string.Empty);
    }
    // The callbacks are taken and cleared before being invoked, so a callback that starts a new
    // flow adds to an empty list and is not run again.
    GlobalConsts.DelegateVoid endCB = onEndFlow;
    onEndFlow = null;

    if (hitbox != null)
      hitbox.SetActive(false);


    // Items are destroyed here so the next flow starts with no leftover objects.
    if (chestItems == null)
      chestItems = new List<ChestItem>();

    if (chestItems.Count > 0)
    {
      foreach (ChestItem item in chestItems)
      {
        Destroy(item.go);
      }
      chestItems.Clear();
    }

    if (endCB != null)
      endCB();
  }

  protected void OnTap(object sender, System.EventArgs e)
  {
    if (timer > 0)
      return;
    Debug.Log("ONTAP " + currAnimState);
    if (currAnimState != ANIMSTATE.EXPLODE &&
        currAnimState != ANIMSTATE.SHOWING)
      return;

    // Example with 3 items: taps give currShown 0, 1, 2, 3 and ItemsLeft 3, 2, 1, 0. At 3, the
    // state becomes CLOSING and nothing is placed.
    currShown++;
    mainAnim.SetIntParam(c_ItemsLeft, chestItems.Count - currShown);
    mainAnim.TriggerStart();

    if (currShown >= chestItems.Count)
    {
      currAnimState = ANIMSTATE.CLOSING;
      return;
    }

    // From the second tap on, card items are pushed back while animHasSplitCards is false;
    // ExplodeGenerateItems resets that flag.
    if (currShown > 0 && !animHasSplitCards)
    {
      SplitAnimCards();
    }

    // The item two steps back is hidden, so at most the current and previous items stay visible.
    if (currShown > 1)
    {
      chestItems[currShown - 2].go.SetActive(false);
    }

    ChestItem prevToShow = null;
    ChestItem currToShow = null;
    if(currShown < chestItems.Count)
    {
      currToShow = chestItems[currShown];
    }
    if (currShown > 0)
    {
      prevToShow = chestItems[currShown - 1];
    }

    if(currAnimState == ANIMSTATE.CLOSING)
    {
      animCurrShowCycleIdx = 0;
    }

    // Slot cycling with 3 slots: the first tap uses slot 0 with the previous slot set to 2, and
    // the next taps use slots 1 and 2. The index then wraps to 1, not 0, so slot 0 only ever holds
    // the first item, the gold.
    Transform currPos = rewardPos[animCurrShowCycleIdx];
    Transform prevPos;
    if (animCurrShowCycleIdx == 0)
      prevPos = rewardPos[rewardPos.Length - 1];
    else
      prevPos = rewardPos[animCurrShowCycleIdx - 1];

    animCurrShowCycleIdx++;

    if (animCurrShowCycleIdx >= rewardPos.Length)
    {
      animCurrShowCycleIdx = 1;
    }

    if (currToShow != null)
    {
      currToShow.go.transform.SetParent(currPos);
      currToShow.go.transform.localPosition = Vector3.zero;
      currToShow.go.transform.localScale = Vector3.one;
      currToShow.go.SetActive(true);
    }
    if (prevToShow != null)
    {
      prevToShow.go.transform.SetParent(prevPos);
      prevToShow.go.transform.localPosition = Vector3.zero;
      prevToShow.go.transform.localScale = Vector3.one;
      prevToShow.go.SetActive(true);
    }
  }

  /// <summary>
  /// Each card's world position becomes (0, 0, -100); the gold item is left where it is.
  /// </summary>
  protected void SplitAnimCards()
  {
    if (chestItems == null)
      return;

    foreach (ChestItem item in chestItems)
    {
      if (item.itemType == ChestItem.ITEMTYPE.CARD)
      {
        item.go.transform.position = Vector3.back * 100;
      }
    }
  }

  /// <summary>
  /// Rebuilds the item list for chestData. The gold item always comes first, under rewardPos[0],
  /// and the card items go under rewardPos[1] and rewardPos[2], so at least three slots are needed.
  /// </summary>
  protected void ExplodeGenerateItems()
  {
    animHasSplitCards = false;
    if (chestItems == null)
      chestItems = new List<ChestItem>();

    if (chestItems.Count > 0)
    {
      foreach (ChestItem item in chestItems)
      {
        Destroy(item.go);
      }
      chestItems.Clear();
    }

    if (chestData == null)
      return;

    // generate gold
    int goldCount = chestData.rolledGold;
    string[] chestCards = chestData.rolledCards;
    GameObject go = (GameObject)Instantiate(rewardGoldPrefab.gameObject);
    go.transform.SetParent(rewardPos[0]);
    Transform tt = go.transform;
    go.transform.localEulerAngles = go.transform.localPosition = Vector3.zero;
    go.transform.localScale = Vector3.one;
    go.SetActive(true);
    ChestItemController ci = go.GetComponent<ChestItemController>();
    ci.Init(goldCount, string.Empty);

    ChestItem reward = new ChestItem();
    reward.itemType = ChestItem.ITEMTYPE.GOLD;
    reward.val1 = goldCount;
    reward.go = go;
    chestItems.Add(reward);

    if (chestCards == null || chestCards.Length == 0)
    {
      if (Debug.isDebugBuild)
        Debug.Log("CHEST ITEMS COUNT " + chestItems.Count);
      return;
    }

    // Duplicate card ids are merged into counts; for example, three entries with two equal ids
    // give two items, one with count 2.
    Dictionary<string, int> cardDict = new Dictionary<string, int>();

    for (int i = 0; i < chestCards.Length; i++)
    {
      if (cardDict.ContainsKey(chestCards[i]))
      {
        cardDict[chestCards[i]]+=1;
      }
      else
        cardDict[chestCards[i]] = 1;
    }

    // cardDict.Count / 2 is integer division before CeilToInt, so 5 distinct cards give 2. The
    // first two go under rewardPos[1] and the rest under rewardPos[2].
    int splitInd = Mathf.CeilToInt(cardDict.Count / 2);
    int j = 0;

    int bigPosInd;
    Transform parent;

    float offsetZ = .1f;

    foreach (KeyValuePair<string, int> cardpair in cardDict)
    {
      if (j < splitInd)
      {
        bigPosInd = j;
        parent = rewardPos[1];
      }
      else
      {
        bigPosInd = j - splitInd;
        parent = rewardPos[2];
      }


      // Unknown ids are skipped without advancing j; an empty id skips the existence check.
      if(cardpair.Key != string.Empty && !CardDeck.CheckCardExist(cardpair.Key))
      {
        Debug.LogWarning("Card not found " + cardpair.Key);
        continue;
      }

      go = (GameObject)Instantiate(rewardCardPrefab.gameObject);
      go.transform.SetParent(parent);
      tt = go.transform;
      go.transform.localEulerAngles = go.transform.localPosition = Vector3.zero;
      go.transform.localScale = Vector3.one;
      // The first card in each group sits at its slot's origin. Later ones get a random x and y
      // within ±0.7, and z = -0.1 * j; for example, j = 3 gives z = -0.3.
      if (bigPosInd != 0)
        go.transform.localPosition = new Vector3(Random.Range(-.7f, .7f), Random.Range(-.7f, .7f)) + Vector3.back*(offsetZ*j);
      go.SetActive(true);


      ci = go.GetComponent<ChestItemController>();
      ci.Init(cardpair.Value, cardpair.Key);

      reward = new ChestItem();
      reward.itemType = ChestItem.ITEMTYPE.CARD;
      reward.val1 = cardpair.Value;
      reward.val2 = cardpair.Key;
      reward.go = go;
      chestItems.Add(reward);

      j++;
    }


    if (Debug.isDebugBuild)
      Debug.Log("CHEST ITEMS COUNT " + chestItems.Count);
  }

  /// <summary>
  /// Registered with mainAnim in Start. Param 0 ends the flow, and every callback is ignored once
  /// the state is READY.
  /// </summary>
  protected void OnAnimCallback(int param)
  {
    if (currAnimState == ANIMSTATE.READY)
      return;

    if (param == 0)
    {
      // End of chest flow
      EndChestFlow();
    }
  }

  protected void Start()
  {
    TapGesture tg = GetComponent<TapGesture>();
    if (tg != null)
    {
      tg.Tapped += OnTap;
    }

    if (mainAnim != null)
    {
      mainAnim.AddOnEndCB(OnAnimCallback);
      
    }
  }
  protected void Update()
  {
    if (timer > 0)
    {
      timer -= Time.deltaTime;
      // Only the placeholder path ends on the timer; the animated path waits for the animator
      // callback.
      if (timer <= 0 && currAnimState == ANIMSTATE.PLACEHOLDER)
      {
        placeholderText.text = string.Empty;
        placeholderText.gameObject.SetActive(false);
        EndChestFlow();
      }
    }
  }

  /// <summary>
  /// val1 is the gold amount or the card's copy count, val2 is the card id (unset for gold), and go
  /// is the spawned object.
  /// </summary>
  protected class ChestItem
  {
    public enum ITEMTYPE
    {
      GOLD,
      CARD
    }
    public ITEMTYPE itemType;
    public int val1;
    public string val2;
    public GameObject go;
  }

  
}
