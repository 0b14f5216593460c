/*
 * Shows a status panel for duel challenges, driven by ChallengeDuelController events. Each event
 * writes its configured message to whichever of messageText and textBouncer is assigned, then
 * plays the matching sound. A started challenge opens the panel only for players other than the
 * recipient. An accepted one opens it, and a declined one closes it after closeDelay seconds. Open
 * and Close only toggle the mainPanel object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ChallengeDuelLoader : MonoBehaviour
{
  [SerializeField]
  private CanvasGroup mainPanel;
  [SerializeField]
  private TextBouncer textBouncer;
  [SerializeField]
  private Text messageText;
  [SerializeField]
  private float closeDelay;
  [SerializeField]
  private string challengeStartedMessage;
  [SerializeField]
  private string challengeAcceptedMessage;
  [SerializeField]
  private string challengeDeclinedMessage;

  public SoundObject soundWait;
  public SoundObject soundAccepted;
  public SoundObject soundDeclined;
  
  private void Awake()
  {
    // Subscribes in Awake, so the controller singleton must be reachable before this object wakes.
    Singleton<ChallengeDuelController>.Instance.OnChallengeStarted.AddListener(OnChallengeStarted);
    Singleton<ChallengeDuelController>.Instance.OnChallengeAccepted.AddListener(OnChallengeAccepted);
    Singleton<ChallengeDuelController>.Instance.OnChallengeDeclined.AddListener(OnChallengeDeclined);
  }
  
  #region Open/Close
  
  public void Open()
  {
    this.mainPanel.gameObject.SetActive(true);
  }

  public void Close()
  {
    this.mainPanel.gameObject.SetActive(false);
  }

  #endregion Open/Close

  public void CloseAfterDelay()
  {
    StartCoroutine(CloseAfterDelayCoroutine());
  }

  IEnumerator CloseAfterDelayCoroutine()
  {
    yield return new WaitForSeconds(closeDelay);
    Close();
  }

  private void OnChallengeStarted(PhotonPlayer sender, PhotonPlayer recipient)
  {
    // Only the non-recipient side, such as a sender waiting for an answer, sees the started
    // message; the recipient's panel is left as it was.
    if (recipient != PhotonNetwork.player)
    {
      if (this.messageText != null)
      {
        this.messageText.text = this.challengeStartedMessage;
      }

      if (this.textBouncer != null)
      {
        this.textBouncer.text = this.challengeStartedMessage;
      }

      Open();
      SoundManager.PlayAudio(this.soundWait, false);
    }
  }

  private void OnChallengeAccepted()
  {
    if (this.messageText != null)
    {
      this.messageText.text = this.challengeAcceptedMessage;
    }

    if (this.textBouncer != null)
    {
      this.textBouncer.text = this.challengeAcceptedMessage;
    }

    Open();
    SoundManager.PlayAudio(this.soundAccepted, false);
  }

  private void OnChallengeDeclined()
  {
    if (this.messageText != null)
    {
      this.messageText.text = this.challengeDeclinedMessage;
    }

    if (this.textBouncer != null)
    {
      this.textBouncer.text = this.challengeDeclinedMessage;
    }

    // Unlike acceptance, a decline does not reopen the panel: it updates the text and closes the
    // panel closeDelay seconds later, for example 2 seconds after the event when closeDelay is 2.
    CloseAfterDelay();
    SoundManager.PlayAudio(this.soundDeclined, false);
  }
}
