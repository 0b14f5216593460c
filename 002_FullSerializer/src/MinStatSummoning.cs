/*
 * Creates one minion for each comma-separated card id in valStr and places each on the stack of
 * the target card's owner. Each new card gets a game id from the source player's counter, a seed
 * from the source card's random generator, and a new card object owned by the source player.
 */
using UnityEngine;

public class MinStatSummoning : MinionStatusBase {

    protected CotSPlayerController sourcePlayer;
    protected string[] creatureIds = null;

    protected CardBase sourceCard;

    public MinStatSummoning(CardBase.EffectsData effData, CardBase target, CardBase source, float timeDiff = 0f)
    {
        CopyInitStuff(effData, target, source);

        creatureIds = valStr.Split(',');

        sourcePlayer = (CotSPlayerController)source.GetOwner();
        sourceCard = source;

    }

    protected override void OnApply()
    {
        CotSTargetable tgTable = CotSTargetable.GetStackTargetable(currCB.GetOwner(), false);

        CardMinion cm = null;



        for (int i = 0; i < creatureIds.Length; i++)
        {

            // Ids are trimmed at use; an id that returns no card is skipped.
            cm = (CardMinion)CardDeck.GetCard(creatureIds[i].Trim());

            if (cm == null)
            {
                continue;
            }

            cm.SetCardGameId(sourcePlayer.GetAndIncrementCardIdCounter());
            // Seeds are drawn in id order, so reordering the ids changes which seed each minion
            // gets.
            cm.InitializeRandom(sourceCard.random.Next());

            CardGOController cgo = sourcePlayer.GetInstantiateCGO();

            cgo.Init(cm);
            cgo.SetOwner(sourcePlayer);
            cgo.SetBonus(cm.cost);

            cm.AddToTokenStack(tgTable);


            CardDeck.RegisterStartCards(cm.GetInstanceID());

        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("SUMMON ONAPPLY " + creatureIds.Length);
        }

    }

}
