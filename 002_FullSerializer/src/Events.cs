using UnityEngine.Events;

// * This unity event is invoked when a challenge is started
public class ChallengeStartedEvent : UnityEvent<PhotonPlayer, PhotonPlayer> { }

/// <summary>
/// Raised with the current list of players after a refresh.
/// </summary>
public class PlayerListRefreshedEvent : UnityEvent<PhotonPlayer[]> { }
