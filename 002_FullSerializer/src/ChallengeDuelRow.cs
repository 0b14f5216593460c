/*
 * One row in a list of challengeable players: assigning Player writes the nickname into whichever
 * name labels are set, and the button asks ChallengeDuelController to challenge that stored
 * player.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeDuelRow : MonoBehaviour
{
    // * Serialized Fields (with protection flags)
    [SerializeField]
    private TextBouncer playerNameTB;

    [SerializeField]
    private Text playerNameText;

    [SerializeField]
    private Button challengeButton;

    private PhotonPlayer player;
    
    public PhotonPlayer Player
    {
        get
        {
            return player;
        }

        set
        {
            player = value;

            // The assigned value must not be null while a name label is set, because its NickName
            // is read here.
            if (playerNameText != null)
            {
                playerNameText.text = player.NickName;
            }

            if (playerNameTB != null)
            {
                playerNameTB.text = player.NickName;
            }
        }
    }

    // * Unity Methods
    private void Awake()
    {
        challengeButton.onClick.AddListener(OnChallengeButtonClick);
    }

    private void OnChallengeButtonClick()
    {
        ChallengeDuelController.Instance.StartChallenge(player);
    }
}
