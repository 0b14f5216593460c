/*
 * Queues, runs and chains card animations for a card game board, then plays their visual results
 * once each one ends. Static entry points build pooled AnimClass records and push them into a
 * shared buffer on the one live manager instance. Update drains that buffer each frame: records
 * with no prerequisite start at once, and the others wait. When a record ends, OnDoneAnim applies
 * its damage, heal or discard display, releases the records chained after it, and cleans up its
 * group. It then starts the game-end sequence once the game has been flagged as ending and nothing
 * is pending.
 */
using UnityEngine;
using System.Collections.Generic;

public class CotSGameAnimManager : MonoBehaviour {
	/// <summary>
	/// Animator parameter names used on the cast-card effect objects: the bool tells the two sides'
	/// copies apart, and the int carries the cast's target position.
	/// </summary>
	protected const string anim_isAI = "IsAI"; //bool
	protected const string anim_val = "Val"; //int
	/// <summary>
	/// The single live manager, set in Awake; each static entry point does nothing, or returns
	/// null, while it is unset.
	/// </summary>
	protected static CotSGameAnimManager s_animResolver;
	public Transform animParent;
	public GameObject cardCastAnimPrefab;
	/// <summary>
	/// Records that have started and have not yet reached OnDoneAnim; game end waits until this
	/// list is empty.
	/// </summary>
	protected List<AnimClass> currRunningAnims;
	protected List<AnimClass> currWaitingAnims;
	/// <summary>
	/// New records land here and are drained on the next Update.
	/// </summary>
	protected List<AnimClass> animBuffer;
	protected List<AnimGroup> animGroups;
	/// <summary>
	/// One ready cast-card effect object per side; a cast takes it and leaves the field null until
	/// CheckReInitCastCardAnim refills it from the pool.
	/// </summary>
	protected CotSCastCardAnim p1CastCardAnim;
	protected CotSCastCardAnim p2CastCardAnim;
	/// <summary>
	/// Holds one entry per registration, so a card can appear several times; its stack token is
	/// only checked for destruction after its last entry is removed.
	/// </summary>
	protected List<CardBase> animatingCards;
	protected bool doGameEnd;

	public static void AddAnimGroup(AnimGroup ag) {
		if (s_animResolver == null) { return; }
		if (s_animResolver.animGroups == null) {
			s_animResolver.animGroups = new List<AnimGroup>();
		}
		s_animResolver.animGroups.Add(ag);
	}

	public static Transform GetAnimParent() {
		if (s_animResolver == null) { return null; }
		return s_animResolver.animParent;
	}

	/// <summary>
	/// Flags the game as ending and starts the end sequence at once if nothing is running or
	/// buffered; otherwise ProcessAnimBuffer or OnDoneAnim starts it later.
	/// </summary>
	public static void SetDoGameEnd(bool val=true) {
		if (s_animResolver == null) { return; }
		s_animResolver.doGameEnd = val;
		if(s_animResolver.currRunningAnims == null || s_animResolver.currRunningAnims.Count == 0) {
			bool doIt = true;
			//may have to wait for buffer too
			if(s_animResolver.animBuffer != null && s_animResolver.animBuffer.Count > 0) {
				doIt = false;
			}
			if(s_animResolver.currRunningAnims != null && s_animResolver.currRunningAnims.Count > 0) {
				doIt = false;
			}
			if(doIt) {
				CotSGameController.S_DoGameEndAnim();
			}
		}
		if (Debug.isDebugBuild) { Debug.Log("s_animResolver.currRunningAnims.Count " + (s_animResolver.currRunningAnims == null ? 0 : s_animResolver.currRunningAnims.Count)); }
	}

	/// <summary>
	/// Makes next wait for before: next is parked in currWaitingAnims when drained and is only
	/// re-buffered by OnDoneAnim when before ends.
	/// </summary>
	public static void AddNextAnimClass(AnimClass before, AnimClass next) {
		if(before == null || next == null) { return; }
		if (before.next == null) {
			before.next = new List<AnimClass>();
		}
		before.next.Add(next);
		next.hasPrereq = true;
	}

	/// <summary>
	/// A fresh or pooled record always has a null target, so only the source card is registered as
	/// animating.
	/// </summary>
	public static AnimClass S_CardIntoStackAnim(CardBase card,GlobalConsts.DelegateInt doAnim = null) {
		if (s_animResolver == null) { return null; }
		AnimClass ac = AnimClass.GetInstance();
		ac.animType = AnimClass.ANIMTYPE.MOVETOSTACK;
		ac.source = card;
		ac.doAnim = doAnim;

		s_animResolver.animBuffer.Add(ac);
		if(s_animResolver.animatingCards == null) {
			s_animResolver.animatingCards = new List<CardBase>();
		}
		if(ac.source != null) {
			s_animResolver.animatingCards.Add(ac.source);
		}
		if (ac.target != null) {
			s_animResolver.animatingCards.Add(ac.target);
		}
		return ac;
	}

	/// <summary>
	/// Resolves the target card to its board position through the position overload, then attaches
	/// the target card and its game object and registers both cards as animating.
	/// </summary>
	public static AnimClass S_CardEffectAnim(CardBase card, CardBase target, GameObject particlePrefab, AnimClass.ANIMTYPE animType, string val = "", int valInt = 0, GlobalConsts.DelegateInt doAnim = null,string sound="", float flags=0) {
		if (s_animResolver == null) { return null; }
		AnimClass ac = S_CardEffectAnim(card, CotSGameState.S_GetCardPos(target), particlePrefab, animType, val, valInt, doAnim, sound,flags);
		if (ac != null) {
			ac.target = target;
			ac.targetCGO = target.GetCardGO();
		}
		if (s_animResolver.animatingCards == null) {
			s_animResolver.animatingCards = new List<CardBase>();
		}
		if (ac.source != null) {
			s_animResolver.animatingCards.Add(ac.source);
		}
		if (ac.target != null) {
			s_animResolver.animatingCards.Add(ac.target);
		}
		return ac;
	}
	/// <summary>
	/// Unlike the card overload, this one registers no cards in animatingCards.
	/// </summary>
	public static AnimClass S_CardEffectAnim(CardBase card, int targetPos, GameObject particlePrefab, AnimClass.ANIMTYPE animType, string val = "", int valInt = 0, GlobalConsts.DelegateInt doAnim = null,string sound="", float flags=0) {
		if (s_animResolver == null) { return null; }
		AnimClass ac = AnimClass.GetInstance();
		ac.animType = animType;
		ac.source = card;
		ac.targetPos = targetPos;
		ac.particlePrefab = particlePrefab;
		ac.valInt = valInt;
		ac.doAnim = doAnim;
		ac.val = val;
		ac.activeSound = sound;
		ac.flags = flags;
		s_animResolver.animBuffer.Add(ac);
		return ac;
	}

	/// <summary>
	/// With no target, or when the card moves to its owner's avatar, the cast goes to fixed
	/// position 10 for the main player's card and 20 otherwise, always discards, and registers no
	/// animating cards.
	/// </summary>
	public static AnimClass S_CastCard(CardBase card,CardBase target,bool discardOnCast = true) {
		if (s_animResolver == null) { return null; }
		if(target == null) {
			return S_CastCard(card, 10,true);
		}
		if (card.CastCardMoveToAva()) {
			if(card.GetOwner().isMainPlayer) {
				return S_CastCard(card, 10,true);
			}
			return S_CastCard(card, 20,true);
		}
		AnimClass ac = S_CastCard(card, CotSGameState.S_GetCardPos(target),discardOnCast);
		if (ac != null) {
			ac.target = target;
			ac.targetCGO = target.GetCardGO();
		}
		if (s_animResolver.animatingCards == null) {
			s_animResolver.animatingCards = new List<CardBase>();
		}
		if (ac.source != null) {
			s_animResolver.animatingCards.Add(ac.source);
		}
		if (ac.target != null) {
			s_animResolver.animatingCards.Add(ac.target);
		}
		return ac;
	}
	public static AnimClass S_CastCard(CardBase card, int targetPos,bool discardOnCast = true) {
		if (s_animResolver == null) { return null; }
		AnimClass ac = AnimClass.GetInstance();
		ac.animType = AnimClass.ANIMTYPE.CASTING;
		ac.source = card;
		ac.targetPos = targetPos;
		s_animResolver.animBuffer.Add(ac);
		ac.discardOnCast = discardOnCast;
		return ac;
	}

	/// <summary>
	/// Clears the static only if it still points here, so a newer manager is not unset by an older
	/// one being destroyed.
	/// </summary>
	void OnDestroy() {
		if (s_animResolver == this) {
			s_animResolver = null;
		}
	}
	void Awake() {
		// Any previous instance is simply replaced; the lists are created here because the static
		// entry points add to animBuffer without a null check.
		s_animResolver = this;
		animBuffer = new List<AnimClass>();
		animGroups = new List<AnimGroup>();
		animatingCards = new List<CardBase>();
	}

	void Start() {
		// Prepares both sides' cast effect objects before the first cast needs them.
		CheckReInitCastCardAnim();
	}

	void Update() {
		ProcessAnimBuffer();
	}

	protected void ProcessAnimBuffer() {
		if(animBuffer == null || animBuffer.Count == 0) { return; }
		// Snapshotting and clearing first means records added while starting (for example chained
		// records released by an animation that ends in the same call) go into the emptied buffer
		// and start on the next frame.
		AnimClass[] animArr = animBuffer.ToArray();
		animBuffer.Clear();
		foreach(AnimClass ac in animArr) {
			if (ac.started) { continue; }
			// Records with a prerequisite are parked; OnDoneAnim re-buffers them with hasPrereq
			// cleared, and this loop then starts them.
			if (!ac.hasPrereq) {
				StartAnim(ac);
			} else {
				if(currWaitingAnims == null) {
					currWaitingAnims = new List<AnimClass>();
				}
				currWaitingAnims.Add(ac);
			}
		}
		// Re-checks game end after draining, because SetDoGameEnd may have been deferred while
		// records were still buffered.
		if(doGameEnd) {
			bool doIt = true;
			if(animBuffer != null && animBuffer.Count > 0) {
				doIt = false;
			}
			if (currRunningAnims != null && currRunningAnims.Count > 0) {
				doIt = false;
			}
			if (doIt) {
				CotSGameController.S_DoGameEndAnim();
			}
		}
	}

	/// <summary>
	/// Runs the record's doAnim callback with valInt, then dispatches on type, then plays its
	/// sound, if it has one.
	/// </summary>
	protected void StartAnim(AnimClass ac) {
		if(ac.doAnim!=null) {
			ac.doAnim(ac.valInt);
		}
		switch (ac.animType) {
		case AnimClass.ANIMTYPE.CASTING:
			StartAnimCastCard(ac);
			break;
		case AnimClass.ANIMTYPE.PROJECTILEDAMAGE:
			StartAnimProjectile(ac);
			break;
		// Heal and on-target effects share the particle path; the heal amount is shown later in
		// OnDoneAnim.
		case AnimClass.ANIMTYPE.PROJECTILEHEAL:
			StartAnimApplyEffect(ac);
			break;
		case AnimClass.ANIMTYPE.EFFECTONTARGET:
			StartAnimApplyEffect(ac);
			break;
		case AnimClass.ANIMTYPE.MINIONATK:
			StartAnimMinionAtk(ac);
			break;
		case AnimClass.ANIMTYPE.MOVETOSTACK:
			StartAnimMoveToStack(ac);
			break;
		case AnimClass.ANIMTYPE.COUNTERATK:
			StartAnimCounterAtk(ac);
			break;
		}
		if (!string.IsNullOrEmpty(ac.activeSound)) {
			SoundManager.PlayAudio(ac.activeSound);
		}
	}

	/// <summary>
	/// Each start method adds the record to currRunningAnims and sets onDoneAnim before anything
	/// can end it, so OnAnimEnd always removes it again.
	/// </summary>
	protected void StartAnimCounterAtk(AnimClass ac) {
		if (currRunningAnims == null) {
			currRunningAnims = new List<AnimClass>();
		}
		currRunningAnims.Add(ac);
		ac.onDoneAnim = this.OnDoneAnim;
		if(ac.source == null) {
			Debug.LogError("ac.source is null!");
			ac.OnAnimEnd();
			return;
		}
		CardGOController cgoSrc = ac.source.GetCardGO();
		CardGOController cgoTar = ac.targetCGO;
		// The target card is cast to CardMinion for the attack animation, and the end callback is
		// handed on so the record finishes when the swing does.
		cgoSrc.DoAtkAnim((CardMinion)ac.target, ac.OnAnimEnd,ac.flags);
	}

	/// <summary>
	/// Finishes within this call: OnAnimEnd runs OnDoneAnim right away, so chained records are
	/// released during the same buffer drain.
	/// </summary>
	protected void StartAnimMoveToStack(AnimClass ac) {
		if (currRunningAnims == null) {
			currRunningAnims = new List<AnimClass>();
		}
		currRunningAnims.Add(ac);
		if(ac.doAnim != null) {
			ac.doAnim(0);
		}
		ac.onDoneAnim = this.OnDoneAnim;
		ac.OnAnimEnd();
	}

	protected void StartAnimApplyEffect(AnimClass ac) {
		if (currRunningAnims == null) {
			currRunningAnims = new List<AnimClass>();
		}
		currRunningAnims.Add(ac);
		ac.onDoneAnim = this.OnDoneAnim;
		if (ac.source == null) {
			Debug.LogError("ac.source is null! "+ ac.animType);
			ac.OnAnimEnd();
			return;
		}
		CardGOController cgoSrc = ac.source.GetCardGO();
		CardGOController cgoTar = ac.targetCGO;

		// Without a prefab, or without a ParticleExplosion on the pooled object, the record ends
		// at once instead of waiting on the particle.
		GameObject prefabToUse = ac.particlePrefab;
		if(prefabToUse != null) {
			GameObject obj = ObjectPooling.S_GetObjFromPool(prefabToUse);
			obj.transform.SetParent(animParent);
			if(cgoTar != null) {
				// The effect sits on the target's hit point, or at the world origin when the
				// record has no target object.
				obj.transform.position = cgoTar.GetHitPos().position;
			} else {
				obj.transform.position = Vector3.zero;
			}

			ParticleExplosion pe = obj.GetComponent<ParticleExplosion>();
			if (pe != null) {
				pe.SetText(ac.val);
				pe.onDone = ac.OnAnimEnd;
			} else {
				ac.OnAnimEnd();
			}
		} else {
			ac.OnAnimEnd();
		}
	}

	protected void StartAnimProjectile(AnimClass ac) {
		if(currRunningAnims == null) {
			currRunningAnims = new List<AnimClass>();
		}
		currRunningAnims.Add(ac);
		ac.onDoneAnim = this.OnDoneAnim;
		CardGOController cgoSrc = ac.source != null ? ac.source.GetCardGO() : null;
		CardGOController cgoTar = ac.targetCGO;
		// A projectile needs a target object to fly to; without one the record ends immediately.
		if(cgoTar == null) {
			ac.OnAnimEnd();
			return;
		}

		GameObject prefabToUse = ac.particlePrefab;
		if(prefabToUse != null) {
			GameObject obj = ObjectPooling.S_GetObjFromPool(prefabToUse);
			if(cgoSrc!=null) {
				obj.transform.position = cgoSrc.GetHitPos().position;
			}
			// Only the sign of z from the difference is used: a target further along z gives a
			// start direction of -0.5 z, otherwise +0.5 z. Then 1 to 1.5 is added on y and −3 to 3
			// on x, e.g. (2.1, 1.3, -0.5).
			Vector3 dir = cgoTar.GetHitPos().position - obj.transform.position;
			if(dir.z > 0) {
				dir = -Vector3.forward * 0.5f;
			} else {
				dir = Vector3.forward * 0.5f;
			}

			dir += Vector3.up * Random.Range(1f,1.5f);
			float amntX = Random.Range(-3f, 3f);
			dir.x = dir.x + amntX;

			ProjectileController pc = obj.GetComponent<ProjectileController>();
			if (pc != null) {
				pc.Reset();
				pc.Init(cgoTar.GetHitPos(),dir);
			}
			// The wrapper takes the record's end callback, so the record ends when the projectile
			// reaches its target.
			MSCardProjWrapper wrapper = new MSCardProjWrapper(pc, cgoTar, null, ac.OnAnimEnd);
			obj.transform.SetParent(animParent);
		} else {
			ac.OnAnimEnd();
		}
	}
	protected void StartAnimMinionAtk(AnimClass ac) {
		if (currRunningAnims == null) {
			currRunningAnims = new List<AnimClass>();
		}
		currRunningAnims.Add(ac);
		ac.onDoneAnim = this.OnDoneAnim;
		if(ac.source == null) {
			ac.OnAnimEnd();
			return;
		}
		CardGOController cgoSrc = ac.source.GetCardGO();
		CardGOController cgoTar = ac.targetCGO;

		// Only minion sources play an attack swing; any other card type ends the record at once.
		if(ac.source.GetCardType() != CardBase.CARDTYPE.MINION) {
			ac.OnAnimEnd();
			return;
		}
		cgoSrc.DoAtkAnim(ac.target, ac.OnAnimEnd, ac.flags);
	}

	protected void StartAnimCastCard(AnimClass ac) {
		if (currRunningAnims == null) {
			currRunningAnims = new List<AnimClass>();
		}
		currRunningAnims.Add(ac);
		CardBase sourceCB = ac.source;
		CardBase target = ac.target;
		CotSCastCardAnim castCardAnim;
		CardGOController cgo;

		// A source whose owner is not the main player, or has no owner, uses the second side's
		// effect object.
		if (sourceCB.GetOwner() != null && sourceCB.GetOwner().isMainPlayer) {
			castCardAnim = s_animResolver.p1CastCardAnim;
			s_animResolver.p1CastCardAnim = null;
		} else {
			castCardAnim = s_animResolver.p2CastCardAnim;
			s_animResolver.p2CastCardAnim = null;
		}
		// Refills the field just emptied so a following cast for the same side has an object; the
		// taken one goes back to the pool in OnDoneAnim through ac.at.
		CheckReInitCastCardAnim();
		AnimEventController aec = castCardAnim.GetComponent<AnimEventController>();
		ac.SetAnimEventController(aec);
		ac.onDoneAnim = this.OnDoneAnim;
		// The effect object's end events now end this record, and its int parameter receives the
		// target position before the animation is triggered.
		aec.SetIntParam(anim_val,ac.targetPos);
		aec.TriggerStart();
		if (ac.doAnim != null) {
			ac.doAnim(ac.valInt);
		}
		cgo = sourceCB.GetCardGO();
		TargetFollowerWaypointed tfwp;
		if (cgo != null) {
			// The cast card is parented under the effect's attach point, or animParent when it has
			// none, with unit scale and zero rotation, and its follower targets the same
			// transform.
			tfwp = cgo.GetComponent<TargetFollowerWaypointed>();
			if (tfwp != null) {
				tfwp.followRot = false;
				tfwp.ClearWaypoints();
				Transform attach = castCardAnim.attachTrans;
				if(attach == null) {
					attach = animParent;
				}
				tfwp.target = attach.gameObject;
				cgo.transform.SetParent(attach);
				cgo.transform.localScale = Vector3.one;
				cgo.transform.localEulerAngles = Vector3.zero;
				bool setScale = cgo.GetCardType() == CardBase.CARDTYPE.SPELL;
			}
		}
	}

	/// <summary>
	/// Only sides whose field is null get a new pooled object, so calling this after every cast
	/// refills at most the side just used.
	/// </summary>
	protected void CheckReInitCastCardAnim() {
		GameObject obj;
		if (cardCastAnimPrefab != null) {
			AnimEventController aec;
			if (p1CastCardAnim == null) {
				obj = ObjectPooling.S_GetObjFromPool(cardCastAnimPrefab);
				obj.transform.SetParent(animParent);
				// The chained assignment zeroes both local position and local rotation.
				obj.transform.localPosition = obj.transform.localEulerAngles = Vector3.zero;
				p1CastCardAnim = obj.GetComponent<CotSCastCardAnim>();
				aec = p1CastCardAnim.GetComponent<AnimEventController>();
				if(aec != null) {
					aec.SetBool(anim_isAI, false);
				}
			}
			if (p2CastCardAnim == null) {
				obj = ObjectPooling.S_GetObjFromPool(cardCastAnimPrefab);
				obj.transform.SetParent(animParent);
				obj.transform.localPosition = obj.transform.localEulerAngles = Vector3.zero;
				p2CastCardAnim = obj.GetComponent<CotSCastCardAnim>();
				aec = p2CastCardAnim.GetComponent<AnimEventController>();
				if (aec != null) {
					aec.SetBool(anim_isAI, true);
				}
			}
		}
	}

	/// <summary>
	/// Completion handler for every record; runs the visual results, releases chained records,
	/// cleans up, and rechecks game end.
	/// </summary>
	protected void OnDoneAnim(AnimClass ac) {
		if (ac == null) { return; }
		if (currRunningAnims != null) {
			currRunningAnims.Remove(ac);
		}
		// Cast records own a pooled effect object, which is returned here.
		if (ac.at != null) {
			ObjectPooling.S_ReturnObjToPool(ac.at.gameObject,false,true);
		}
		if(ac.next != null) {
			// Cleared prerequisites go back into the buffer and start on the next frame's drain.
			foreach(AnimClass acNext in ac.next) {
				if (acNext != null) {
					acNext.hasPrereq = false;
					animBuffer.Add(acNext);
				}
			}
		}
		switch (ac.animType) {
		case AnimClass.ANIMTYPE.CASTING:
			if (ac.source != null && ac.source.GetCardGO() != null) {
				if (ac.discardOnCast) {
					ac.source.GetCardGO().DiscardMe(false);
				}
			}
			break;
		case AnimClass.ANIMTYPE.PROJECTILEDAMAGE:
			if (ac.targetCGO != null) {
				GameObject[] dmgtokens = new GameObject[] { StatusFXDict.GetTokenDmgPrefab() };
				// The last digit of flags selects the damage token: flags 11 gives 11 % 10 = 1 and
				// uses the mercy token, while flags 12 gives 2 and uses the normal one.
				if(ac.flags%10 == 1) {
					dmgtokens[0] = StatusFXDict.GetTokenDmgMercyPrefab();
				}
				ac.targetCGO.DoDmgExplosion(ac.val, dmgtokens,ac.target.type == CardBase.CARDTYPE.SPELL);
				// The displayed defence drops by valInt, while val is the text shown in the
				// explosion.
				ac.targetCGO.AddDispDef(-ac.valInt, true);
			}
			break;
		case AnimClass.ANIMTYPE.PROJECTILEHEAL:
			if (ac.target != null) {
				ac.target.GetCardGO().AddDispDef(ac.valInt, true);
			}
			break;
		case AnimClass.ANIMTYPE.EFFECTONTARGET:
			break;
		case AnimClass.ANIMTYPE.MINIONATK:
			if (ac.targetCGO != null) {
				GameObject[] dmgtokens = new GameObject[] { StatusFXDict.GetTokenDmgPrefab() };
				if (ac.flags % 10 == 1) {
					dmgtokens[0] = StatusFXDict.GetTokenDmgMercyPrefab();
				}
				ac.targetCGO.DoDmgExplosion(ac.val, dmgtokens, ac.target.type == CardBase.CARDTYPE.SPELL);
				ac.targetCGO.AddDispDef(-ac.valInt, true);
			}
			// An attacking minion whose subtype is not 2 also loses 1 displayed defence.
			if (ac.source != null && ac.source.type == CardBase.CARDTYPE.MINION && ac.source.GetSubType() != 2 && ac.source.GetCardGO() != null) {
				ac.source.GetCardGO().AddDispDef(-1,false);
			}
			if(ac.target != null) {
				SoundManager.PlayAudio(ac.target.GetSoundGetHit());
			}
			break;
		case AnimClass.ANIMTYPE.COUNTERATK:
			if (ac.targetCGO != null) {
				GameObject[] dmgtokens = new GameObject[] { StatusFXDict.GetTokenDmgPrefab() };
				if (ac.flags % 10 == 1) {
					dmgtokens[0] = StatusFXDict.GetTokenDmgMercyPrefab();
				}
				ac.targetCGO.DoDmgExplosion(ac.val, dmgtokens, ac.target.type == CardBase.CARDTYPE.SPELL);
				ac.targetCGO.AddDispDef(-ac.valInt, true);
			}
			if (ac.target != null) {
				SoundManager.PlayAudio(ac.target.GetSoundGetHit());
			}
			break;
		}

		// Records without a group, or any record once the game is ending, are cleaned up alone;
		// grouped records wait until the whole group is done.
		if (ac.animGroup == null || this.doGameEnd) {
			DoCleanup(ac);
		} else {
			if (ac.animGroup.CheckRemoveAC(ac)) {
				DoCleanup(ac.animGroup);
			}
		}

		if (doGameEnd) {
			bool doIt = true;
			if (animBuffer != null && animBuffer.Count > 0) {
				doIt = false;
			}
			if (currRunningAnims != null && currRunningAnims.Count > 0) {
				doIt = false;
			}
			if (doIt) {
				CotSGameController.S_DoGameEndAnim();
			} else {
				CardBase plyr = CotSGameState.S_GetPlayerCard(0);
				if (plyr != null && plyr.GetCardGO().GetDispDef() <= 0) {
					doIt = true;
				} else {
					plyr = CotSGameState.S_GetPlayerCard(1);
					if (plyr != null && plyr.GetCardGO().GetDispDef() <= 0) {
						doIt = true;
					}
				}
				if (doIt) {
					CotSGameController.S_DoGameEndAnim();
				}
			}
		}
	}

	/// <summary>
	/// Scratch list shared across one group's cleanup so that a stack token touched by several
	/// records in the group is checked only once.
	/// </summary>
	List<CotSStackToken> tempCleanupList;
	/// <summary>
	/// Cleans every finished record of the group, then removes the group from the list and returns
	/// it to its pool.
	/// </summary>
	protected void DoCleanup(AnimGroup ag) {
		if (tempCleanupList == null) {
			tempCleanupList = new List<CotSStackToken>();
		}
		if (ag.animClassListDone == null) { return; }
		for (int i = 0; i < ag.animClassListDone.Count; i++) {
			DoCleanup(ag.animClassListDone[i],tempCleanupList);
		}
		tempCleanupList.Clear();
		if (animGroups.Contains(ag)) {
			animGroups.Remove(ag);
		}
		AnimGroup.ReturnInstance(ag);
	}

	protected void DoCleanup(AnimClass ac,List<CotSStackToken> tokenList = null) {
		if (ac == null) { return; }
		// Removes one registration of the card; the stack token is only checked when no other
		// running record still holds that card.
		if (ac.target != null) {
			animatingCards.Remove(ac.target);
			if (!animatingCards.Contains(ac.target)) {
				// The target's token is looked up by its game object and the source's by its card.
				CotSStackToken tokenTar = CotSStack.GetToken(ac.targetCGO);
				if (tokenTar != null) {
					if(tokenList == null || !tokenList.Contains(tokenTar)) {
						tokenTar.CheckAndDestroy();
						if (tokenList != null) {
							tokenList.Add(tokenTar);
						}
					}
				}
			}
		}
		if (ac.source != null) {
			animatingCards.Remove(ac.source);
			if (!animatingCards.Contains(ac.source)) {
				CotSStackToken tokenSrc = CotSStack.GetToken(ac.source);
				if (tokenSrc != null) {
					if (tokenList == null || !tokenList.Contains(tokenSrc)) {
						tokenSrc.CheckAndDestroy();
						if (tokenList != null) {
							tokenList.Add(tokenSrc);
						}
					}
				}
			}
		}
		currRunningAnims.Remove(ac);
		// The record is reset and pooled, so callers must not keep using it after it ends.
		AnimClass.ReturnInstance(ac);
	}

	public delegate void DelegateAnimClassInt(AnimClass ac);

	/// <summary>
	/// Collects records that finish together; cleanup for all of them waits until the last member
	/// ends.
	/// </summary>
	[System.Serializable]
	public class AnimGroup {
		protected static List<AnimGroup> objpool;
		public List<AnimClass> animClassList;
		public List<AnimClass> animClassListDone;
		public AnimGroup() {
			animClassList = new List<AnimClass>();
			animClassListDone = new List<AnimClass>();
		}

		/// <summary>
		/// Pooled instances are taken from the front of the list; an empty or missing pool creates
		/// a new group.
		/// </summary>
		public static AnimGroup GetInstance() {
			if (objpool == null || objpool.Count == 0) {
				return new AnimGroup();
			}
			AnimGroup ret = objpool[0];
			objpool.RemoveAt(0);
			return ret;
		}
		/// <summary>
		/// Resets before pooling, and a group already in the pool is not added twice.
		/// </summary>
		public static void ReturnInstance(AnimGroup ac) {
			ac.Reset();
			if (objpool == null) {
				objpool = new List<AnimGroup>();
			}
			if (!objpool.Contains(ac)) {
				objpool.Add(ac);
			}
		}

		public void AddAnimClass(AnimClass ac) {
			if(ac == null) { return; }
			if(animClassList == null) {
				animClassList = new List<AnimClass>();
			}
			animClassList.Add(ac);
			// The back-link makes OnDoneAnim route this record through the group's completion
			// check.
			ac.animGroup = this;
		}
		public void AddAnimClass(AnimClass[] ac) {
			for(int i = 0; i < ac.Length; i++) {
				AddAnimClass(ac[i]);
			}
		}

		/// <summary>
		/// Moves the record from pending to done and reports whether none remain pending; with
		/// three members, only the third call returns true.
		/// </summary>
		public bool CheckRemoveAC(AnimClass ac) {
			if (animClassList.Contains(ac)) {
				animClassList.Remove(ac);
			}
			if(animClassListDone == null) {
				animClassListDone = new List<AnimClass>();
			}
			animClassListDone.Add(ac);
			return animClassList.Count <= 0;
		}

		protected void Reset() {
			animClassList.Clear();
			animClassListDone.Clear();
		}
	}

	[System.Serializable]
	public class AnimClass {
		protected static List<AnimClass> objpool;
		public enum ANIMTYPE {
			CASTING,
			PROJECTILEDAMAGE,
			PROJECTILEHEAL,
			EFFECTONTARGET,
			MINIONATK,
			MOVETOSTACK,
			COUNTERATK
		}
		public ANIMTYPE animType;
		public CardBase source;
		public CardBase target;
		public CardGOController targetCGO;
		public int targetPos;
		public GameObject particlePrefab;
		public string activeSound = string.Empty;
		public GlobalConsts.DelegateInt doAnim;

		public AnimGroup animGroup;
		/// <summary>
		/// The cast effect's event controller, set only for cast records and returned to the pool
		/// when the record ends.
		/// </summary>
		public AnimEventController at;
		public DelegateAnimClassInt onDoneAnim;
		/// <summary>
		/// Records released into the buffer when this one ends.
		/// </summary>
		public List<AnimClass> next;
		public int valInt;
		public string val;
		public bool hasPrereq;
		public bool started;
		public bool discardOnCast;
		public float flags;

		public AnimClass() {
			
		}

		/// <summary>
		/// Takes from the front of the pool, or allocates when the pool is empty or not yet
		/// created.
		/// </summary>
		public static AnimClass GetInstance() {
			if (objpool == null || objpool.Count == 0) {
				return new AnimClass();
			}
			AnimClass ret = objpool[0];
			objpool.RemoveAt(0);
			return ret;
		}
		public static void ReturnInstance(AnimClass ac) {
			ac.Reset();
			if (objpool == null) {
				objpool = new List<AnimClass>();
			}
			if (!objpool.Contains(ac)) {
				objpool.Add(ac);
			}
		}

		/// <summary>
		/// Subscribes both end callbacks so either kind of end event finishes the record.
		/// </summary>
		public void SetAnimEventController(AnimEventController aec) {
			if(at != null) {
				aec.RemoveOnEndCB(OnAnimEnd);
				aec.RemoveOnEndCB(OnAnimEndInt);
			}
			at = aec;
			if (aec != null) {
				aec.AddOnEndCB(OnAnimEnd);
				aec.AddOnEndCB(OnAnimEndInt);
			}
		}
		public void OnAnimEndInt(int param) {
			// Only negative int end events finish the record; zero and positive values are
			// ignored.
			if(param >= 0) { return; }
			OnAnimEnd();
		}
		/// <summary>
		/// Clears the event controller's callbacks before reporting completion.
		/// </summary>
		public void OnAnimEnd() {
			if(at != null) {
				at.ClearEvents();
			}
			if (onDoneAnim != null) {
				onDoneAnim(this);
			}
		}

		/// <summary>
		/// targetPos resets to -1.
		/// </summary>
		protected void Reset() {
			discardOnCast = false;
			target = source = null;
			targetCGO = null;
			targetPos = -1;
			if (at != null) {
				at.ClearEvents();
			}
			at = null;
			onDoneAnim = null;
			if (next != null) {
				next.Clear();
			}
			val = string.Empty;
			valInt = 0;
			hasPrereq = started = false;
			particlePrefab = null;
			doAnim = null;
			animGroup = null;
			flags = 0;
		}
	}
}
