/*
 * Fills one leaderboard row with the entry's season name, rank, winner name and medal count, and
 * shows the icon for the winner's tribe. The name and tribe can arrive later through DataLogging
 * callbacks, so Init may return before the row is complete. GetLeaderboardData sets the name and
 * GetDecksCB picks the tribe icon.
 */
using UnityEngine;

public class CotSSeasonsPastWinners : MonoBehaviour
{
	public TextBouncer seasonNameTB;
	public TextBouncer positionTB;
	public TextBouncer winnerName;
	public TextBouncer medalsTxt;

	public GameObject[] tribeGOs;

	// Use this for initialization
	void Start ()
	{
	
	}

	// Update is called once per frame
	void Update ()
	{
	
	}

	public void Init(DataLogging.GetSpecificLeaderboardData lbd, string seasonName = "")
	{
        // A user_id of -1 means the entry has no separate user id, so the entry's own id is used
        // for both follow-up requests.
        int user_id = lbd.user_id;
        if (user_id == -1)
            user_id = lbd.id;

		if(seasonNameTB != null)
		{
			// Names longer than 14 characters show only the text from index 14 on, so a
			// 20-character name shows its last 6 characters. Shorter or empty names are shown
			// unchanged.
			if(!string.IsNullOrEmpty(seasonName) && seasonName.Length > 14)
				seasonNameTB.text = seasonName.Substring(14);
			else
				seasonNameTB.text = seasonName;
		}
		
		if(positionTB != null)
		{
			positionTB.text = "" + lbd.rank;
		}
		
		if(winnerName != null)
		{
            // When the entry has no embedded user, the name is fetched, and GetLeaderboardData
            // writes it when the reply arrives.
            if(lbd.user == null)
                DataLogging.S_DoGetPlayerLeaderboardData(user_id, GetLeaderboardData);
            else
                winnerName.text = lbd.user.name;
		}
		
		if(medalsTxt != null)
		{
			medalsTxt.text = "" + lbd.medals;
		}
		
		if(tribeGOs != null && tribeGOs.Length > 0)
		{
            DataLogging.S_GetDecks(user_id, GetDecksCB);
		}
	}
	
	protected void GetLeaderboardData(DataLogging.GetLeaderboardData lbd)
	{
		if(lbd == null)
			return;
		
		
		if(winnerName != null)
		{
			winnerName.text = lbd.name;
		}
	}

	protected void GetDecksCB(DataLogging.DeckData[] decks)
	{
		if(decks == null || decks.Length == 0)
			return;
		
		int idx = -1;
		
		// Only the first deck's tribe is used. If the string does not parse, TryParse sets idx to
		// 0, so the first tribe icon is shown.
		int.TryParse(decks[0].tribe, out idx);
		
		if(idx < tribeGOs.Length)
		{
			
			for(int ii = 0; ii < tribeGOs.Length; ii++)
			{
				if(tribeGOs[ii] == null)
					continue;
				
				if(ii == idx)
				{
					tribeGOs[ii].SetActive(true);
				}
				else
				{
					
					tribeGOs[ii].SetActive(false);
				}
					
			}
		}
	}
}
