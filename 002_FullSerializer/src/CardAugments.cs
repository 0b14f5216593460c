/*
 * Tracks the boosts applied to one user card and picks the next boost at random, limited by card
 * type and the card's base stats. Each BOOST kind maps to one counter: damage, defence and
 * durability count up while mana, gem and cast time count down, and AddStat, GetStat and
 * GetStatBoostString all switch over the same values. CanBoost guards the counters that lower a
 * value, and GetRandomBoost falls through to the type-specific GetRandomStatBoost overloads when
 * no cost boost is picked.
 */
using System;
using UnityEngine;


    [Serializable]
    public class CardAugments
    {

        public int userCardId = -1;
        public string cardId = string.Empty;

        public enum BOOST
        {
            MANA,
            GEM,
            DAMAGE,
            DEFENCE,
            DURABILITY,
            CASTTIME,
        }

        public int totalCost;

        public int mana;
        public int gemMod;
        public int dmg;
        public int def;
        public int durability;

        public int castTime;
        public bool hadFirstBoost = false;
        public bool timeAtkSpd = false;

        public CardAugments()
        {

        }

        /// <summary>
        /// Counts the BOOST values, six as declared.
        /// </summary>
        public static int GetBoostsNum()
        {
            return Enum.GetValues(typeof(BOOST)).Length;
        }
        /// <summary>
        /// Applies one step of a boost and returns the new counter, e.g. mana 0 becomes -1 while
        /// dmg 0 becomes 1; an unlisted value returns 0 and changes nothing.
        /// </summary>
        public int AddStat(BOOST boost)
        {
            switch (boost)
            {
                case BOOST.MANA:
                    return --mana;
                case BOOST.GEM:
                    return --gemMod;
                case BOOST.DAMAGE:
                    return ++dmg;
                case BOOST.DEFENCE:
                    return ++def;
                case BOOST.DURABILITY:
                    return ++durability;
                case BOOST.CASTTIME:
                    return --castTime;
                default:
                    return 0;
            }


        }

        public int GetStat(BOOST boost)
        {
            switch (boost)
            {
                case BOOST.MANA:
                    return mana;
                case BOOST.GEM:
                    return gemMod;
                case BOOST.DAMAGE:
                    return dmg;
                case BOOST.DEFENCE:
                    return def;
                case BOOST.DURABILITY:
                    return durability;

                case BOOST.CASTTIME:
                    return castTime;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Count-up kinds get a plus sign while count-down kinds carry their own minus, e.g. mana
        /// -1 gives "-1 cost" and dmg 2 gives "+2 damage"; timeAtkSpd only changes the cast time
        /// label.
        /// </summary>
        public string GetStatBoostString(BOOST boost)
        {
            switch (boost)
            {
                case BOOST.MANA:
                    return mana + " cost";
                case BOOST.GEM:
                    return gemMod + " gem";
                case BOOST.DAMAGE:
                    return "+" + dmg + " damage";
                case BOOST.DEFENCE:
                    return "+" + def + " defence";
                case BOOST.DURABILITY:
                    return "+" + durability + " durability";
                case BOOST.CASTTIME:
                if(timeAtkSpd){
                    return castTime + " atk speed";
                }else{
                    return castTime + " cast time";    
                }
                default:
                return string.Empty;


        }
    }

/// <summary>
/// Once true the flag stays true; otherwise it becomes true as soon as any counter is nonzero.
/// </summary>
public bool HadFirstBoost()
	{
	if(hadFirstBoost){
        return hadFirstBoost;
        }
        hadFirstBoost = mana!=0||dmg!=0||durability!=0||gemMod!=0||def!=0||castTime!=0;
        return hadFirstBoost;
}

/// <summary>
/// Checks base value plus the current counter, before the next decrement: base cost 2 with mana -1
/// gives 1 &gt; 0, so the boost is allowed and mana goes to -2. Cast time must stay above 1.0,
/// other kinds are always allowed, and a null card allows nothing.
/// </summary>
public bool CanBoost(CardBase cb, BOOST boost){
    if(cb == null){ return false;}
	switch (boost)
            {
                case BOOST.MANA:
                    return (cb.GetStat(CardBase.STAT.ORICOST) + mana>0);
                case BOOST.GEM:
                    return (cb.GetStat(CardBase.STAT.ORIGEM) + gemMod>0);

                case BOOST.CASTTIME:
                    return (cb.GetOriCastTime() + castTime>1.0f);

                default:
                    return true;
            }
}

        /// <summary>
        /// Integer Range(0, 3) yields 0, 1 or 2, so about two times in three a cost boost is tried:
        /// a coin flip picks gem or mana first, and if that one is not allowed the other gets a
        /// further half chance. Anything not returned falls through to a stat boost.
        /// </summary>
        public BOOST GetRandomBoost(CardBase cb)
        {
            if (UnityEngine.Random.Range(0, 3) != 2)
            {
                if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
                {
                    if (CanBoost(cb, BOOST.GEM))
                    {
                        return BOOST.GEM;
                    }
                    else if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
                    {
                        if (CanBoost(cb, BOOST.MANA))
                        {
                            return BOOST.MANA;
                        }
                    }
                }
                else
                {
                    if (CanBoost(cb, BOOST.MANA))
                    {
                        return BOOST.MANA;
                    }
                    else if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
                    {
                        if (CanBoost(cb, BOOST.GEM))
                        {
                            return BOOST.GEM;
                        }
                    }
                }
            }

            return GetRandomStatBoost(cb);
        }

        /// <summary>
        /// Casts to the concrete card type so the matching overload runs; any other card type
        /// yields MANA.
        /// </summary>
        public BOOST GetRandomStatBoost(CardBase cb)
        {
            switch(cb.GetCardType()){
                case CardBase.CARDTYPE.EQUIPMENT:
                return GetRandomStatBoost((CardEquipment)cb);
                case CardBase.CARDTYPE.SPELL:
                return GetRandomStatBoost((CardSpell)cb);
                case CardBase.CARDTYPE.MINION:
                return GetRandomStatBoost((CardMinion)cb);
            }
            return BOOST.MANA;
        }
        /// <summary>
        /// Weapons split evenly between damage and durability; all other equipment gets defence.
        /// </summary>
        public BOOST GetRandomStatBoost(CardEquipment ce)
        {
            if (ce.subType == CardEquipment.SUBTYPE.WEAPON)
            {
                if(UnityEngine.Random.Range(0.0f,1.0f) < 0.5f){
                return BOOST.DAMAGE;
                }else{
                return BOOST.DURABILITY;
                }
            }
            else
            {
                return BOOST.DEFENCE;

            }
        }

        /// <summary>
        /// Half the time cast time is chosen outright; otherwise attack spells get damage, heal
        /// spells defence, and the rest cast time again.
        /// </summary>
        public BOOST GetRandomStatBoost(CardSpell ce)
        {
            if(UnityEngine.Random.Range(0.0f,1.0f) < 0.5f){
                    return BOOST.CASTTIME;
                }

            if (ce.subtype == CardSpell.SUBTYPE.ATTACK)
            {
                return BOOST.DAMAGE;
            }
            else if (ce.subtype == CardSpell.SUBTYPE.HEAL)
            {
                return BOOST.DEFENCE;
            }else{
                return BOOST.CASTTIME;
            }
        }

        public BOOST GetRandomStatBoost(CardMinion ce)
        {
            // Each of 0, 1 and 2 is equally likely, so the default branch is not reached.
            switch (UnityEngine.Random.Range(0, 3))
            {
                case 0:
                    return BOOST.DAMAGE;
                case 1:
                    return BOOST.DEFENCE;
                case 2:
                    return BOOST.CASTTIME;
                default:
                    return BOOST.DAMAGE;
            }
        }
    }
