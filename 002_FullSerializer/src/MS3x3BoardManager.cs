/*
 * Declares two static fields and no code that uses them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MS3x3BoardManager : MonoBehaviour {
	protected static MS3x3BoardManager boardManager;
	protected static List<CardGOController> targettingListTemp;
	
	
}
