/*
 * Fills in the end-of-season panel from the season and reward data returned by DataLogging.
 * InitPanel sets the season name, the player's rank with an ordinal suffix and the reward chest
 * sprite, passes leaderboard entries to the CotSSeasonsPastWinners rows, and shows only the
 * winning tribe's portrait and label. SetWinTribe toggles the same portrait and label objects
 * directly from a zero-based tribe index.
 */
using UnityEngine;

public class CotSSeasonEndPanel : MonoBehaviour
{
	public TextBouncer seasonNames;
	public TextBouncer posText;
	public TextBouncer posSuperscript;

	public SpriteRenderer chestSprite;

	public CotSSeasonsPastWinners[] topRank;

	public GameObject[] winTribeTxt;
	public GameObject[] winTribePortrait;

	// Use this for initialization
	void Start ()
	{
	
	}

	// Update is called once per frame
	void Update ()
	{
	
	}

	public void InitPanel(DataLogging.SeasonData seasonData, DataLogging.CheckSeasonRewardData reward)
	{
		seasonNames.text = seasonData.name;
		
		posText.text = "" + reward.user_rank;
		posSuperscript.text = "nd";
		
		// Ranks 1 to 3 get "st", "nd" and "rd"; every other rank, including 11 or 0, falls to
		// "th".
		switch(reward.user_rank)
		{
		case 1:
			posSuperscript.text = "st";
			break;
		case 2:
			posSuperscript.text = "nd";
			break;
		case 3:
			posSuperscript.text = "rd";
			break;
		default:
			posSuperscript.text = "th";
			break;
		}
		

        this.chestSprite.sprite = ChestShopController.GetChestSprite(reward.chest_id);
		
		
		int ii;
		// Rows are filled pairwise up to the shorter of the two arrays, so 5 rows and 3 leaders
		// fill rows 0 to 2 and leave rows 3 and 4 untouched. A null row or null leader skips only
		// that slot.
		if(topRank != null && reward.leaders != null)
		{
			for(ii = 0; ii < topRank.Length; ii++)
			{
				if(ii >= reward.leaders.Length)
					break;
				
				if(topRank[ii] == null || reward.leaders[ii] == null)
					continue;
				
				topRank[ii].Init(reward.leaders[ii]);
			}
		}
		
		
		int tribeId = 0;
		
		if(reward.winTribe != null)
		{
			// tribe_id counts from 1 while the object arrays count from 0, so tribe_id 3 selects
			// index 2. With no winTribe the index stays 0, so the first tribe is shown.
			tribeId = reward.winTribe.tribe_id-1;
		}
		
		for(int jj = 0; jj < winTribePortrait.Length; jj++)
		{
			if(jj == tribeId)
			{
				if(winTribePortrait[jj] != null)
					winTribePortrait[jj].SetActive(true);
			}
			else
			{
				if(winTribePortrait[jj] != null)
					winTribePortrait[jj].SetActive(false);
			}
		}
		
		for(int jj = 0; jj < winTribeTxt.Length; jj++)
		{
			if(jj == tribeId)
			{
				if(winTribeTxt[jj] != null)
					winTribeTxt[jj].SetActive(true);
			}
			else
			{
				if(winTribeTxt[jj] != null)
					winTribeTxt[jj].SetActive(false);
			}
		}		
	}

    public void SetWinTribe(int tribeId)
    {
        // Takes an index that is already zero-based. Values outside 0 to the AquaMarines enum
        // value change nothing. Otherwise each non-null object is active only when its index
        // matches.
        if (tribeId < 0 || tribeId > (int)(PlayerTribe.Tribes.AquaMarines))
            return;

        for (int ii = 0; ii < winTribeTxt.Length; ii++)
        {
            if(winTribeTxt[ii] != null)
                winTribeTxt[ii].SetActive(ii == tribeId);
        }

        for (int ii = 0; ii < winTribePortrait.Length; ii++)
        {
            if(winTribePortrait[ii] != null)
                winTribePortrait[ii].SetActive(ii == tribeId);
        }
    }
}
