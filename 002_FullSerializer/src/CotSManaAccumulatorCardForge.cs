/*
 * Adds a one-shot mana milestone. SetManaMilestone sets a target, and after each base gathering
 * step the first time mana reaches that target, onManaMilestoneReached fires once until the
 * milestone is set again.
 */
using UnityEngine;

public class CotSManaAccumulatorCardForge : CotSManaAccumulator
{
	/// <summary>
	/// Starting as true keeps the milestone event from firing before a target is set.
	/// </summary>
	protected bool				mileStoneReached	= true;
	protected int				nextManaMilestone;
	protected GlobalConsts.DelegateVoid	onManaMilestoneReached;

#region Public Methods
	public void	SetManaMilestone( int val )
	{
		nextManaMilestone		= val;
		mileStoneReached		= false;
	}
	
	public void	AddManaMilestoneReachedDel( GlobalConsts.DelegateVoid del )
	{
		if(del == null)
			return;
			
		onManaMilestoneReached	+= del;
	}	
	
	/// <summary>
	/// This replaces every existing handler, and passing null clears them, unlike the Add method,
	/// which ignores null.
	/// </summary>
	public void	SetManaMilestoneReachedDel( GlobalConsts.DelegateVoid del )
	{
		onManaMilestoneReached	= del;
	}
#endregion


#region Protected Methods
	protected override void	UpdateGatherMana()
	{
		base.UpdateGatherMana();
		
		if(!mileStoneReached &&
			 currMana >= nextManaMilestone)
		{
			mileStoneReached		= true;
			
			if(onManaMilestoneReached != null)
				onManaMilestoneReached();
		}
	}
#endregion
}
