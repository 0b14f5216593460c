/*
 * Presents one objectives group as a selectable challenge card. Init fills in the title,
 * description, scroll materials and reward card, and stores a callback that each tap from the
 * TouchScript button forwards along with this entry. Select and UnSelect toggle the highlight
 * objects, the curtain animations and the selection animation. Once the reward card has been
 * earned, Init opens the curtains and UnSelect leaves them open; Awake calls UnSelect, so entries
 * start unhighlighted.
 */
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;
using EZ.BI;
using SoltaVex.BrainsParty;

public class MSPGChallengeEntry : MonoBehaviour {
  public delegate void DelegateMSPGCE(MSPGChallengeEntry param);

  public Text titleText;
  public Text objectivesText;

  public MeshRenderer scrollMesh;
  public MeshRenderer ribbonMesh;

  public GameObject rewardCardPrefab;
  public Transform rewardPos;

  public TouchscriptButton tsb;

  public GameObject[] onSelectedGO;
  public AnimatorTriggerer onSelectedTrig;
  public AnimatorTriggerer[] curtainAnims;
  public GameObject[] medals;

  protected DelegateMSPGCE onSelected;
  protected CardGOController rewardCard;
  protected MSPGObjectivesGroup objectivePackPrefab;

  /// <summary>
  /// True when the reward card has already been earned, which keeps the curtains open through
  /// UnSelect.
  /// </summary>
  protected bool cardUnlocked;

  public float height = 2.1f;

  public void Refresh() {
  }

  public void Select() {
    if (onSelectedGO != null) {
      foreach (GameObject go in onSelectedGO) {
        go.SetActive(true);
      }
    }

    if (curtainAnims != null) {
      foreach (AnimatorTriggerer at in curtainAnims) {
        at.BoolPlayTrue();
      }
    }

    if (onSelectedTrig != null)
      onSelectedTrig.BoolPlayTrue();
  }

  public void UnSelect() {
    if (onSelectedGO != null) {
      foreach (GameObject go in onSelectedGO) {
        go.SetActive(false);
      }
    }

    if (!cardUnlocked) {
      if (curtainAnims != null) {
        foreach (AnimatorTriggerer at in curtainAnims) {
          at.BoolPlayFalse();
        }
      }
    }

    if (onSelectedTrig != null)
      onSelectedTrig.BoolPlayFalse();
  }

  public void OnTap() {
    if (onSelected != null) {
      onSelected(this);
    }
  }

  public string GetAddDescription() {
    if (objectivePackPrefab != null) {
      return objectivePackPrefab.addDescription;
    }

    return string.Empty;
  }

  public MSPGObjectivesGroup GetObjectivesPack() {
    return objectivePackPrefab;
  }

  /// <summary>
  /// A null pack leaves the entry untouched and the callback unregistered. The callback is added
  /// with +=, so calling Init twice delivers each tap twice, and the pack's scrollMat is applied to
  /// both the scroll and the ribbon.
  /// </summary>
  public void Init(MSPGObjectivesGroup objectivePack, DelegateMSPGCE del) {
    if (objectivePack == null) {
      return;
    }

    objectivePackPrefab = objectivePack;
    objectivesText.text = objectivePackPrefab.addDescription;

    if (titleText != null) {
      titleText.text = objectivePack.name;
    }

    if (objectivePack.reward != null) {
      // The reward card is a plain instance, not a pooled one, placed at rewardPos with zero local
      // position and rotation.
      GameObject newie = GameObject.Instantiate(rewardCardPrefab);
      rewardCard = newie.GetComponent<CardGOController>();
      rewardCard.Init(objectivePack.reward);
      rewardCard.SetOnBoard(false);

      rewardCard.transform.SetParent(rewardPos);
      rewardCard.transform.localPosition = Vector3.zero;
      rewardCard.transform.localEulerAngles = Vector3.zero;
    }

    onSelected += del;

    if (scrollMesh != null && objectivePack.scrollMat != null) {
      scrollMesh.material = objectivePack.scrollMat;
    }

    if (ribbonMesh != null && objectivePack.scrollMat != null) {
      ribbonMesh.material = objectivePack.scrollMat;
    }

    cardUnlocked = objectivePackPrefab.reward != null && PlayerMetaData.CheckHasEarnedCard(objectivePackPrefab.reward.cardId);

    if (cardUnlocked) {
      if (curtainAnims != null) {
        foreach (AnimatorTriggerer at in curtainAnims) {
          at.BoolPlayTrue();
        }
      }
    }
  }

  /// <summary>
  /// Reapplies the off-board state each time the entry is shown again.
  /// </summary>
  void OnEnable() {
    if (rewardCard != null) {
      rewardCard.SetOnBoard(false);
    }
  }

  void Awake() {
    UnSelect();
  }

  void Start() {
    tsb.AddOnTap(OnTap);
  }

  // Update is called once per frame
  void Update() {

  }
}

namespace EZ.BI { }

namespace SoltaVex.BrainsParty { }
