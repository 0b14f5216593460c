using UnityEngine;

/// <summary>
/// A script for loading a new avatar from the outlets or sets of avatars.
/// </summary>
public class AvatarLoader : MonoBehaviour 
{
    // static instance
    protected static AvatarLoader al;

    // a list of setups for avatars (this is where we get the textures)
    public AvatarSet[] avatarSets;

    [System.Serializable]
    public class AvatarSet
    {
        public Texture sideBar;
        public Texture portraitHex;
        public string avatarAnimPrefabPath;
        public Texture vsIntroChara;
    }

    // Transform positions required for the loading of avatars in different instances
    // - vs intro, vs screen, opp err thing
    // - player/"enemy" breath meter gauge thing
    // - portraits of players
    [System.Serializable]
    public class AvatarSetPositions
    {
        public MeshRenderer vsIntro;
        public Transform avatarPos;
        public MeshRenderer sideBarMesh;

        // player breathingAnim stuff
        public MeshRenderer breathMeterMesh;
        public MeshRenderer portraitHexMesh;
    }
    
    public MSBreathingAnim player1BreathingAnim;
    public MSBreathingAnim player2BreathingAnim;

    // references to the positions that we use from different scenes
    public AvatarSetPositions player1SetPositions;
    public AvatarSetPositions player2SetPositions;
    
    /// <summary>
    /// Static method for setting the player 1 ava
    /// </summary>
    public static void S_SetPlayer1Ava(int id)
    {
        if (al == null)
            return;

        al.SetPlayer1Ava(id);
    }

    /// <summary>
    /// Static method for setting the player 2 ava
    /// </summary>
    public static void S_SetPlayer2Ava(int id)
    {
        if (al == null)
            return;

        al.SetPlayer2Ava(id);
    }

    /// <summary>
    /// Set the player 1 avatarId to the avatar
    /// </summary>
    /// <param name="avatarId"></param>
    public void SetPlayer1Ava(int avatarId)
    {
        // An empty or missing avatar list leaves the meshes as they are.
        if (avatarSets == null || avatarSets.Length == 0)
            return;

        // An out-of-range id falls back to avatar 0 and is not rejected.
        if (avatarId < 0 || avatarId >= avatarSets.Length)
            avatarId = 0;

        AvatarSet avSetToLoad = avatarSets[avatarId];
        AvatarSetPositions posSet = player1SetPositions;

        // Player 1 only gets textures; player 2 also gets an animated avatar prefab.
        if (posSet != null && avSetToLoad != null)
            SetPlayerAvatarSetPositions(avSetToLoad, posSet);
    }

    /// <summary>
    /// Set the player 2 avatarId to the avatar
    /// </summary>
    /// <param name="avatarId"></param>
    public void SetPlayer2Ava(int avatarId)
    {
        if (avatarSets == null || avatarSets.Length == 0)
            return;

        if (avatarId < 0 || avatarId >= avatarSets.Length)
            avatarId = 0;

        AvatarSet avSetToLoad = avatarSets[avatarId];
        AvatarSetPositions posSet = player2SetPositions;

        if (posSet != null && avSetToLoad != null)
            SetPlayerAvatarSetPositions(avSetToLoad, posSet);

        // for the animation, use the prefab
        GameObject prefab = Resources.Load<GameObject>(@"AvatarData/" + avSetToLoad.avatarAnimPrefabPath);
        if (prefab != null)
        {
            // A new instance is created on every call, and earlier instances under avatarPos are
            // not removed here.
            prefab = Instantiate(prefab) as GameObject;

            PlayerAvatarController pac = prefab.GetComponent<PlayerAvatarController>();

            // do the necessary loading
            if (pac != null)
            {
                // The breathing anim is set up from the new avatar before it is parented.
                if (player2BreathingAnim != null)
                {
                    player2BreathingAnim.InitAnims(pac);
                }

                if (posSet != null)
                {
                    if (posSet.avatarPos != null)
                    {
                        // Parent first, then reset the local transform, so the avatar sits at the
                        // anchor at unit scale whatever its world pose was.
                        pac.transform.SetParent(posSet.avatarPos);
                        pac.transform.localScale = Vector3.one;
                        pac.transform.localEulerAngles = pac.transform.localPosition = Vector3.zero;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A utility method for quickly setting the position and textures
    /// </summary>
    public void SetPlayerAvatarSetPositions(AvatarSet avaSet, AvatarSetPositions setPos)
    {
        if (avaSet == null || setPos == null)
            return;

        if (avaSet.portraitHex != null)
        {
            // for breath meter portrait
            if (setPos.breathMeterMesh != null)
            {
                // On multi-material meshes the portrait goes into slot 1, so slot 0 keeps its own
                // texture.
                if (setPos.breathMeterMesh.materials.Length > 1)
                    setPos.breathMeterMesh.materials[1].mainTexture = avaSet.portraitHex;
                else
                    setPos.breathMeterMesh.material.mainTexture = avaSet.portraitHex;
            }

            // for portrait
            if (setPos.portraitHexMesh != null)
            {
                if (setPos.portraitHexMesh.materials.Length > 1)
                    setPos.portraitHexMesh.materials[1].mainTexture = avaSet.portraitHex;
                else
                    setPos.portraitHexMesh.material.mainTexture = avaSet.portraitHex;
            }
        }

        if (avaSet.sideBar != null)
        {
            if (setPos.sideBarMesh != null)
            {
                setPos.sideBarMesh.material.mainTexture = avaSet.sideBar;
            }
        }

        if (avaSet.vsIntroChara != null)
        {
            if (setPos.vsIntro != null)
            {
                setPos.vsIntro.material.mainTexture = avaSet.vsIntroChara;
            }
        }
    }

    // on destroy, remove a static reference
    void OnDestroy()
    {
        // Only clear the static when it still points at this object, so destroying an older loader
        // does not unhook a newer one.
        if (al == this)
            al = null;
    }

    // on awake, set the static reference
    void Awake()
    {
        // The last loader to wake wins; the static setters do nothing while no loader exists.
        al = this;
    }

    // use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
