using UnityEngine;

/// <summary>
/// Template of a player controller for tutorials in a magI school encounter.
/// [Inherits from parent MagicSchoolPlayerController]
/// </summary>
public class MSTutorialPlayerController : MagicSchoolPlayerController
{
    // UI elem for tapping on unassigned position
    public AnimEventController noTapIcon;
    public Camera noTapCamera;
    public Camera gameCamera;
    /// <summary>
    /// Vector3.zero doubles as "not captured yet", so an icon that truly starts at the world origin
    /// is re-read on every call.
    /// </summary>
    protected Vector3 refNoTapStartPos = Vector3.zero;  // hacky way to reset starting position

    // for 2nd highlighting action on 2_CastingDemo
    public GlobalConsts.DelegateVoid onStartChooseCast;
    public GlobalConsts.DelegateVoid onEndChooseCast;

    // for highlighting 3rd&4th action cast
    public CardBase[] drawCard;

    public GlobalConsts.DelegateVoid onMullTryKeep;

    // to advance tutorial
    public GlobalConsts.DelegateVoid onDrawPhase;

    public GlobalConsts.DelegateVoid onCardReset;

    public string[] drawCardPool;

    public bool canSkipBtn = false;

    public GlobalConsts.DelegateVoid onValidSelection;
    public GlobalConsts.DelegateVoid onInvalidSelection;

    // -1 means any card
    public int cardIdxToChoose = -1;

    // the targetPos to highlight to cast
    public int targetPosToCast = -1;

    public bool canSelect = true;

    public bool first = true;

    /// <summary>
    /// Add a list/array of cards into the hand
    /// </summary>
    public void AddCardsToHand(string[] cards)
    {
        for (int i = 0; i < cards.Length; i++)
        {
            if (string.IsNullOrEmpty(cards[i]))
                continue;

            if (!CardDeck.CheckCardExist(cards[i]))
                continue;

            CardBase cb = CardDeck.GetCard(cards[i]);

            if (cb == null)
                continue;

            CardGOController newCard = ObjectPooling.S_GetObjFromPool(cardGOPrefab).GetComponent<CardGOController>();

            newCard.Init(Instantiate(cb) as CardBase);
            newCard.SetOwner(this);
            newCard.SetBonus(cb.cost);

            handExtra.Add(newCard);

            newCard.RemoveGemCastTxt();
        }

        animManager.SetCardsInXtraHand(handExtra.ToArray(), true);
    }

    /// <summary>
    /// Set a pool of cards to draw from, this will override the deck draw
    /// </summary>
    public void SetDrawCardPool(string[] pool)
    {
        drawCardPool = pool;
    }

    public void ShowNoTap(Vector2 screenPos)
    {
        if (noTapIcon == null)
            return;

        if (noTapCamera == null)
            noTapCamera = Camera.main;

        // The first call latches the icon's scene position, and every later tap keeps that same
        // camera depth.
        if (refNoTapStartPos == Vector3.zero)
            refNoTapStartPos = noTapIcon.transform.position;

        Vector3 posForConvert = screenPos;
        // Depth along the camera's forward axis, so ScreenToWorldPoint puts the icon under the tap
        // on the plane of its start position.
        posForConvert.z = Vector3.Dot(refNoTapStartPos - noTapCamera.transform.position, noTapCamera.transform.forward);

        noTapIcon.transform.position = noTapCamera.ScreenToWorldPoint(posForConvert);

        noTapIcon.TriggerStart();
    }
    
    /// <summary>
    /// Mehtod for selecting a card
    /// </summary>
    /// <param name="cd"></param>
    public override void SelectCard(CardGOController cd)
    {
        // While selection is locked, every tap gives the no-tap feedback and nothing is passed to
        // the base controller.
        if (!canSelect)
        {
            DoInvalidTap(cd.transform.position);
            return;
        }

        // Only a non-negative cardIdxToChoose forces one hand slot; at -1 any card is accepted and
        // no valid/invalid events fire.
        if (cd != null && cardIdxToChoose >= 0 && cardIdxToChoose != GetCardHandPos(cd))
        {
            // The static tutorial hook and the instance delegate both fire here, and DoInvalidTap
            // fires them again, so listeners get two invalid events per wrong card.
            MSTutorialController.OnInvalidSelection();
            if (onInvalidSelection != null)
                onInvalidSelection();

            // show the invalid tap feedback instead of casting on an invalid selection
            DoInvalidTap(cd.transform.position);

            return;
        }

        if (cardIdxToChoose >= 0)
        {
            MSTutorialController.OnValidSelection();
            if (onValidSelection != null)
                onValidSelection();
        }

        base.SelectCard(cd);
    }

    public void SetCanSkipBtn(bool val)
    {
        canSkipBtn = val;
    }

    /// <summary>
    /// What to do when tapping on an invalid selection/area
    /// </summary>
    /// <param name="pos"></param>
    protected void DoInvalidTap(Vector3 pos)
    {
        // A wrong tap drops any half-made selection before the icon is shown.
        if (selectedCard != null)
            ResetSelectCard();

        // The world position is turned to screen space with the game camera, then back to world
        // with the no-tap camera.
        ShowNoTap(gameCamera.WorldToScreenPoint(pos));
        MSTutorialController.OnInvalidSelection();
        if (onInvalidSelection != null)
            onInvalidSelection();
    }
}
