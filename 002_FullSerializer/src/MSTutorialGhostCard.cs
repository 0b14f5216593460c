/*
 * Draws a guide from a start transform to the screen spot of a target, as an arched spline with
 * pooled boxes flowing along it and an arrow at its tip. Events from cursorAnim drive it: event 0
 * turns on per-frame UpdateBoxes, event 1 resets, and events 10 to 12 move a TargetFollower from
 * ghostCardStart (set by the tutorial controller) to ghostCardEnd and hide it. Each frame,
 * CalculateEndPos finds the end point, RePoint rebuilds the spline and its length, and UpdateBoxes
 * spaces boxes along that length, fading them near both ends. Start must run first, since it
 * creates the line and the box list.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class MSTutorialGhostCard : MonoBehaviour 
{
	public Camera cameraToUse;
	public Camera tutorialCam;
	
	public Transform arrow;
	public Transform debugBall;
	public GameObject boxPrefab;

	protected GlobalConsts.DelegateVoid updateDelegate;

	
	
	public Transform ghostCardStart;
	public Transform ghostCardEnd;
	public Transform startTrans;
	public Transform endTrans;
	
	public TargetFollower tf;
	
	public AnimEventController cursorAnim;
	
	public float boxSpeed = 1f;
	/// <summary>
	/// Spacing between boxes along the line, in the line's distance units; it is also the wrap
	/// length of the flowing offset.
	/// </summary>
	public float boxDistInterval = 0.7f;
	public float maxDistOffset = 0.2f;//how far from the granular end to make the boxes stop.  also controls how far away the cursor is normally
	
	public float heightIncrease = 1f;
	
	/// <summary>
	/// Fraction of the line length at each end over which boxes fade.
	/// </summary>
	public float transparentDistFrac = 0.2f;

	

	protected GameObject currBoxPrefab;

	protected float boxCurrOffset;
	/// <summary>
	/// Spline length from the last RePoint. Reset sets it to 0, so no boxes fit.
	/// </summary>
	protected float maxArrowDist;

	protected List<GameObject> boxes;

	protected VectorLine theLine;
	/// <summary>
	/// Four control points: start, two raised midpoints, end.
	/// </summary>
	protected Vector3[] splinePoints;
	
	
	protected bool hasEnd;
	protected Vector3 endPos;	
	
	public void Reset()
	{
		if (debugBall != null)
			debugBall.gameObject.SetActive(false);
		arrow.gameObject.SetActive(false);
		
		if (arrow != null)
			arrow.gameObject.SetActive(false);
		
		if (debugBall != null)
			debugBall.gameObject.SetActive(false);
		
		// With length 0 and hasEnd false, the next UpdateBoxes places no boxes and returns every
		// existing one to the pool (for a non-negative speed).
		maxArrowDist = 0f;
		
		hasEnd = false;
	}
	
	public void RePoint()
	{
		// Hides the guide while paused or while either end is missing.
		if (GlobalConsts.gamePause || startTrans == null || !endTrans)
		{
			Reset();
			return;
		}
		
		arrow.gameObject.SetActive(true);
		
		if (debugBall != null)
		{
			debugBall.gameObject.SetActive(true);
			debugBall.position = endPos;
		}
		
		//calc spline points
		if (theLine != null)
		{
			splinePoints[0] = startTrans.position;
			
			Vector3 toEnd = endPos - startTrans.position;
			
			//path1
			splinePoints[3] = endPos;
			// Control points at 30% and 70% of the straight path, lifted by heightIncrease, make
			// an arch. For start (0,0,0), end (10,0,0) and height 1, they are (3,1,0) and (7,1,0).
			splinePoints[1] = startTrans.position + toEnd * 0.3f + Vector3.up * heightIncrease;
			splinePoints[2] = startTrans.position + toEnd * 0.7f + Vector3.up * heightIncrease;
			
			theLine.MakeSpline(splinePoints);
			maxArrowDist = theLine.GetLength();
			
			// Distances are refreshed after the new spline so that distance-based GetPoint3D
			// lookups match the new shape.
			theLine.SetDistances();
		}
		
	}
	
	public void OnAnimEvent(int param)
	{
		switch(param)
		{
		case 0://start arrow update and set end to card or pos
			// From now on UpdateBoxes also recomputes the end each frame.
			hasEnd = true;
			updateDelegate = UpdateBoxes;
			
			break;
		case 1://done with arrow
			Reset();
			break;

		case 10:
			if (tf != null && ghostCardStart != null)
			{
				tf.gameObject.SetActive(true);
				// Snaps the follower onto the ghost start before following, so it does not slide
				// in from an old spot.
				tf.transform.position = ghostCardStart.position;
				tf.transform.SetParent(ghostCardStart);
				tf.target = ghostCardStart.gameObject;
				tf.StartFollowing();
			}
			break;
		case 11:
			if (tf != null && ghostCardEnd != null)
			{
				tf.gameObject.SetActive(true);
				tf.target = ghostCardEnd.gameObject;
				tf.transform.SetParent(ghostCardEnd);
			}
			break;
		case 12:
			if (tf != null)
			{
				// Hides the follower and stops it.
				tf.gameObject.SetActive(false);
				tf.StopFollowing(false);
			}
			break;
		default:
			Reset();
			break;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		if (cameraToUse == null)
			cameraToUse = Camera.main;
		if (tutorialCam == null)
			tutorialCam = cameraToUse;
		
		currBoxPrefab = boxPrefab;
		
		InitTheLine();
		
		boxes = new List<GameObject>();
		
		if (cursorAnim != null)
		{
			// The cursor animation's end callbacks are the only path into OnAnimEvent shown here.
			cursorAnim.AddOnEndCB(OnAnimEvent);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (updateDelegate != null)
			updateDelegate();
	}
	

	protected void InitTheLine()
	{
		if (theLine != null)
		{
			return;
		}

		// The line holds 10 points, is 2 wide and is continuous; it is created once, and repeat
		// calls return early.
		theLine = new VectorLine("TargetArrow", new List<Vector3>(new Vector3[10]), 
			null, 2.0f, LineType.Continuous);
		splinePoints = new Vector3[4];
		for (int a = 0; a < splinePoints.Length; a++)
		{
			// Placeholder points one unit apart give a valid spline before the first RePoint.
			splinePoints[a] = transform.position + Vector3.forward*a;
		}
	
		theLine.MakeSpline(splinePoints);
	}
	

	
	protected void UpdateBoxes()
	{	
		if (currBoxPrefab == null)
			return;
		
		
		if (hasEnd)
			CalculateEndPos();
		
		// The offset grows with time and wraps at boxDistInterval, so boxes appear to move toward
		// the end. With speed 1 and interval 0.7, an offset of 0.65 plus 0.1 becomes 0.05.
		boxCurrOffset += Time.deltaTime * boxSpeed;
		
		if (boxCurrOffset > boxDistInterval)
			boxCurrOffset -= boxDistInterval;
		
		float currDist = boxCurrOffset;
		
		//transparency process
		
		float transDist = maxArrowDist * transparentDistFrac;
		float maxBoxDist = maxArrowDist - transDist;
		
		int idx = 0;
		// With length 5, offset 0.1, interval 0.7 and maxDistOffset 0.2, boxes sit at 0.1, 0.8, …
		// 4.3: seven boxes in all.
		while (currDist < maxArrowDist - maxDistOffset)
		{
			GameObject go;
			
			// Boxes are reused by index; new ones come from the pool only when more are needed
			// than last frame.
			if (idx >= boxes.Count)
			{
				go = ObjectPooling.S_GetObjFromPool(currBoxPrefab);
			
				boxes.Add(go);
				go.transform.parent = transform;
			}
			else
			{
				go = boxes[idx];
			}
			
			go.transform.position = theLine.GetPoint3D(currDist);
			if (currDist < 0.99f)
			{
				// Faces along the line by looking a tiny step ahead, or for the other branch by
				// looking a tiny step back and flipping the direction.
				go.transform.forward = theLine.GetPoint3D(currDist + 0.001f) - go.transform.position;
			}
			else
			{
				go.transform.forward = -(theLine.GetPoint3D(currDist - 0.001f) - go.transform.position);
			}
			
			currDist += boxDistInterval; 
			idx++;
			MeshRenderer boxMR = go.GetComponentInChildren<MeshRenderer>();
			if (boxMR != null)
			{
				float transp = 1f;
				
				// The fade uses the distance already advanced by one interval. With length 5 and
				// fraction 0.2 (fade width 1), the box at 0.1 gets alpha 0.8 and the box at 4.3
				// gets alpha 0.
				if (currDist < transDist)
				{//about 1 box behind at default position
					transp = currDist / transDist;
					boxMR.material.color = new Color(transp, transp, transp, transp);
				}
				else if (currDist > maxBoxDist)
				{
					transp = (maxArrowDist - currDist) / transDist;
					boxMR.material.color = new Color(transp, transp, transp, transp);
				}
				else
				{
					boxMR.material.color = Color.white;
				}
			}
		}
		
		// Surplus boxes are pooled from the end of the list, so the remaining indices stay valid.
		for (int a = boxes.Count - 1; a >= idx; a--)
		{
			ObjectPooling.S_ReturnObjToPool(boxes[a]);
			boxes.RemoveAt(a);
		}

		// The arrow sits at the line's end and points along the final 1% of the line.
		arrow.transform.position = theLine.GetPoint3D01(1f);
		arrow.transform.forward = arrow.transform.position - theLine.GetPoint3D01(0.99f);
	}
	
	protected void CalculateEndPos()
	{
		if (endTrans == null)
			return;
		
		// Projects the target through the tutorial camera, then replaces the depth with the
		// start's distance along the main camera's forward axis. Unprojecting through the main
		// camera puts the end on the start's depth plane, under the target's screen spot.
		Vector3 pos = tutorialCam.WorldToScreenPoint(endTrans.position);
		
		pos.z  = Vector3.Dot(startTrans.position - cameraToUse.transform.position, cameraToUse.transform.forward);
		
		endPos = cameraToUse.ScreenToWorldPoint(pos);
		
		RePoint();		
	}
}
