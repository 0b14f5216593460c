/*
 * Shows one reward item from a chest. Init takes a card object from the pool, places it under
 * cgoParent with a zeroed local transform, and sets it up as either a 3D card or a UI card, with
 * an "x N" amount label and an optional glow. The string overload first restores children hidden
 * by DisableChildren. With no card id, it only writes the bare amount. RemoveCard discards
 * whichever card view was set.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ChestItemController : MonoBehaviour 
{
	public GameObject glow;
	public GameObject cgoPrefab;
	public Transform cgoParent;
	public Text uiText;
	public TextBouncer tmText;
	
	public AnimEventController glowAnim;
	
	protected CardGOController cgo;
	protected CotSUICard uiCard;
	
	protected GameObject[] disabledObjs;
	
	/// <summary>
	/// GetComponentsInChildren includes this object itself, so it is switched off too. Only objects
	/// that were active get recorded, so EnableDisabled restores exactly those. When nothing was
	/// active, the earlier record is left as it was.
	/// </summary>
	public void DisableChildren()
	{
		Transform[] allTf = gameObject.GetComponentsInChildren<Transform>();
		List<GameObject> disableds = new List<GameObject>();
		
		foreach(Transform tf in allTf)
		{
			if(tf.gameObject.activeSelf)
			{
				disableds.Add(tf.gameObject);
				tf.gameObject.SetActive(false);
			}
		}
		
		if(disableds.Count > 0)
			disabledObjs = disableds.ToArray();
	}
	
	public void EnableDisabled()
	{
		if(disabledObjs == null)
			return;
		
		foreach(GameObject gameObj in disabledObjs)
		{
			if(gameObj != null)
				gameObj.SetActive(true);
		}
		
		disabledObjs = null;
	}
	
	public CotSUICard GetUICard()
	{
		return uiCard;
	}
	
	public void Init(int amount, CardBase card, bool doGlow = true)
	{
		GameObject newObj = ObjectPooling.S_GetObjFromPool(cgoPrefab, false);
		newObj.transform.SetParent(cgoParent);
		
		Transform tf = newObj.transform;
		Vector3 zeroPos = Vector3.zero;
		newObj.transform.localEulerAngles = zeroPos;
		tf.localPosition = zeroPos;
		newObj.transform.localScale = Vector3.one;
		
		cgo = newObj.GetComponent<CardGOController>();
		
		// A pooled prefab with a CardGOController is used as a 3D card. The UI card component is
		// only looked for when that is absent.
		if(cgo != null)
		{
			cgo.Init(card);
		}
		else
		{
			uiCard = newObj.GetComponent<CotSUICard>();
			
			if(uiCard != null)
			{
				uiCard.Init(card);
			}
		}
		
		if(uiText != null)
		{
			// An amount of 1 or less shows no label: 3 gives "x 3", while 1 gives an empty string.
			if(amount > 1)
			{
				uiText.text = "x " + amount;
			}
			else
			{
				uiText.text = string.Empty;
			}
		}
		
		if(tmText != null)
		{
			if(amount > 1)
			{
				tmText.text = "x " + amount;
			}
			else
			{
				tmText.text = string.Empty;
			}
		}
		
		if(glow != null)
		{
			glow.SetActive(doGlow);
		}
	}
	
	public void Init(int amount, string cardId = "")
	{
		EnableDisabled();
		
		if(string.IsNullOrEmpty(cardId))
		{
			if(uiText != null)
			{
				uiText.text = amount.ToString();
			}

			if(tmText != null)
			{
				tmText.text = amount.ToString();
			}
			
			return;
		}
		
		CardBase card = CardDeck.GetCard(cardId);
		
		Init(amount, card);
	}
	
	public void RemoveCard()
	{
		if(uiCard != null)
		{
			uiCard.DiscardMe();
		}
		
		uiCard = null;
		
		if(cgo != null)
		{
			cgo.DiscardMe();
		}
		
		cgo = null;
	}
	
	void Start ()
	{
	
	}
	
	void Update () 
	{
	
	}
}
