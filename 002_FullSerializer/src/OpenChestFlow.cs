/*
 * Runs the chest-opening sequence. StartChestFlow stores the chest and end callback and skins the
 * chest art. With an animator it builds one card object per rolled card; otherwise it shows a text
 * summary that Update clears after ten seconds. Taps move through EXPLODE, POSTEXPLODE and
 * SHOWING, then TapRight and TapLeft step currShown through chestItems, setting each card's Pos
 * and Deck animator values. Reaching the last card switches to CLOSING. An animator end callback
 * with param 0 runs EndChestFlow, which destroys the cards and fires the stored callbacks once.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TouchScript;
using TouchScript.Gestures;
using GameParameters;

public class OpenChestFlow : MonoBehaviour
{
    public AnimEventController mainAnim;
    public Text placeholderText;
    public GameObject hitbox;

    public Transform[] rewardPos;
    public ChestItemController rewardCardPrefab;
    public ChestItemController rewardGoldPrefab;

    public SpriteRenderer chestSpriteRenderer;
    public MeshRenderer chestOutlineMesh;
    public MeshRenderer chestGlow1Mesh;
    public MeshRenderer chestCoverMesh;


    public TouchscriptButton btnDone;
    public TouchscriptButton btnNext;
    public TouchscriptButton btnPrev;
    public AnimatorTriggerer arrowLeftAnim;
    public AnimatorTriggerer arrowRightAnim;

    public SoundObject soundAppear;
    public SoundObject soundCrackOpen;
    public SoundObject soundItemsAppear;
    public SoundObject soundTapNext;
    public SoundObject soundTapDone;

    public enum ANIMSTATE
    {
        READY,
        EXPLODE,
        POSTEXPLODE,
        SHOWING,
        CLOSING,
        PLACEHOLDER
    }
    /// <summary>
    /// Moves forward only: READY to EXPLODE on start, to POSTEXPLODE and SHOWING by tap, to CLOSING
    /// after the last card, and back to READY in EndChestFlow. PLACEHOLDER is used only without
    /// mainAnim.
    /// </summary>
    protected ANIMSTATE currAnimState = ANIMSTATE.READY;

    /// <summary>
    /// Callbacks accumulate with += across StartChestFlow calls until EndChestFlow invokes and
    /// clears them.
    /// </summary>
    protected GlobalConsts.DelegateVoid onEndFlow;

    public const string c_menuidx = "MenuIdx";
    public const string c_ItemsLeft = "ItemsLeft";

    protected bool startedChestFlow = false;
    protected CotSChestData chestData;
    /// <summary>
    /// Seconds left before taps are accepted again. OnTap, TapRight and TapLeft all return while it
    /// is positive, and Update counts it down.
    /// </summary>
    protected float timer = 0.0f;

    /// <summary>
    /// Index into chestItems of the card in front; it is -1 before the first card so TapRight lands
    /// on 0.
    /// </summary>
    protected int currShown = -1;

    /// <summary>
    /// One spawned card. val1 is the count passed to Init, set to 1 here, and val2 is the card id.
    /// outOfDeck records that its start trigger has already fired, so browsing back or forward does
    /// not replay it.
    /// </summary>
    protected class ChestItem
    {
        public enum ITEMTYPE
        {
            GOLD,
            CARD
        }

        public ITEMTYPE itemType;
        public ChestItemController cic;
        public int val1;
        public string val2;
        public GameObject go;
        public bool outOfDeck = false;
        public AnimEventController anim;
    }


    protected List<ChestItem> chestItems;
    protected bool animHasSplitCards = false;


    public void SetChest(CotSChestData chest)
    {
        // A missing texture set leaves the previous chest art in place. Writing through .material
        // gives each renderer its own material instance, so the shared asset is not altered.
        ChestShopController.ChestTextures ct = ChestShopController.GetOpeningChestTextures(chest.chestId);
        if (ct == null)
            return;
        if (chestSpriteRenderer != null)
        {
            chestSpriteRenderer.sprite = ct.sprite;
        }
        if(chestOutlineMesh != null)
        {
            chestOutlineMesh.material.mainTexture = ct.textureOutline;
        }
        if (chestGlow1Mesh != null)
        {
            chestGlow1Mesh.material.mainTexture = ct.textureGlow;
        }
        if (chestCoverMesh != null)
        {
            chestCoverMesh.material.mainTexture = ct.textureCover;
        }
    }

    public void StartChestFlow(CotSChestData chest, GlobalConsts.DelegateVoid onEndCB = null, int sourcePos = 0)
    {
        gameObject.SetActive(true);
        if (Debug.isDebugBuild)
            Debug.Log("START CHEST FLOW " + chest);

        chestData = chest;
        currShown = -1;
        // Added, not assigned, so a callback from an earlier flow that never ended is still
        // called.
        if (onEndCB != null)
            onEndFlow += onEndCB;
        startedChestFlow = true;
        //switch to chest animation
        if (mainAnim != null)
        {
            mainAnim.BoolPlayTrue();
            currAnimState = ANIMSTATE.EXPLODE;
            // Cards are built while the chest is still closed, and timer 1.0 ignores taps for the
            // first second.
            ExplodeGenerateItems();
            timer = 1.0f;
        }
        else
        {
            if (placeholderText != null)
            {
                placeholderText.text = chest.chestDispName + "\n";
                placeholderText.text += "Gold : " + chest.rolledGold + "\n";
                // A null card list prints as an empty line.
                placeholderText.text += "Cards : " + string.Join(", ", chest.rolledCards ?? new string[0]);
            }
            // No taps pass while this runs; Update ends the flow when it expires.
            timer = 10.0f;
            currAnimState = ANIMSTATE.PLACEHOLDER;
        }

        if (hitbox != null)
        {
            hitbox.SetActive(true);
        }
        SetChest(chest);
        SoundManager.PlayAudio(soundAppear);

    }
    public void SetSeasonRewardChest()
    {
        if (Debug.isDebugBuild)
            Debug.Log("set season reward chest " + gameObject.activeInHierarchy);
    }

    // Use this for initialization
    void Start()
    {
        TapGesture tg = GetComponent<TapGesture>();
        if (tg != null)
        {
            tg.Tapped += this.OnTap;
        }

        if(mainAnim != null)
        {
            mainAnim.AddOnEndCB(OnAnimCallback);
        }

        if(btnDone != null)
        {
            btnDone.AddOnTap(TapDone);
        }
        if(btnNext != null)
        {
            btnNext.AddOnTap(TapRight);
        }
        if(btnPrev != null)
        {
            btnPrev.AddOnTap(TapLeft);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (timer > 0.0f)
        {
            timer -= Time.deltaTime;
            // Only the PLACEHOLDER state acts on expiry; in other states expiry just lets taps
            // through again.
            if (timer <= 0.0f)
            {
                if (currAnimState == ANIMSTATE.PLACEHOLDER)
                {
                    if (placeholderText != null)
                    {
                        placeholderText.text = string.Empty;
                        placeholderText.gameObject.SetActive(false);
                    }
                    EndChestFlow();
                }
            }
        }
    }

    protected void EndChestFlow()
    {
        // Stops the flow from ending twice when more than one path reaches here.
        if (!startedChestFlow)
            return;
        currAnimState = ANIMSTATE.READY;
        startedChestFlow = false;

        //wherever we are right now send this out
        if (mainAnim != null)
        {
            mainAnim.BoolPlayFalse();
        }

        // The callbacks are detached before any call, so a callback that starts a new flow
        // registers into an empty list and is not wiped.
        GlobalConsts.DelegateVoid endCB = onEndFlow;
        onEndFlow = null;

        if (hitbox != null)
        {
            hitbox.SetActive(false);
        }

        //destroy all the items
        if (chestItems == null)
            chestItems = new List<ChestItem>();
        if (chestItems.Count > 0)
        {
            foreach (ChestItem c in chestItems)
            {
                Destroy(c.go);
            }
            chestItems.Clear();
        }

        if (endCB != null)
        {
            endCB();
        }
    }

    protected void OnTap(object sender, System.EventArgs e)
    {
        OnTap();
    }

    protected void OnTap()
    {
        if (timer > 0.0f)
            return;
        if (Debug.isDebugBuild)
            Debug.Log("ONTAP " + currAnimState);
        // The first accepted tap cracks the chest and returns, blocking taps for two seconds. The
        // next tap switches to SHOWING and falls through to TapRight to bring out the first card;
        // later taps just advance.
        if(currAnimState == ANIMSTATE.EXPLODE)
        {
            currAnimState = ANIMSTATE.POSTEXPLODE;
            if(mainAnim != null)
            {
                mainAnim.TriggerStart();
            }
            timer = 2.0f;
            SoundManager.PlayAudio(soundCrackOpen);
            return;
        }
        else if(currAnimState == ANIMSTATE.POSTEXPLODE)
        {
            currAnimState = ANIMSTATE.SHOWING;
            if (mainAnim != null)
            {
                mainAnim.TriggerStart();
            }
        }
        TapRight();
    }

    protected void OnStartClosing()
    {
        currAnimState = ANIMSTATE.CLOSING;
        if (mainAnim != null)
        {
            mainAnim.TriggerEnd();
        }    
    }

    protected void TapDone()
    {
        // Works only once closing has begun. It stops the glow on every card but leaves the cards
        // in place, since EndChestFlow destroys them.
        if (currAnimState != ANIMSTATE.CLOSING)
            return;
        if (mainAnim != null)
        {
            mainAnim.BoolPlayFalse();
        }

        if(chestItems != null)
        {
            foreach(ChestItem c in chestItems)
            {
                if (c != null && c.cic != null)
                {
                    if (c.cic.glowAnim != null)
                        c.cic.glowAnim.TriggerEnd();
                }
            }
        }

        SoundManager.PlayAudio(soundTapDone);
    }

    protected void TapRight()
    {
        if (timer > 0.0f)
            return;
        // CLOSING is allowed so the player can still browse after the last card has been reached.
        if (currAnimState != ANIMSTATE.SHOWING && currAnimState != ANIMSTATE.CLOSING)
            return;

        int prev = currShown;
        currShown++;
        // Past the end, the index is clamped back to the last card. With 3 cards, a tap at index 2
        // makes 3, starts closing if needed and resets to 2.
        if (currShown >= chestItems.Count)
        {
            if (currAnimState != ANIMSTATE.CLOSING)
                OnStartClosing();
            currShown = chestItems.Count - 1;
            return;
        }

        SoundManager.PlayAudio(soundTapNext);

        ChestItem prevC = null;
        if (prev != currShown && prev >= 0)
        {
            prevC = chestItems[prev];
            if (prevC != null && prevC.anim != null)
            {
                // The card that was in front gets Pos -1 when stepping forward, TapLeft gives it 1
                // when stepping back, and the new front card gets 0.
                prevC.anim.SetIntParam("Pos", -1);
            }
        }
        ChestItem c = chestItems[currShown];
        if(c != null && c.anim != null)
        {
            
            //normal anims
            if (!c.outOfDeck)
            {
                c.anim.TriggerStart();
                c.outOfDeck = true;            

                // Renumbers Deck from 0 for at most the next eight cards. With currShown 2 and 12
                // cards, cards 3 to 10 get 0 to 7 and card 11 keeps its old value.
                for (int i = 0, j = currShown+1; j < chestItems.Count && i < 8; i++, j++)
                {
                    if (chestItems[j].anim != null)
                        chestItems[j].anim.SetIntParam("Deck", i);
                }
            }
            c.anim.SetIntParam("Pos", 0);
            
        }
        timer = 0.1f;

        // Closing starts as soon as the last card is in front, not one tap later, and the right
        // arrow hides.
        if (currShown + 1 >= chestItems.Count)
        {
            if (currAnimState != ANIMSTATE.CLOSING)
                OnStartClosing();
            if(arrowRightAnim != null)
            {
                arrowRightAnim.BoolPlayFalse();
            }
        }
        else
        {
            if (arrowRightAnim != null)
            {
                arrowRightAnim.BoolPlayTrue();
            }
        }
        if(arrowLeftAnim != null && currShown >= 1)
        {
            arrowLeftAnim.BoolPlayTrue();
        }
    }

    protected void TapLeft()
    {
        if (timer > 0.0f)
            return;

        if (currAnimState != ANIMSTATE.CLOSING && currAnimState != ANIMSTATE.SHOWING)
            return;

        int prev = currShown;
        // Nothing happens at the first card or before any card has been shown.
        if (currShown <= 0)
        {
            return;
        }

        currShown--;

        SoundManager.PlayAudio(soundTapNext);

        ChestItem prevC = null;
        if(prev != currShown && prev >= 0)
        {
            prevC = chestItems[prev];
            if (prevC != null && prevC.anim != null)
            {
                prevC.anim.SetIntParam("Pos", 1);
            }
        }
        ChestItem c = chestItems[currShown];

        if (c != null && c.anim != null)
        {
            c.anim.SetIntParam("Pos", 0);

            if (!c.outOfDeck)
            {
                c.anim.TriggerStart();
                c.outOfDeck = true;
            }
        }
        timer = 0.1f;

        if (arrowLeftAnim != null && currShown <= 0)
        {
            arrowLeftAnim.BoolPlayFalse();
        }
        // After a step back there is always a card to the right, so the arrow shows whenever there
        // is more than one card.
        if(arrowRightAnim != null && chestItems.Count > 1)
        {
            arrowRightAnim.BoolPlayTrue();
        }
    }

    protected void ExplodeGenerateItems()
    {
        
        animHasSplitCards = false;

        // Cards from a previous flow are destroyed first.
        if (chestItems == null)
            chestItems = new List<ChestItem>();
        if(chestItems.Count > 0)
        {
            foreach(ChestItem c in chestItems)
            {
                Destroy(c.go);
            }
            chestItems.Clear();
        }

        if (chestData == null)
            return;
        int Gold = chestData.rolledGold;
        // Gold goes onto the rewardGoldPrefab object itself, not a spawned copy. It is never added
        // to chestItems, so it is not stepped through.
        if(Gold > 0)
        {
            if (rewardGoldPrefab != null)
            {
                rewardGoldPrefab.Init(Gold);
            }
        }
        else
        {
            if (rewardGoldPrefab != null)
            {
                rewardGoldPrefab.DisableChildren();
            }
        }


        string[] cards = chestData.rolledCards;
        if (cards == null || cards.Length == 0)
        {
            if (Debug.isDebugBuild)
                Debug.Log("CHEST ITEMS COUNT " + chestItems.Count);
            return;
        }
        // total counts every rolled entry, including ones skipped below, while idx counts only
        // spawned cards. For example, rolls [a, unknown, b] give Total 3 and Deck 0 and 1.
        int total = cards.Length;
        int idx = 0;
        foreach(string c in cards)
        {
            // An empty id skips the existence check and still spawns a card.
            if(c != string.Empty)
            {
                if(!CardDeck.CheckCardExist(c))
                {
                    Debug.LogWarning("Card not found " + c);
                    continue;
                }
            }            
            
            GameObject cardGo = Instantiate(rewardCardPrefab.gameObject) as GameObject;
            cardGo.transform.SetParent(rewardPos[0]);
            // The chained assignment zeroes both local position and local rotation.
            cardGo.transform.localPosition = cardGo.transform.localEulerAngles = Vector3.zero;
            cardGo.transform.localScale = Vector3.one;
            cardGo.SetActive(true);

            ChestItemController cic = cardGo.GetComponent<ChestItemController>();
            cic.Init(1, c);

            ChestItem ci = new ChestItem();
            ci.itemType = ChestItem.ITEMTYPE.CARD;
            ci.val1 = 1;
            ci.val2 = c;
            ci.go = cardGo;
            ci.anim = cardGo.GetComponent<AnimEventController>();
            ci.cic = cic;
            if(ci.anim != null)
            {
                ci.anim.SetIntParam("Deck", idx);
                ci.anim.SetIntParam("Total", total);
            }
            ci.outOfDeck = false;

            chestItems.Add(ci);
            ++idx;
        }
        if (Debug.isDebugBuild)
            Debug.Log("CHEST ITEMS COUNT " + chestItems.Count);
    }

    protected void OnAnimCallback(int param)
    {
        // Registered in Start as mainAnim's end callback. It is ignored when no flow is running,
        // and only param 0 ends the flow.
        if (currAnimState == ANIMSTATE.READY)
            return;
        if(param == 0)
        {
            //end this
            EndChestFlow();
        }
    }
}

namespace GameParameters { }
