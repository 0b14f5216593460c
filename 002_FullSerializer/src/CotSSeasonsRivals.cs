/*
 * Fills a season rival panel: rank with suffix, name, medal count, a medal-share fill bar, and the
 * face and fill bar for the rival's tribe. The current rival and tribe are static, so a recreated
 * panel can redraw them through RegeneratePanel. The tribe comes from an asynchronous S_GetDecks
 * request whose callback parses the first deck's tribe field and calls SetTribe. SetWaitRivalDat
 * fetches a pending rival's tribe ahead of time so SwitchToWaitDat can show it at once. SetTribe
 * also queues a new-rival bark when the rival id differs from the saved one.
 */
using UnityEngine;

public class CotSSeasonsRivals : MonoBehaviour
{
    protected static DataLogging.GetLeaderboardData s_rivalDat = null;

    public GameObject[]         playerFaces;
    public GameObject[]         rivalFaces;
    public GameObject[]         rivalFillbars;

    public TextBouncer          rivalPos;
    public TextBouncer          rivalName;
    public TextBouncer          rivalMedals;
    public FillBar              playerFill;

    protected static int        s_tribeId = -1;
    protected DataLogging.GetLeaderboardData    waitRivalDat = null;
    protected int               waitTribe = -1;

    public void RegeneratePanel()
    { 
        // Nothing cached yet; SetTribe needs s_rivalDat to be set.
        if (s_rivalDat == null) return;
        UpdateData(s_rivalDat);
        SetTribe(s_tribeId);
    }
    public void SetWaitRivalDat(DataLogging.GetLeaderboardData dat)
    {
        waitRivalDat = dat;
        DataLogging.S_GetDecks(waitRivalDat.id, GetDecksWaitRivalCB);
    }
    public void SwitchToWaitDat()
    {
        UpdateData(waitRivalDat);
        // Set the tribe after UpdateData so the new rival is current and the matching face is shown.
        if (waitTribe != -1 && waitRivalDat != null)
            SetTribe(waitTribe);    //Wait until tribe updates
        waitTribe = -1;
        waitRivalDat = null;
    }
    public void UpdateData(DataLogging.GetLeaderboardData rivalDat)
    {
        if (rivalDat == null)
        {
            if (playerFill != null)
                playerFill.SetFillBarFrac(1.0f);

            s_rivalDat = null;
            s_tribeId = -1;
            return;
        }

        // Fetch decks when the rival changed or its tribe is still unknown (-1); otherwise reuse
        // the cached tribe without a request.
        if (s_rivalDat == null || s_rivalDat.id != rivalDat.id
            || s_tribeId == -1)
        {
            s_rivalDat = rivalDat;
            s_tribeId = -1;
            DataLogging.S_GetDecks(s_rivalDat.id, GetDecksCB);
        }
        else
        {
            SetTribe(s_tribeId);
        }

        if (rivalPos != null)
        {
            if (rivalDat.rank == 0)
            {
                rivalPos.text = "-";
            }
            else
            {
                string post = string.Empty;
                switch (rivalDat.rank)
                {
                    case 1: post = "st"; break;
                    case 2: post = "nd"; break;
                    case 3: post = "rd"; break;
                    default: post = "th"; break;
                }
                // Rank 1 gives "1<size=80%>st" and rank 4 gives "4<size=80%>th"; rank 0 shows a
                // dash instead.
                rivalPos.text = rivalDat.rank + "<size=80%>" + post;
            }
        }
        if (rivalName != null) rivalName.text = rivalDat.name;
        if (rivalMedals != null) rivalMedals.text = rivalDat.medals.ToString();
        if (playerFill != null)
        {
            int playerMedals = Leaderboard.GetPlayerLeaderboardData().medals;
            // Max guards the division: player 30 and rival 70 medals give 0.3, and both at 0 give
            // 0/1 = 0.
            int medalTotal = Mathf.Max(1, playerMedals + rivalDat.medals);
            playerFill.SetFillBarFrac((float)playerMedals / (float)medalTotal);
        }
    }

	void Start ()
    {

	}
	
	void Update ()
    {

	}


    protected void GetDecksCB(DataLogging.DeckData[] decks)
    {
        if (decks == null || decks.Length == 0) return;
        // A response that arrives after the rival was cleared is dropped.
        if (s_rivalDat == null) return;
        int tribeId = -1;
        // A tribe string that fails to parse leaves tribeId at 0, since TryParse writes 0 on
        // failure.
        int.TryParse(decks[0].tribe, out tribeId);

        s_tribeId = tribeId;
        SetTribe(s_tribeId);
    }
    protected void GetDecksWaitRivalCB(DataLogging.DeckData[] decks)
    {
        if (decks == null || decks.Length == 0) return;
        int tribeId = -1;
        int.TryParse(decks[0].tribe, out tribeId);

        waitTribe = tribeId;
    }
    protected void SetTribe(int tribe)
    {
        // A tribe at or past the array length leaves the faces unchanged; -1 hides them all
        // because no index matches.
        if (tribe < rivalFaces.Length)
        {
            for (int ii = 0; ii < rivalFaces.Length; ++ii)
            {
                if (rivalFaces[ii] == null) continue;
                if (ii == tribe)
                {
                    rivalFaces[ii].SetActive(true);
                }
                else
                {
                    rivalFaces[ii].SetActive(false);
                }
            }
        }
        if (tribe < rivalFillbars.Length)
        {
            for (int ii = 0; ii < rivalFillbars.Length; ++ii)
            {
                if (rivalFillbars[ii] == null) continue;
                if (ii == tribe)
                {
                    rivalFillbars[ii].SetActive(true);
                }
                else
                {
                    rivalFillbars[ii].SetActive(false);
                }
            }
        }


        // Saving the id makes the NEWRIVAL bark fire once per new rival; the tribe is passed along
        // as the bark's value.
        if (s_rivalDat.id != CotSSeasonsController.S_GetSavedRivalId())
        {
            SeasonBarksController.AddBark(SeasonBarksController.SeasonBark.TYPE.NEWRIVAL, s_rivalDat.name, tribe);
            CotSSeasonsController.S_SetSavedRivalId(s_rivalDat.id);
        }
    }
}
