/*
 * A settings panel whose canvas groups are interactable only while it is scrolled in; with
 * checkInteractable set, it also follows level-select input changes.
 */
using UnityEngine;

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
			foreach (CanvasGroup canvasGroup in canvasGroups)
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
			foreach (CanvasGroup canvasGroup in canvasGroups)
			{
				canvasGroup.interactable = false;
			}
		}
		currCanInput = false;
	}

	private void Start()
	{
	}

	private void Update()
	{
		// Acts only when the input state has changed since the last pass, so interactable is not
		// rewritten every frame.
		if (checkInteractable && base.isIn && LevelSelectController.CanInput() != currCanInput)
		{
			currCanInput = LevelSelectController.CanInput();
			if (canvasGroups != null)
			{
				foreach (CanvasGroup canvasGroup in canvasGroups)
				{
					canvasGroup.interactable = currCanInput;
				}
			}
		}
	}
}
