/*
 * Holds the start permission and win callback that the tutorial controller sets.
 */
using UnityEngine;

public class MSTutorialGameController : MonoBehaviour
{
	public bool canStartGame;
	
	public GlobalConsts.DelegateVoid onWinGame;
	
	public string winCard = string.Empty;
		
}
