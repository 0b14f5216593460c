using UnityEngine;

/// <summary>
/// Enables its canvas groups only while the panel is scrolled in.
/// </summary>
public class CotSSettingsPanel : LevelSelectPanel
{
	public CanvasGroup[] canvasGroups;

	public bool checkInteractable;

	protected bool currCanInput = true;

	public override void ScrolledIn()
	{
		base.ScrolledIn();
		if (canvasGroups != null)
		{
			CanvasGroup[] array = canvasGroups;
			foreach (CanvasGroup canvasGroup in array)
			{
				canvasGroup.interactable = true;
			}
		}
		currCanInput = true;
	}

	public override void ScrolledOut()
	{
		base.ScrolledOut();
		if (canvasGroups != null)
		{
			CanvasGroup[] array = canvasGroups;
			foreach (CanvasGroup canvasGroup in array)
			{
				canvasGroup.interactable = false;
			}
		}
		currCanInput = false;
	}

	private void Start()
	{
	}

	/// <summary>
	/// While shown with checkInteractable set, this follows global input locks, such as the season
	/// screen's chest flows, and re-syncs only when the state changes.
	/// </summary>
	private void Update()
	{
		if (checkInteractable && base.isIn && LevelSelectController.CanInput() != currCanInput)
		{
			currCanInput = LevelSelectController.CanInput();
			if (canvasGroups != null)
			{
				CanvasGroup[] array = canvasGroups;
				foreach (CanvasGroup canvasGroup in array)
				{
					canvasGroup.interactable = currCanInput;
				}
			}
		}
	}
}
