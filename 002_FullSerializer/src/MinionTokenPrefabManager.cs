/*
 * Shows the right parts of a minion token for its weapon and armor state. SetHasWpn and SetHasArm
 * store that state and schedule UpdateCheckGO through updateDelegate, which Update runs on the
 * next frame and which clears itself, so several setter calls in one frame cause a single refresh.
 * The refresh picks a gem-colored frame and power-level sub-frame for each piece and sets the
 * position animator. It then applies one of three layouts: combined equipment and token, equipment
 * only (isEQ), or the plain token. Awake hides every assigned piece before the first refresh.
 */
using System;
using UnityEngine;

public class MinionTokenPrefabManager : MonoBehaviour {
    [Serializable]
    public class Frames {
        public GameObject   mainGO;
        public GameObject[] powFrames;
    }

    public Transform leftShieldPos;
    public Transform rightShieldPos;

    public GameObject mainToken;
    public GameObject withWeapon;
    public GameObject withArmor;
    public GameObject withWpnArm;
    public GameObject wpnStat;
    public MeshRenderer minionMesh;
    public MeshRenderer wpnMesh;
    public MeshRenderer armMesh;
    public Transform wpnDurabilityPos;
    public GameObject[] selectGlows;
    public bool eqAndToken; //check this if EV and simple token prefab combined
    public Frames[] wpnFrames;
    public Frames[] armFrames;
    public AnimatorTriggerer wpnPosAnim;
    public Transform gameBoardPivot;
    public Transform mainPivot;
    public Transform counterPivot;

    protected bool hasWpn;
    protected bool hasArm;
    /// <summary>
    /// A pending refresh; when non-null, UpdateCheckGO runs on the next Update.
    /// </summary>
    protected GlobalConsts.DelegateVoid updateDelegate;
    protected GlobalConsts.DelegateVoid updateWaitWpnAtk;
    /// <summary>
    /// Latest weapon state asked for, read by the delayed removal when its timer fires.
    /// </summary>
    protected bool wpnBoolToVal;
    /// <summary>
    /// Stored power levels, passed to UpdateChooseEqFrame where they pick a sub-frame.
    /// </summary>
    protected int wpnPowLevel = 1;
    protected int armPowLevel = 1;
    protected bool isEQ;   //check if this is EV script
    protected CardBase.GEMCOL wpnGem;
    protected CardBase.GEMCOL armGem;


    public void SetIsEQ(bool val) {
        isEQ = val;
    }
    /// <summary>
    /// Calling with the current state only sets the value a pending delayed removal ends on, so
    /// texture, gem and power level are only taken when the flag actually flips.
    /// </summary>
    public void SetHasWpn(bool val, Texture texture = null, CardBase.GEMCOL gemCol = CardBase.GEMCOL.WHITE, int powLevel = 1, bool doWait = false) {
        wpnBoolToVal = val;
        if(hasWpn == val) return;
        if(!val && doWait) {
            System.Threading.Timer time = null;
            // One-shot timer (period -1 means no repeat) that applies the newest requested weapon
            // state 700 ms later and schedules a refresh; its callback runs off the main thread
            // and sets fields that the next Update reads.
            time = new System.Threading.Timer((obj) => {
                hasWpn = wpnBoolToVal;
                updateDelegate = UpdateCheckGO;
                time.Dispose();
            }, null, 700, -1);
        } else {
            hasWpn = val;
            if(eqAndToken) {
                wpnMesh.material.mainTexture = texture;
                wpnMesh.material.SetTexture("_EmissionMap", texture);
            }
            wpnGem = gemCol;
            wpnPowLevel = powLevel;
            updateDelegate = UpdateCheckGO;
        }
    }
    /// <summary>
    /// Unlike SetHasWpn there is no delayed removal, so armor changes show on the next frame.
    /// </summary>
    public void SetHasArm(bool val, Texture texture = null, CardBase.GEMCOL gemCol = CardBase.GEMCOL.WHITE, int powLevel = 1) {
        if(hasArm == val) return;
        hasArm = val;
        if(eqAndToken) {
            armMesh.material.mainTexture = texture;
            armMesh.material.SetTexture("_EmissionMap", texture);
        }
        updateDelegate = UpdateCheckGO;
        armGem = gemCol;
        armPowLevel = powLevel;
    }

    /// <summary>
    /// Re-enabling starts from no equipment and the plain layout, and schedules a refresh to show
    /// it.
    /// </summary>
    void OnEnable() {
        updateDelegate = UpdateCheckGO;
        hasWpn = false;
        hasArm = false;
        isEQ = false;
    }
    void Awake() {
        // The durability display falls back to the weapon mesh position when none is assigned.
        if(wpnDurabilityPos == null && wpnMesh != null) wpnDurabilityPos = wpnMesh.transform;
        if(withWpnArm != null) withWpnArm.SetActive(false);
        if(mainToken != null) mainToken.SetActive(false);
        if(withWeapon != null) withWeapon.SetActive(false);
        if(withArmor != null) withArmor.SetActive(false);
        if(wpnMesh != null) wpnMesh.gameObject.SetActive(false);
        if(wpnStat != null) wpnStat.SetActive(false);
        if(armMesh != null) armMesh.gameObject.SetActive(false);
    }
    void Start() {
        // Without a separate board pivot, the main pivot is used.
        if(gameBoardPivot == null) gameBoardPivot = mainPivot;
    }

    void Update() {
        if(updateDelegate != null) updateDelegate();
    }

	protected void UpdateCheckGO() {
        // Cleared first so the refresh runs once per request.
        updateDelegate = null;
        if(hasWpn) UpdateChooseEqFrame(wpnFrames, wpnGem, wpnPowLevel);
        if(hasArm) UpdateChooseEqFrame(armFrames, armGem, armPowLevel);

        if(wpnPosAnim != null) {
            // State 1 when both weapon and armor are present, otherwise 0.
            if(hasWpn && hasArm) wpnPosAnim.SetIntParam("State", 1);
            else wpnPosAnim.SetIntParam("State", 0);
        }
        // eqAndToken takes precedence over isEQ when both are set.
        if(eqAndToken)                  // for EV scripts
            UpdateEQAndToken();
        else if(isEQ) EQMeshesUpdate();
        else {
            if(minionMesh != null) minionMesh.gameObject.SetActive(true);
            if(hasWpn) {
                if(wpnMesh!= null) wpnMesh.gameObject.SetActive(false);
                if(wpnStat != null) wpnStat.SetActive(false);
            } else {
                if(wpnMesh!= null) wpnMesh.gameObject.SetActive(false);
                if(wpnStat != null) wpnStat.SetActive(false);
            }
            if(hasArm) {
                if(armMesh != null) armMesh.gameObject.SetActive(false);
            } else {
                if(armMesh != null) armMesh.gameObject.SetActive(false);
            }
            // Example: weapon only shows withWeapon and hides mainToken, withArmor and withWpnArm;
            // with both pieces but no withWpnArm assigned, withWeapon and withArmor are both
            // shown.
            if(withWpnArm != null && hasWpn && hasArm) {
                if(withWpnArm != null) withWpnArm.SetActive(true);
                if(mainToken != null) mainToken.SetActive(false);
                if(withWeapon != null) withWeapon.SetActive(false);
                if(withArmor != null) withArmor.SetActive(false);
            } else {
                if(mainToken != null) mainToken.SetActive(!hasWpn && !hasArm);
                if(withWpnArm != null) withWpnArm.SetActive(false);
                if(withWeapon != null) withWeapon.SetActive(hasWpn);
                if(withArmor != null) withArmor.SetActive(hasArm);
            }
        }
    }
    /// <summary>
    /// Equipment-only view: the minion mesh and every token layout are hidden, and the weapon and
    /// armor meshes follow the flags.
    /// </summary>
    protected void EQMeshesUpdate() {
        if(!isEQ) return;
        if(minionMesh != null) minionMesh.gameObject.SetActive(false);

        if(armMesh != null)
            if(hasArm) {
                armMesh.gameObject.SetActive(true);
            } else {
                armMesh.gameObject.SetActive(false);
            }
        if(wpnMesh != null) {
            if(hasWpn) {
                wpnMesh.gameObject.SetActive(true);
            } else {
                wpnMesh.gameObject.SetActive(false);
            }
        }
        if(wpnStat != null) {
            if(hasWpn) {
                wpnStat.SetActive(false);
            } else {
                wpnStat.SetActive(false);
            }
        }

        if(withWpnArm != null) withWpnArm.SetActive(false);
        if(mainToken != null) mainToken.SetActive(false);
        if(withWeapon != null) withWeapon.SetActive(false);
        if(withArmor != null) withArmor.SetActive(false);
    }

    //for EquipmentVisualization
    protected void UpdateEQAndToken() {
        if(minionMesh != null) minionMesh.gameObject.SetActive(true);
        if(hasWpn) {
            if(wpnMesh != null) wpnMesh.gameObject.SetActive(true);
            if(wpnStat != null) wpnStat.SetActive(true);
        } else {
            if(wpnMesh!= null) wpnMesh.gameObject.SetActive(false);
            if(wpnStat != null) wpnStat.SetActive(false);
        }
        if(hasArm) {
            if(armMesh != null) armMesh.gameObject.SetActive(true);
        } else if(armMesh != null) armMesh.gameObject.SetActive(false);
        // The bare token is hidden in this layout whatever the equipment.
        if(mainToken != null) mainToken.SetActive(false);
        if(withWpnArm != null && hasWpn && hasArm) {
            if(withWpnArm != null) withWpnArm.SetActive(true);
            if(mainToken != null) mainToken.SetActive(false);
            if(withWeapon != null) withWeapon.SetActive(false);
            if(withArmor != null) withArmor.SetActive(false);
        } else {
            if(withWpnArm != null) withWpnArm.SetActive(false);
            if(withWeapon != null) withWeapon.SetActive(hasWpn);
            if(withArmor != null) withArmor.SetActive(hasArm);
        }
    }

    protected void UpdateChooseEqFrame(Frames[] frames, CardBase.GEMCOL gemCol, int cost) {
        Frames frame = null;
        // The gem color's enum value is the frame index; every other frame is hidden, and a value
        // past the array or a null entry leaves all frames hidden.
        int a = (int)gemCol;
        for(int i = 0; i < frames.Length; i++) {
            if(i == a) frame = frames[i];
            else if(frames[i] != null && frames[i].mainGO != null)
                frames[i].mainGO.SetActive(false);
        }
        if(frame != null) {
            if(frame.mainGO != null) frame.mainGO.SetActive(true);
            int powLevel = 0;
            // Power level maps to a sub-frame: up to 2 to 0, 3-5 to 1, 6-8 to 2, higher to 3.
            // Example: a level of 4 shows only powFrames[1].
            if(cost <= 2) powLevel = 0;
            else if(cost <= 5) powLevel = 1;
            else if(cost <= 8) powLevel = 2;
            else powLevel = 3;
            for(int i = 0; i < frame.powFrames.Length; i++)
                frame.powFrames[i].SetActive(i == powLevel);
        }
    }
}
