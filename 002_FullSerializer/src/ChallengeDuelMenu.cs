using UnityEngine;
using UnityEngine.UI;
using StringExtension;
using System;

/// <summary>
/// Lists lobby players matching the filter text in a fixed pool of reused rows.
/// </summary>
public class ChallengeDuelMenu : MonoBehaviour
{
  #region Serialized Fields

  [SerializeField]
  private CanvasGroup mainPanel;

  [SerializeField]
  private Button backButton;

  [SerializeField]
  private InputField filterInputField;

  [SerializeField]
  private ChallengeDuelRow challengeDuelRowPrefab;

  [SerializeField]
  private LayoutGroup challengeDuelRowLayout;

  /// <summary>
  /// Number of rows created once in Awake, and the most players shown at a time.
  /// </summary>
  [SerializeField]
  private int challengeDuelRowCount;

  [SerializeField]
  private Text noPlayersFoundMessage;

  #endregion Serialized Fields

  #region Private Fields

  private ChallengeDuelRow[] challengeDuelRows;

  /// <summary>
  /// Starts empty, so rows opened before the first refresh show no players.
  /// </summary>
  private PhotonPlayer[] cachedPlayerList = new PhotonPlayer[0];

  #endregion

  #region Unity Lifecycle

  private void Awake()
  {
    // Hook up the Go Back button
    this.backButton.onClick.AddListener(OnBackButtonClick);

    // Handle filter field changes
    this.filterInputField.onValueChanged.AddListener(OnFilterInputFieldValueChanged);

    // Hook up ChallengeDuelController events
    Singleton<ChallengeDuelController>.Instance.OnChallengeStarted.AddListener(OnChallengeStarted);
    Singleton<ChallengeDuelController>.Instance.OnPlayerListRefreshed.AddListener(OnPlayerListRefreshed);

    // Create challenge duel rows
    CreateRows();

    // Hide all rows from view
    HideAllRows();
  }

  #endregion Unity Lifecycle

  #region Open/Close

  public void Open()
  {
    this.mainPanel.gameObject.SetActive(true);

    RefreshRows();
  }

  public void Close()
  {
    this.mainPanel.gameObject.SetActive(false);
  }

  #endregion Open/Close

  /// <summary>
  /// Create the active challenge duel rows
  /// </summary>
  void CreateRows()
  {
    // Rows are instantiated once here and only toggled and reassigned afterwards.
    this.challengeDuelRows = new ChallengeDuelRow[challengeDuelRowCount];

    for(int i = 0; i < challengeDuelRowCount; i++)
    {
      this.challengeDuelRows[i] = Instantiate<ChallengeDuelRow>(challengeDuelRowPrefab, challengeDuelRowLayout.transform);
    }
  }

  /// <summary>
  /// Refreshes the rows given the cached player list and the filter
  /// </summary>
  void RefreshRows()
  {
    // Matching players fill rows in list order until challengeDuelRowCount is reached. Further
    // matches aren't shown.
    int rowsActive = 0;

    // Check which rows should be active
    for(int ply = 0; ply < cachedPlayerList.Length && rowsActive < challengeDuelRowCount; ply++)
    {
      // With an empty filter no player is shown. Otherwise NickName must contain the filter text
      // under OrdinalIgnoreCase.
      if (!String.IsNullOrEmpty(filterInputField.text) && cachedPlayerList[ply].NickName.Contains(filterInputField.text, StringComparison.OrdinalIgnoreCase))
      {
        // Show the row
        this.challengeDuelRows[rowsActive].gameObject.SetActive(true);
        this.challengeDuelRows[rowsActive].Player = cachedPlayerList[ply];

        rowsActive++;
      }    
    }
    
    // Hide any additional rows
    for (int row = rowsActive; row < challengeDuelRowCount; row++)
    {
      this.challengeDuelRows[row].gameObject.SetActive(false);
    }

    if (noPlayersFoundMessage != null)
    {
      // The message shows whenever no row is active, which includes an empty filter.
      this.noPlayersFoundMessage.gameObject.SetActive(rowsActive == 0);
    }
  }

  /// <summary>
  /// Hide the challenge duel rows
  /// </summary>
  void HideAllRows()
  {
    for (int i = 0; i < challengeDuelRowCount; i++)
    {
      this.challengeDuelRows[i].gameObject.SetActive(false);
    }
  }

  private void OnBackButtonClick()
  {
    Close();
  }

  private void OnFilterInputFieldValueChanged(string filter)
  {
    RefreshRows();
  }

  /// <summary>
  /// Fires when the ChallengeDuelController starts a challenge
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="recipient"></param>
  private void OnChallengeStarted(PhotonPlayer sender, PhotonPlayer recipient)
  {
    // The menu closes whether the local player sent or received the challenge.
    Close();
  }

  /// <summary>
  /// Fires when the ChallengeDuelController lobby player list is changed
  /// </summary>
  /// <param name="playerList"></param>
  void OnPlayerListRefreshed(PhotonPlayer[] playerList)
  {
    // The controller passes otherPlayers, so the local player never appears in the list.
    this.cachedPlayerList = playerList;
    RefreshRows();
  }
}
