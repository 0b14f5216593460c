/*
 * Meter screen built on MMMeterBase's breath cycle. Start hooks the half-breath, finish and
 * countdown delegates. At each half breath a pooled projectile is fired from fbSource at fbTarget,
 * or the hit is handled at once when there is no prefab. Each impact shows the score earned so far
 * and drives the card animations. ShowScreen clears the per-session counters and adds
 * UpdateBIText, which previews the score the next fireball will add.
 */
using UnityEngine;
using UnityEngine.UI;

public class CFIMagicMeter : MMMeterBase 
{
	public BreathIndicator breathIndicator;
	public Text scoreText;
	public Text coundown;
	public Text fireballTxt;
	public TargetFollower fireballTxtFollower = null;
	public Transform fbTarget = null;
	public Transform fbSource;
	
	public TextMesh scoreTextMesh;
	public TextMesh biTextMesh;
	
	public GameObject projectilePrefab;
	
	public AnimEventController cardAnim;
	public AnimController cardAnimCon;
	public AnimController biGLow;
	
	protected float bufferScore = 0f;
	protected int breathCountFB = 0;
	protected float prevFireballScore = 0f;
	
	public override void ShowScreen (int breathNum = -1)
	{
		base.ShowScreen(breathNum);
		
		if(breathIndicator != null)
			breathIndicator.ResetAnim();
		
		bufferScore = 0;
		breathCountFB = 0;
		prevFireballScore = 0;
		otherUpdates += UpdateBIText;
	}
	
	void Start () 
	{
		onHalfBreath += OnHalfBreath;
		onFinishBreathDels += OnDoneCast;
		updateCountdownDels += CountdownDel;
		
	}
	
	protected void OnHalfBreath()
	{
		breathCountFB += 1;
		
		if(projectilePrefab == null)
			OnFireballHit();
		else
		{
			ShootFB();
		}
	}
	
	public void ShootFB()
	{
		ProjectileController projectile;
		
		GameObject bulletObj = ObjectPooling.S_GetObjFromPool(projectilePrefab, false);
		projectile = bulletObj.GetComponent<ProjectileController>();
		bulletObj.transform.position = fbSource.position;
		
		// If the pooled object has no ProjectileController, the impact is handled immediately so
		// the score still shows.
		if(projectile == null)
		{
			OnFireballHit();
			return;
		}
		
		projectile.Reset();
		projectile.AddOnImpact(OnFireballHit);
		projectile.Init(fbTarget, new Vector3( Random.Range(-1f, 1f), 1, Random.Range(-1f, -0.5f)));
		
		// Each shot halves the glow's current position.
		if(biGLow != null)
			biGLow.SetCurrPos(biGLow.currPos * 0.5f, false);
		
		if(fireballTxt != null && biTextMesh != null)
			fireballTxt.text = biTextMesh.text;
		
		if(fireballTxtFollower != null)
		{
			// The score label rides along with the projectile until OnFireballHit hides it.
			fireballTxtFollower.target = bulletObj;
			fireballTxtFollower.gameObject.SetActive(true);
		}
		
		// Cumulative share of the score for the breaths fired so far, rounded to one decimal. For
		// example, score 6, breathNum 4 and breathCountFB 1 give 1.5.
		float thisScore = (float)(score * breathCountFB) / breathNum * 10f;
		thisScore = Mathf.RoundToInt(thisScore) / 10f;
		prevFireballScore = thisScore;
	}
	
	protected void UpdateBIText()
	{
		if(biTextMesh == null)
			return;
		
		if(!biTextMesh.gameObject.activeSelf)
			biTextMesh.gameObject.SetActive(true);
		
		if(breathCount < 1)
		{
			if(!string.IsNullOrEmpty(biTextMesh.text))
				biTextMesh.text = string.Empty;
			return;
		}
		
		// Share after one more breath minus what has already been fired. With the same numbers,
		// 3.0 − 1.5 shows 1.5.
		float showScore = score * (breathCountFB + 1f) / breathNum * 10f;
		showScore = Mathf.RoundToInt(showScore) / 10f;
		showScore -= prevFireballScore;
		
		biTextMesh.text = string.Format("{0:N1}", showScore);
	}
	
	protected void OnFireballHit()
	{
		Debug.Log("SCORE " + score + " " + breathCount);
		
		// Shows the cumulative rounded score from the last shot, not a per-fireball increment.
		float displayScore = prevFireballScore;
		string showScoreStr = string.Format("{0:N1}", displayScore);
		
		if(scoreText != null)
			scoreText.text = showScoreStr;
		if(scoreTextMesh != null)
			scoreTextMesh.text = "+" + showScoreStr;
		
		if(cardAnim != null)
			cardAnim.TriggerStart();
		
		if(cardAnimCon != null)
		{
			cardAnimCon.SetPlaying(true);
			// The card animation target is the score scaled down by hrvMultiplier.
			cardAnimCon.SetTarget( displayScore / hrvMultiplier );
		}
		if(fireballTxtFollower != null)
			fireballTxtFollower.gameObject.SetActive(false);
	}
	
	protected void CountdownDel()
	{
		if(timer > 0)
		{
			if(coundown != null)
				coundown.text = Mathf.CeilToInt(timer).ToString();
		}
		else
		{	
			if(coundown != null)
				coundown.text = string.Empty;
			// When the countdown runs out, the breath indicator starts its first breath.
			if(breathIndicator != null)
				breathIndicator.StartBreath( timePerBreath );
		}
	}
	
	protected void OnDoneCast()
	{
		// The final score is shown unrounded, unlike the one-decimal per-fireball text.
		string scoreStr = score.ToString();
		
		if(scoreText != null)
			scoreText.text = scoreStr;
		if(scoreTextMesh != null)
			scoreTextMesh.text = "+" + scoreStr;
		
		if(cardAnim != null)
			cardAnim.TriggerStart();
		
		if(cardAnimCon != null)
		{
			cardAnimCon.SetPlaying(true);
			cardAnimCon.SetTarget( score / hrvMultiplier );
		}
		
		if(breathIndicator != null)
			breathIndicator.gameObject.SetActive(false);
	}
}
