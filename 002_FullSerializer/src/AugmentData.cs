/*
 * Pairs a card with an augment kept as a serialized string, and turns that string into an
 * AugmentStats object on first request, then caches it. AugmentStats holds six integer stat
 * modifiers that can be copied from a CardAugments, summed with other stats and read back per
 * BOOST kind.
 */
using System;
using UnityEngine;

public class AugmentData
{
	public string cardId;

    public int id = -1;
    public int user_card_id = -1;
    public string augment = string.Empty;
    /// <summary>
    /// Cache filled by GetAugmentObj or SetAugment; SetAugment replaces it without rewriting the
    /// augment string.
    /// </summary>
    protected AugmentStats augmentObj;
    public int uses = 1;

    public AugmentData()
    {

    }

    /// <summary>
    /// Deserializes augment once and reuses the result afterwards; a parse exception is logged and
    /// a null result is replaced, so callers always get an object, falling back to all-zero stats.
    /// </summary>
    public AugmentStats GetAugmentObj()
    {
        if (augmentObj != null)
        {
            return augmentObj;
        }
        try
        {
            if (augmentObj == null)
            {
                augmentObj = FullSerializerInterface.Deserialize(typeof(AugmentStats), augment) as AugmentStats;
            }
        }
        catch (Exception)
        {
            augmentObj = new AugmentStats();
            Debug.LogError("Augment string error! " + augment);
        }
        if (augmentObj == null)
        {
            augmentObj = new AugmentStats();
        }
        return augmentObj;
    }

    public void SetAugment(AugmentStats ast)
    {
        augmentObj = ast;
    }
    
}

[Serializable]
public class AugmentStats
{
    public int mana;
    public int gemMod;
    public int dmg;
    public int def;
    public int durability;

    public int castTime;

    public AugmentStats()
    {

    }

    public AugmentStats(CardAugments ca)
    {
        dmg = ca.dmg;
        mana = ca.mana;
        gemMod = ca.gemMod;
        def = ca.def;
        durability = ca.durability;
        castTime = ca.castTime;
    }

    /// <summary>
    /// True when any of the six modifiers is nonzero, e.g. castTime -1 alone counts as a boost.
    /// </summary>
    public bool HaveBoost()
    {
        return mana != 0 || dmg != 0 || durability != 0 || gemMod != 0 || def != 0 || castTime != 0;
    }

    public int GetStat(CardAugments.BOOST boost)
    {
        switch (boost)
        {
            case CardAugments.BOOST.MANA:
                return mana;
            case CardAugments.BOOST.GEM:
                return gemMod;
            case CardAugments.BOOST.DAMAGE:
                return dmg;
            case CardAugments.BOOST.DEFENCE:
                return def;
            case CardAugments.BOOST.DURABILITY:
                return durability;
            case CardAugments.BOOST.CASTTIME:
                return castTime;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Adds each field of aug into this one, e.g. dmg 2 plus dmg 1 gives 3; a null aug changes
    /// nothing.
    /// </summary>
    public void AddStat(AugmentStats aug)
    {
        if (aug == null)
        {
            return;
        }
        dmg += aug.dmg;
        mana += aug.mana;
        gemMod += aug.gemMod;
        def += aug.def;
        durability += aug.durability;
        castTime += aug.castTime;
    }
}
