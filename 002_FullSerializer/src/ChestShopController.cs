/*
 * Runs a three-slot chest shop. Awake publishes this instance and its texture table through static
 * fields, so the static lookups can find chest art by id. Start fills the slots from cached or
 * random sale chests. A tap goes through TryBuyChest, which takes the gold locally, starts
 * animations and sends the purchase through DataLogging. TryBuyCallback then either refunds and
 * fails, or refills the bought slot and runs the open-chest flow, which finishes in OnDoneBuy. The
 * buying flag blocks further taps until OnDoneBuy or DoFailBuy clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestShopController : MonoBehaviour 
{
	/// <summary>
	/// Current instance, set in Awake and cleared in OnDestroy. While it is null, the static
	/// helpers return null or do nothing.
	/// </summary>
	protected static ChestShopController csc;
	
	[System.Serializable]
	public class ChestTextures
	{
		public string id;
		public Texture texture;
		public Sprite sprite;
		public Texture textureOutline;
		public Texture textureGlow;
		public Texture textureCover;
	}
	
	/// <summary>
	/// Texture table from the last Awake. OnDestroy does not clear it, so lookups still resolve
	/// after the shop is gone.
	/// </summary>
	public static ChestTextures[] s_chestTextures;

	public TextNumberRunner goldText;	
	public TextBouncer goldText2;	
	public Text[] placeholderChests;
	public OpenChestFlow openChestFlow;

	public GameObject[] boxGOs;
	public MeshRenderer[] boxes;
	public TextBouncer[] prices;
	public TextBouncer[] chestName;
	
	public ChestTextures[] chestTextures;
	
	public AnimatorTriggerer notapAnim;
	public AnimatorTriggerer shopAnim;
	public AnimEventController coinAnim;
	public AnimEventController[] chestTapAnim;
	
	public SoundObject tapSound;
	public SoundObject tapSoundFail;
	
	/// <summary>
	/// Static, so the offered chests persist across shop instances. Start reuses them when at least
	/// three are cached.
	/// </summary>
	protected static CotSChestData[] chestsData;
	
	protected bool buying;
	protected bool doUpdate;
	/// <summary>
	/// Slot index of the purchase in progress, or -1 when there is none.
	/// </summary>
	protected int buyingType = -1;
	protected bool waitingCB;
	protected CotSChestData buyingChest;
	protected GameObject boxToHide;

	/// <summary>
	/// Prefers the static table and only falls back to the live instance's array when the static
	/// one is null. Returns the first entry with a matching id, or null.
	/// </summary>
	public static ChestTextures GetOpeningChestTextures(string id)
	{
		ChestTextures[] texturesArr = s_chestTextures;
	
		if(texturesArr == null)
		{
			if(csc == null || csc.chestTextures == null)
				return null;
			
			texturesArr = csc.chestTextures;
		}
	
		foreach(ChestTextures textures in texturesArr)
		{
			if(textures.id == id)
			{
				return textures;
			}
		}
		
		return null;
	}
	
	public static Texture GetChestOutlineGlow(string id)
	{
		ChestTextures[] texturesArr = s_chestTextures;
	
		if(texturesArr == null)
		{
			if(csc == null || csc.chestTextures == null)
				return null;
			
			texturesArr = csc.chestTextures;
		}
		
		foreach(ChestTextures textures in texturesArr)
		{
			if(textures.id == id)
			{
				return textures.textureOutline;
			}
		}
		
		return null;
	}
	
	public static Sprite GetChestSprite(string id)
	{
		ChestTextures[] texturesArr = s_chestTextures;
	
		if(texturesArr == null)
		{
			if(csc == null || csc.chestTextures == null)
				return null;
			
			texturesArr = csc.chestTextures;
		}
		
		foreach(ChestTextures textures in texturesArr)
		{
			if(textures.id == id)
			{
				return textures.sprite;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// The int is a server id. It is mapped to chest data first, and that chest's chestId is then
	/// matched against the table.
	/// </summary>
	public static Sprite GetChestSprite(int id)
	{
		ChestTextures[] texturesArr = s_chestTextures;
	
		if(texturesArr == null)
		{
			if(csc == null || csc.chestTextures == null)
				return null;
			
			texturesArr = csc.chestTextures;
		}
		
		CotSChestData chestData = CotSChestData.GetChestFromServerId(id);
		
		if(chestData == null)
			return null;
		
		foreach(ChestTextures textures in texturesArr)
		{
			if(textures.id == chestData.chestId)
			{
				return textures.sprite;
			}
		}
		
		return null;
	}
	
	public static Texture GetChestTexture(string id)
	{
		ChestTextures[] texturesArr = s_chestTextures;
	
		if(texturesArr == null)
		{
			if(csc == null || csc.chestTextures == null)
				return null;
			
			texturesArr = csc.chestTextures;
		}
		
		foreach(ChestTextures textures in texturesArr)
		{
			if(textures.id == id)
			{
				return textures.texture;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Runs the open-chest flow on one random chest, without charging gold or sending anything
	/// through DataLogging.
	/// </summary>
	public void TestOpenChestFlow()
	{
		CotSChestData chestData = CotSChestData.GetRandomSaleChests(1)[0];
		
		chestData.RollRewards();
		
		if(openChestFlow != null)
		{
			openChestFlow.StartChestFlow(chestData, OnDoneBuy);
			
			LevelSelectController.ShowContextMenu(false);
			LevelSelectController.SetCanInput(false);
			LevelSelectController.LockScrolling(true);
		}
	}
	
	public static void UpdateGold()
	{
		if(csc == null)
			return;
		
		csc.UpdateTexts();
	}
	
	/// <summary>
	/// Taps are ignored while a purchase is pending or when the slot holds no chest.
	/// </summary>
	public void OnTapBuyLeft()
	{
		if(buying)
			return;
		
		if(chestsData[0] == null)
			return;
		
		TryBuyChest(0);
	}
	
	public void OnTapBuyMid()
	{
		if(buying)
			return;
		
		if(chestsData[1] == null)
			return;
		
		TryBuyChest(1);
	}
	
	public void OnTapBuyRight()
	{
		if(buying)
			return;
		
		if(chestsData[2] == null)
			return;
		
		TryBuyChest(2);
	}
	
	public void TryBuyChest(int idx)
	{
		if(!LevelSelectController.CanInput())
			return;
		
		// The flags are set before the gold check because DoFailBuy reads buyingType and then
		// resets them.
		buying = true;
		buyingType = idx;
		
		waitingCB = true;
		
		if(boxGOs != null && boxGOs.Length > idx)
		{
			boxToHide = boxGOs[idx];
		}
		
		// Gold is deducted before the server answers. TryBuyCallback adds it back when the reply
		// is null.
		if(PlayerMetaData.GetPlayerGold() < chestsData[buyingType].cost)
		{
			DoFailBuy();
			SoundManager.PlayAudio(tapSoundFail, false);
		}
		else
		{
			LevelSelectController.ShowContextMenu(false);
			LevelSelectController.SetCanInput(false);
			LevelSelectController.LockScrolling(true);
			
			PlayerMetaData.AddPlayerGold(-chestsData[buyingType].cost);
			
			DataLogging.S_TryBuyChest(chestsData[buyingType].chestServerId,
				new DataLogging.DelegateChestData(TryBuyCallback));
	
			if(coinAnim != null)
			{
				// "Left" also covers any index outside 0 to 2.
				string animStr = "Left";
				switch(idx)
				{
					case 0:
						animStr = "Left";
						break;
					case 1:
						animStr = "Mid";
						break;
					case 2:
						animStr = "Right";
						break;
				}
				
				coinAnim.TriggerStr(animStr);
			}
			
			if(chestTapAnim != null && idx >= 0 && idx < chestTapAnim.Length && chestTapAnim[idx] != null)
			{
				chestTapAnim[idx].TriggerStart();
			}
			
			SoundManager.PlayAudio(tapSound, false);
		}
	}
	
	/// <summary>
	/// Shared ending for failed buys, for callbacks without an open-chest flow, and for the flow's
	/// own completion. It shows again the box hidden by the tap animation.
	/// </summary>
	public void OnDoneBuy()
	{
		buying = false;
		
		LevelSelectController.ShowContextMenu(true);
		LevelSelectController.SetCanInput(true);
		LevelSelectController.LockScrolling(false);
		
		UpdateGold();
		
		if(shopAnim != null)
		{
			shopAnim.BoolPlayTrue();
		}
		
		if(boxToHide != null)
		{
			boxToHide.SetActive(true);
		}
		
		boxToHide = null;
	}
	
	/// <summary>
	/// Without force, it only marks the gold text as dirty. Update then calls it with force on the
	/// next frame, so several calls in one frame cause a single refresh.
	/// </summary>
	public void UpdateTexts(bool force = false)
	{
		if(!force)
		{
			doUpdate = true;
			return;
		}
		
		doUpdate = false;
		
		if(goldText != null)
		{
			goldText.RunTo(PlayerMetaData.GetPlayerGold(), true);
		}
		
		if(goldText2 != null)
		{
			goldText2.text = PlayerMetaData.GetPlayerGold().ToString();
		}
	}
	
	void OnDestroy()
	{
		csc = null;
	}
	
	void Awake()
	{
		s_chestTextures = chestTextures;
		
		csc = this;
	}

	void Start ()
	{
		// Fewer than three cached chests means a fresh random set, because SetupChests reads one
		// chest per box.
		if(chestsData == null || chestsData.Length < 3)
		{
			SetupChests(CotSChestData.GetRandomSaleChests(3));
		}
		else
		{
			SetupChests(chestsData);
		}
		
		UpdateTexts();
		
		if(chestTapAnim != null)
		{
			for(int i = 0; i < chestTapAnim.Length; ++i)
			{
				if(chestTapAnim[i] != null)
				{
					// When a chest's tap animation ends, OnTapGlowAnim hides the box being bought.
					chestTapAnim[i].AddOnEndCB(OnTapGlowAnim);
				}
			}
		}
	}
	
	void Update () 
	{
		if(doUpdate)
		{
			UpdateTexts(true);
		}
	}
	
	protected void DoFailBuy()
	{
		if(notapAnim != null && boxes != null)
		{
			notapAnim.TriggerStart();
			// Places the refusal animation on the tapped box, reading buyingType before it is
			// reset below.
			notapAnim.transform.position = 
				boxes[buyingType].transform.position;
		}
		
		buying = false;
		buyingType = -1;
		
		OnDoneBuy();
	}
	
	protected void TryBuyCallback(CotSChestData val)
	{
		if(Debug.isDebugBuild)
			Debug.Log("TRYBUYCALLBACK " + val);
	
		waitingCB = false;
		
		// buyingType still holds the slot here, because it is only reset after this branch.
		if(val == null)
		{
			//did not work for some reason...
			//add the gold back
			PlayerMetaData.AddPlayerGold(chestsData[buyingType].cost);
		
			DoFailBuy();
			
			return;
		}

		// The slot index is copied before buyingType is reset. The bought slot is refilled with a
		// new random chest before the opening flow starts, so a replacement is on show when the
		// flow returns.
		int idx = buyingType;
		CotSChestData cData = val;
		
		UpdateGold();
		
		chestsData[idx] = CotSChestData.GetRandomSaleChests(1)[0];
		SetupChests(chestsData);
		
		buying = false;
		buyingType = -1;
		
		if(openChestFlow != null)
		{
			openChestFlow.StartChestFlow(cData, OnDoneBuy, idx);
			
			LevelSelectController.ShowContextMenu(false);
			LevelSelectController.SetCanInput(false);
			LevelSelectController.LockScrolling(true);
			
			if(shopAnim != null)
			{
				shopAnim.BoolPlayFalse();
			}
		}
		else
		{
			OnDoneBuy();
		}
	}
	
	/// <summary>
	/// Stores the array as the shared chest list and writes each box's texture, price and names.
	/// The chests, prices and placeholderChests arrays must have at least as many entries as boxes,
	/// while chestName may be shorter.
	/// </summary>
	protected void SetupChests(CotSChestData[] chests)
	{
		chestsData = chests;
		
		if(boxes != null)
		{
			for(int i = 0; i < boxes.Length; ++i)
			{
				boxes[i].material.mainTexture = GetChestTexture(chests[i].chestId);

				prices[i].text = chests[i].cost.ToString();
				placeholderChests[i].text = chests[i].chestDispName;
				
				if(chestName != null && chestName.Length > i)
				{
					chestName[i].text = chests[i].chestDispName;
				}
			}
		}
	}
	
	protected void DoneAddGold(int result)
	{
		if(result == 0)
		{
		}
	}
	
	/// <summary>
	/// Hides the box of the chest being bought once its tap animation ends. OnDoneBuy shows it
	/// again.
	/// </summary>
	protected void OnTapGlowAnim(int param)
	{
		if(boxToHide != null)
		{
			boxToHide.SetActive(false);
		}
	}
}
