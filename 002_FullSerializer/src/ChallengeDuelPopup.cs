/*
 * Shows an incoming duel challenge to the player it targets and relays that player's answer. Awake
 * takes the message template from a label, wires the buttons and subscribes to the
 * ChallengeDuelController events. The started event fills the template with the sender's nickname
 * and opens the panel, and the accepted or declined event closes it. A button click only forwards
 * to the controller, so the panel closes when the controller's event arrives, not on the click
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeDuelPopup : MonoBehaviour
{
    // * Serialized Fields (with protection flags)
    [SerializeField]
    private CanvasGroup mainPanel;

    [SerializeField]
    private TextBouncer textBouncer;
    
    [SerializeField]
    private Text messageText;

    [SerializeField]
    private Button acceptButton;

    [SerializeField]
    private Button declineButton;

    private string messageFormatString;

    // * Unity Methods
    private void Awake()
    {
        if (messageText != null)
        {
            messageFormatString = messageText.text;
        }

        // If both labels are set, the bouncer's text becomes the template; it needs a {0}
        // placeholder for the sender's nickname.
        if (textBouncer != null)
        {
            messageFormatString = textBouncer.text;
        }

        acceptButton.onClick.AddListener(OnAcceptButtonClick);
        declineButton.onClick.AddListener(OnDeclineButtonClick);

        // ChallengeDuelController.Instance must already exist when this Awake runs.
        ChallengeDuelController.Instance.OnChallengeStarted.AddListener(OnChallengeStarted);
        ChallengeDuelController.Instance.OnChallengeAccepted.AddListener(OnChallengeAccepted);
        ChallengeDuelController.Instance.OnChallengeDeclined.AddListener(OnChallengeDeclined);
    }

    // * Public Methods
    public void Open()
    {
        mainPanel.gameObject.SetActive(true);
    }

    public void Close()
    {
        mainPanel.gameObject.SetActive(false);
    }

    // * Button Click Event Handlers
    private void OnAcceptButtonClick()
    {
        ChallengeDuelController.Instance.AcceptChallenge();
    }

    private void OnDeclineButtonClick()
    {
        ChallengeDuelController.Instance.DeclineChallenge();
    }

    // * Challenge Duel Controller Callbacks
    private void OnChallengeStarted(PhotonPlayer sender, PhotonPlayer recipient)
    {
        // * Only if the active player is a recipient, show popup
        if (recipient == PhotonNetwork.player)
        {
            if (messageText != null)
            {
                messageText.text = string.Format(messageFormatString, sender.NickName);
            }

            if (textBouncer != null)
            {
                textBouncer.text = string.Format(messageFormatString, sender.NickName);
            }

            Open();
        }
    }

    private void OnChallengeAccepted()
    {
        Close();
    }

    private void OnChallengeDeclined()
    {
        Close();
    }
}
