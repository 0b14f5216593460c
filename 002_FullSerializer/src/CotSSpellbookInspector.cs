/*
 * Fills a card detail panel from one CardBase. Init writes the name, element, rarity, flavour and
 * cast-time texts. Then, by card type, it sets the attack and defence texts and uses the card's
 * augments to choose between plain and boosted text objects. Next it picks one frame set by card
 * type, one colour frame inside it by gem colour, and one power frame inside that by cost, and
 * hides the rest. Last, it shows the boosted prompt if the card has any augment.
 */
using UnityEngine;

public class CotSSpellbookInspector : MonoBehaviour
{
	/// <summary>
	/// One frame set per frameAssets slot, chosen by card type: spell, minion, weapon, other
	/// equipment.
	/// </summary>
	[System.Serializable]
	public class FrameAssets
	{
		/// <summary>
		/// One per gem colour inside a frame set, each holding power frames chosen by cost.
		/// </summary>
		[System.Serializable]
		public class HRVFrames
		{
			public GameObject mainGO;
			public GameObject[] powFrames;
		}
		public GameObject mainGO;
		public MeshRenderer portrait;
		public HRVFrames[] frames;
	}

	public TextBouncer title;
	public TextBouncer tribe;
	public TextBouncer rarity;
	public TextBouncer cardType;
	public TextBouncer flavorText;
	public TextBouncer atkText;
	public TextBouncer defText;
	public TextBouncer castTime;
	public FrameAssets[] frameAssets;

	public GameObject boostedPrompt;
	public TextBouncer atkTextBoosted;
	public TextBouncer defTextBoosted;
	public TextBouncer castTimeBoosted;

	protected FrameAssets chosenFrame;
	protected CardBase viewedCard;

	public void Init(CardBase card)
	{
		viewedCard = card;

		if (title != null)
			title.text = card.dispName;
		if (tribe != null)
			tribe.text = CardBase.GetEleDesc(card.element);
		if (rarity != null)
			rarity.text = CardBase.GetRarityDesc(card.rarity);
		if (flavorText != null)
			flavorText.text = card.spellbookDesc;
		if (castTime != null)
			castTime.text = card.castTime.ToString();

		// A missing boosted text falls back to the plain one. Each SetActive pair below hides
		// first and shows second, so when both names point to the same object it ends up visible.
		if (castTimeBoosted == null)
			castTimeBoosted = castTime;
		if (castTimeBoosted != null)
			castTimeBoosted.text = card.castTime.ToString();
		// With a cast-time boost the boosted object is shown instead of the plain one; both hold
		// the same value.
		if (card.HasAugment(CardAugments.BOOST.CASTTIME))
		{
			castTime.gameObject.SetActive(false);
			castTimeBoosted.gameObject.SetActive(true);
		}
		else
		{
			castTimeBoosted.gameObject.SetActive(false);
			castTime.gameObject.SetActive(true);
		}

		if (atkTextBoosted == null)
			atkTextBoosted = atkText;
		if (defTextBoosted == null)
			defTextBoosted = defText;
		if (castTimeBoosted == null)
			castTimeBoosted = castTime;

		switch (card.type)
		{
			// Spells are checked against equipment subtypes: a weapon-subtype spell shows attack,
			// an armour-subtype spell shows defence, and any other spell shows '-' for both.
			case CardBase.CARDTYPE.SPELL:
				if (cardType != null)
					cardType.text = CardBase.GetTypeDesc(card.type);
				if (card.GetSubType() == (int)CardEquipment.SUBTYPE.WEAPON)
				{
					if (atkText != null)
						atkText.text = card.GetStat(CardBase.STAT.ATK).ToString();
					if (atkTextBoosted != null)
						atkTextBoosted.text = card.GetStat(CardBase.STAT.ATK).ToString();
					if (card.HasAugment(CardAugments.BOOST.DAMAGE))
					{
						atkText.gameObject.SetActive(false);
						atkTextBoosted.gameObject.SetActive(true);
					}
					else
					{
						atkTextBoosted.gameObject.SetActive(false);
						atkText.gameObject.SetActive(true);
					}

					if (defText != null)
						defText.text = "-";
					// A weapon-subtype spell always shows the plain defence text.
					defTextBoosted.gameObject.SetActive(false);
					defText.gameObject.SetActive(true);
				}
				else if (card.GetSubType() == (int)CardEquipment.SUBTYPE.ARMOUR)
				{
					atkTextBoosted.gameObject.SetActive(false);
					atkText.gameObject.SetActive(true);
					if (atkText != null)
						atkText.text = "-";
					if (defText != null)
						defText.text = card.GetStat(CardBase.STAT.DEF).ToString();
					if (defTextBoosted != null)
						defTextBoosted.text = card.GetStat(CardBase.STAT.DEF).ToString();
					if (card.HasAugment(CardAugments.BOOST.DEFENCE))
					{
						defText.gameObject.SetActive(false);
						defTextBoosted.gameObject.SetActive(true);
					}
					else
					{
						defTextBoosted.gameObject.SetActive(false);
						defText.gameObject.SetActive(true);
					}
				}
				else
				{
					atkTextBoosted.gameObject.SetActive(false);
					atkText.gameObject.SetActive(true);
					defTextBoosted.gameObject.SetActive(false);
					defText.gameObject.SetActive(true);

					if (atkText != null)
						atkText.text = "-";
					if (defText != null)
						defText.text = "-";
				}
				break;
			// Minions show both stats, and each stat switches to its boosted text when the
			// matching augment is present.
			case CardBase.CARDTYPE.MINION:
				if (cardType != null)
					cardType.text = CardBase.GetTypeDesc(card.type);
				if (atkText != null)
					atkText.text = card.GetStat(CardBase.STAT.ATK).ToString();
				if (defText != null)
					defText.text = card.GetStat(CardBase.STAT.DEF).ToString();
				if (card.HasAugment(CardAugments.BOOST.DEFENCE))
				{
					defText.gameObject.SetActive(false);
					defTextBoosted.gameObject.SetActive(true);
					defTextBoosted.text = card.GetStat(CardBase.STAT.DEF).ToString();
				}
				else
				{
					defTextBoosted.gameObject.SetActive(false);
					defText.gameObject.SetActive(true);
				}

				if (card.HasAugment(CardAugments.BOOST.DAMAGE))
				{
					atkTextBoosted.text = card.GetStat(CardBase.STAT.ATK).ToString();
					atkText.gameObject.SetActive(false);
					atkTextBoosted.gameObject.SetActive(true);
				}
				else
				{
					atkTextBoosted.gameObject.SetActive(false);
					atkText.gameObject.SetActive(true);
				}
				break;
			// Equipment is labelled by its subtype rather than its type and shows '-' for cast
			// time; a durability boost also marks defence as boosted.
			case CardBase.CARDTYPE.EQUIPMENT:
				if (cardType != null)
					cardType.text = CardBase.GetEqSubtype((CardEquipment.SUBTYPE)card.GetSubType());
				if (atkText != null)
					atkText.text = card.GetStat(CardBase.STAT.ATK).ToString();
				if (defText != null)
					defText.text = card.GetStat(CardBase.STAT.DEF).ToString();
				if (castTime != null)
					castTime.text = "-";

				if (card.HasAugment(CardAugments.BOOST.DEFENCE) || card.HasAugment(CardAugments.BOOST.DURABILITY))
				{
					defText.gameObject.SetActive(false);
					defTextBoosted.gameObject.SetActive(true);
					defTextBoosted.text = card.GetStat(CardBase.STAT.DEF).ToString();
				}
				else
				{
					defTextBoosted.gameObject.SetActive(false);
					defText.gameObject.SetActive(true);
				}

				if (card.HasAugment(CardAugments.BOOST.DAMAGE))
				{
					atkTextBoosted.text = card.GetStat(CardBase.STAT.ATK).ToString();
					atkText.gameObject.SetActive(false);
					atkTextBoosted.gameObject.SetActive(true);
				}
				else
				{
					atkTextBoosted.gameObject.SetActive(false);
					atkText.gameObject.SetActive(true);
				}
				break;
		}

		FrameAssets fa = null;
		int index = 0;

		// Frame slot by type: spell 0, minion 1, weapon 2, other equipment 3; any unlisted type
		// uses 0.
		switch(card.type)
		{
			case CardBase.CARDTYPE.SPELL:
				index = 0;
				break;
			case CardBase.CARDTYPE.MINION:
				index = 1;
				break;
			case CardBase.CARDTYPE.EQUIPMENT:
				if (card.GetSubType() == (int)CardEquipment.SUBTYPE.WEAPON)
					index = 2;
				else
					index = 3;
				break;
			default:
				index = 0;
				break;
		}

		// Every other slot is hidden; if index is past the array end, fa stays null and no frame
		// set is activated.
		for (int i = 0; i < frameAssets.Length; i++)
		{
			if (i != index)
			{
				if (frameAssets[i] != null && frameAssets[i].mainGO != null)
					frameAssets[i].mainGO.SetActive(false);
			}
			else
				fa = frameAssets[i];
		}

		if (fa != null)
		{
			if (fa.mainGO != null)
				fa.mainGO.SetActive(true);
			if (fa.portrait != null)
				fa.portrait.material.mainTexture = card.imageTexture;
			if (fa.frames != null)
			{
				FrameAssets.HRVFrames hrvf = null;
				int colind = 0;
				// Gem colour to slot: white 0, blue 1, red 2, purple 3; any other colour keeps 0.
				switch (card.GetGemColor())
				{
					case CardBase.GEMCOL.WHITE:
						colind = 0;
						break;
					case CardBase.GEMCOL.BLUE:
						colind = 1;
						break;
					case CardBase.GEMCOL.RED:
						colind = 2;
						break;
					case CardBase.GEMCOL.PURPLE:
						colind = 3;
						break;
				}

				for (int i = 0; i < fa.frames.Length; i++)
				{
					if (i == colind)
						hrvf = fa.frames[i];
					else if (fa.frames[i] != null && fa.frames[i].mainGO != null)
						fa.frames[i].mainGO.SetActive(false);
				}
				if (hrvf != null)
				{
					if (hrvf.mainGO != null)
						hrvf.mainGO.SetActive(true);

					// Power tier by cost: 0-2 gives 0, 3-5 gives 1, 6-8 gives 2, above 8 gives 3;
					// a cost of 7 shows powFrames[2].
					int powind = 0;
					if (card.cost <= 2)
						powind = 0;
					else if (card.cost <= 5)
						powind = 1;
					else if (card.cost <= 8)
						powind = 2;
					else
						powind = 3;

					for (int i = 0; i < hrvf.powFrames.Length; i++)
					{
						// Exactly one power frame is left active and the rest are hidden.
						hrvf.powFrames[i].SetActive(i == powind);
					}
				}
			}
		}

		// Shown for any augment, not only the boosts checked above.
		if (boostedPrompt != null)
		{
			if (card.HasAugment())
				boostedPrompt.SetActive(true);
			else
				boostedPrompt.SetActive(false);
		}
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}
}
