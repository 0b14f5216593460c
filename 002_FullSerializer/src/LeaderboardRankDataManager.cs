using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maintains, updates, and supplies an array of leaderboard rank data so all systems needing that data can get it.
/// </summary>
public class LeaderboardRankDataManager: MonoBehaviour
{
    /// singleton instance
    public static LeaderboardRankDataManager lrdm = null;

    /// rank data array given from the webcreation server
    public static LeaderboardRankData[] s_rankData = null;
    public LeaderboardRankData[] rankData;  //!< for testing in the editor

    /// <summary>
    /// Updates the rank data, or adds it if it doesn't exist.  Called from CotSSeasonsController when all ranks arrive from the server.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="updateTextureOnly">Update texture only.</param>
    public static void UpdateCreateRankData(LeaderboardRankData[] data, bool updateTextureOnly = false)
    {
        // make a list from current json data
        List<LeaderboardRankData> lrdList = new List<LeaderboardRankData>();
        if (s_rankData != null)
        {
            lrdList.AddRange(s_rankData);
        }
        bool brandNewRankData = false;
        // update each data element, adding if it doesn't exist
        for (int ii = 0; ii < data.Length; ii++)
        {
            LeaderboardRankData cLrd = null;
            // look for the rank data
            foreach (var lrd in lrdList)
            {
                if (lrd.rankName == data[ii].rankName)
                {
                    cLrd = lrd;
                    break;
                }
            }
            // (if not found, add it)
            if (cLrd == null)
            {
                cLrd = new LeaderboardRankData(data[ii]);
                lrdList.Add(cLrd);
                brandNewRankData = true;
            }
            // (update fields)
            else
            {
                // Texture-only updates ignore a null texture so existing art is kept; full updates
                // copy everything, including a null texture.
                if (updateTextureOnly)
                {
                    if (data [ii].rankTexture != null)
                    {
                        cLrd.rankTexture = data[ii].rankTexture;
                    }
                }
                else
                {
                    cLrd.rankName = data[ii].rankName;
                    cLrd.rankScoreMin = data[ii].rankScoreMin;
                    cLrd.rankScoreMax = data[ii].rankScoreMax;
                    cLrd.rankTexture = data[ii].rankTexture;
                    cLrd.id = data[ii].id;
                }
            }
        }
        // only bother updating the json data if a new rank was added
        if (brandNewRankData) s_rankData = lrdList.ToArray();
    }

    /// <summary>
    /// Returns a copy of all rank data
    /// </summary>
    /// <returns>rank data</returns>
    public static LeaderboardRankData[] GetAllRankData()
    {
        if (s_rankData == null) return new LeaderboardRankData[0];
        LeaderboardRankData[] outData = new LeaderboardRankData[s_rankData.Length];
        for (int ii = 0; ii < outData.Length; ii++)
        {
            // Copies entries so callers cannot change the shared data; the copy constructor does
            // not copy id, so copies carry 0.
            outData[ii] = new LeaderboardRankData(s_rankData[ii]);
        }
        return outData;
    }

    /// <summary>
    /// Returns the rank data that corresponds to the given score.
    /// </summary>
    /// <returns>The rank data.</returns>
    /// <param name="score">Score.</param>
    public static LeaderboardRankData GetRankData(int score)
    {
        if (s_rankData == null) return null;
        // sanity check
        if (score < 0) score = 0;
        // iterate through all the rank data
        LeaderboardRankData lrd = null;
        foreach (var t in s_rankData)
        {
            lrd = t;
            // if the score is in range of this rank's min score or is preempted by a negative value for score min, and
            // is lower than this rank's max score or preempted by a negative max score, return this rank data
            if ((t.rankScoreMin == -1 || t.rankScoreMin <= score) 
                && (t.rankScoreMax == -1 || t.rankScoreMax >= score))
            {
                return t;
            }
        }
        // if the score is above the largest max score, the last element's max score will be preempted by a negative value, so
        // we return the last element as a default
        return lrd;
    }

    /// singleton destructor
    void OnDestroy()
    {
        if (lrdm == this)
            lrdm = null;
    }

    /// initialize singleton
    void Awake()
    {
        // The newest instance always replaces the static reference; OnDestroy only clears it if it
        // is still this one.
        lrdm = this;
        UpdateCreateRankData(rankData, true);
    }

    /// grab most recent changes, used for testing in editor.
    void Start()
    {
        // Shows the merged static data in the inspector after Awake's merge.
        rankData = s_rankData;
    }

    public LeaderboardRankDataManager()
    {

    }
}

/// <summary>
/// Data for each named rank.
/// </summary>
[System.Serializable]
public class LeaderboardRankData
{
    public string name;                                     //!< name for easing testing in the editor
    public int medals_min;                                  //!< minimum score to achieve this rank and also the first rank
    public int medals_max;                                  //!< maximum score to achieve this rank, and if the last rank, negative value signifies unlimited max score
    public Texture rankTexture;                             //!< display art or badge that represents this rank.
    public int id;                                          //!< unique id for this rank.  Just informational at this point and not actually used.

    /// get or set name.
    public string rankName
    {
        get { return name; }
        set { name = value; }
    }
    /// get or set the rank's medal minimum.
    public int rankScoreMin
    {
        get { return medals_min; }
        set { medals_min = value; }
    }
    /// get or set the rank's medal maximum.
    public int rankScoreMax
    {
        get { return medals_max; }
        set { medals_max = value; }
    }

    public LeaderboardRankData()
    {

    }
    //! copy constructor
    public LeaderboardRankData(LeaderboardRankData lrd)
    {
        rankName = lrd.rankName;
        rankScoreMin = lrd.rankScoreMin;
        rankScoreMax = lrd.rankScoreMax;
        rankTexture = lrd.rankTexture;
    }
}
