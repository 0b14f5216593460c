/*
 * Base behaviour for a main-menu panel. When LevelSelectController scrolls away from it or onto
 * it, it sets the animator bool named by animScrolledStr, plays an entry sound on the way in and
 * tracks isIn. The methods are virtual so subclasses can extend them.
 */
using UnityEngine;

public class LevelSelectPanel : MonoBehaviour
{
	public AnimatorTriggerer anim;
	public string animScrolledStr = "Play";
	
	public SoundObject soundIn;
	
	protected bool isIn = false;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public virtual void ScrolledIn()
	{
        if (this.anim != null)
            this.anim.BoolPlayTrue(this.animScrolledStr);

        this.isIn = true;
		
		if(this.soundIn != null)
			SoundManager.PlayAudio(this.soundIn);
	}
	
	public virtual void ScrolledOut()
	{
        if (this.anim != null)
            this.anim.BoolPlayFalse(this.animScrolledStr);
		
		this.isIn = false;
	}
}
