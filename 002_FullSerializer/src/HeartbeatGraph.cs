/*
 * Plots recent heartbeat intervals as beats per minute on a scrolling graph, drawn as a Vectrosity
 * line or, when psPrefab is set, as a chain of pooled particle emitters. AddReading takes
 * millisecond intervals from HRVReader's RR delegate, a random debug source or the polled pulse
 * rate, and stores them as (time, bpm) points. UpdateLine then drops points older than widthTime,
 * maps the rest to world space and lets TrySetScales step the vertical range.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine.UI;

public class HeartbeatGraph : MonoBehaviour
{
	public GameObject frame;
	public float thickness = 0.1f;
	public Camera uiCamera;
	public Material lineMaterial;
	public int graphStep = 20;
	public float targetHeight = 4;
	public float targetWidth = 5;
	public float widthTime = 45;
	public float maxWeldDistance = 0.05f;
	public Text uiText;
	public Text txtMax;
	public Text txtMin;
	public bool variableMinMaxRead = true;
	public bool debugMode;
	public bool usePulseRate = false;
	public Color[] hrvColors;
	protected float scaleX = 10;
	protected float scaleY = 300;
	protected int maxReadings = 90;
	protected int numberOfPoints = 2;
	public float maxRead = 200;
	public float minRead = 0;
	public GameObject psPrefab;
	public Transform psParent;
	private HRVWrapper hrvWrapper;
	protected List<ParticlesEmmisionRate> pses;
    
	protected Mesh psMesh;


	protected VectorLine theLine;
	/// <summary>
	/// Each point holds x, the running sum of intervals in seconds, and y, the rate in beats per
	/// minute.
	/// </summary>
	protected List<Vector2> readingsList;
	protected List<double> rawReadings;
	protected int lastIdx;
	protected Vector2[] points;
	protected float timer = 0;
	protected float offsetY;
	protected float offsetX;
	protected float currRange;
	protected float beatTimer;
	protected float lastReadingTime;
	protected Vector3 framePos;
	protected float targetMinRead;
	protected float targetMaxRead;
	protected float debugTimer = 0;

    
	public void AddReading(double val)
	{
		if (readingsList == null)
		{
			points = new Vector2[maxReadings];
			readingsList = new List<Vector2>();
			rawReadings = new List<double>();
		}

		// val is in milliseconds: 800 adds 0.8 s to the time and stores 60000 / 800 = 75 bpm,
		// while zero is stored as 0 to avoid dividing by zero.
		float readingTime = lastReadingTime + (float)val / 1000f;
		lastReadingTime = readingTime;
		if (val == 0)
			readingsList.Add(new Vector2(readingTime, (float)val));
		else
			readingsList.Add(new Vector2(readingTime, 60000f / (float)val));

		if (readingsList.Count > maxReadings)
		{
			readingsList.RemoveAt(0);
			if (psPrefab != null && pses.Count > 0) {
				var particleEmitter = pses [0];
				particleEmitter.SetEmission (false);

				pses.RemoveAt (0);
				ObjectPooling.S_ReturnObjToPool (particleEmitter.gameObject);
			}
		}

		// hrvColors needs three entries, for HRV up to 0.3, up to 0.5 and above; hrvWrapper is set
		// in Start before its first call here.
		if (hrvWrapper.HRV <= .3f)
			lineMaterial.color = hrvColors [0];
		else if (hrvWrapper.HRV <= .5f)
			lineMaterial.color = hrvColors [1];
		else
			lineMaterial.color = hrvColors [2];
	}

	void OnDestroy()
	{
		HRVReader.RemoveRRDelegate(AddReading);
	}

	void Awake()
	{
		points = new Vector2[maxReadings];
		pses = new List<ParticlesEmmisionRate> ();
		targetMinRead = minRead;
		targetMaxRead = maxRead;
		// force makes the scales and offsets valid before the first UpdateLine, even when
		// variableMinMaxRead is off.
		TrySetScales(minRead, maxRead, true);

		if (psParent == null) {
			psParent = transform;
		}
	}
    
	// Use this for initialization
	void Start()
	{
		hrvWrapper = GetComponent<HRVWrapper> ();
		thickness *= transform.localScale.x;
		InitLine();
		// Seeds one 666.7 ms point (90 bpm) so the graph has data before the first real reading.
		AddReading(1000.0 / 1.5);
		// fakeHrvr forces the random debug source; otherwise the RR delegate is registered unless
		// the pulse rate is polled instead.
		if (GlobalConsts.fakeHrvr)
			debugMode = true;
		else if (usePulseRate == false)
			HRVReader.AddRRDelegate(AddReading);
	}
	
	// Update is called once per frame
	void Update()
	{
		beatTimer += Time.deltaTime;
		if (debugMode)
		{
			timer-=Time.deltaTime;
			if (timer <= 0)
			{
				debugTimer = Random.Range(923.0769f, 500f);
				timer += debugTimer / 1000f;
				AddReading(debugTimer);
			}
		}
		else if (usePulseRate)
		{
			timer-=Time.deltaTime;
			if (timer <= 0)
			{
				// Polls about once a second; 60000 / heartRate turns bpm into an interval, so 75
				// bpm gives 800 ms, which AddReading turns back into 75.
				timer++;
				int heartRate = HRVReader.GetPulseRate();
				if (heartRate == 0)
					AddReading(0);
				else
					AddReading(60000d / heartRate);
			}
		}
		UpdateLine();
	}
    
        protected void InitLine()
        {
            theLine = new VectorLine("GraphLine", new List<Vector2>(new Vector2[numberOfPoints]), lineMaterial.mainTexture, thickness, LineType.Continuous, Joins.Weld);
		
            // These settings go on the shared static VectorLine.canvas, so they apply to every
            // Vectrosity line drawn on it.
            VectorLine.canvas.sortingOrder = 10;
            VectorLine.canvas.gameObject.layer = gameObject.layer;
            theLine.maxWeldDistance = maxWeldDistance;
            VectorLine.canvas.renderMode = RenderMode.WorldSpace;
            VectorLine.canvas.worldCamera = uiCamera;
            VectorLine.canvas.sortingLayerName = "UI";
        }
    
        protected void UpdateLine()
        {
            if (readingsList == null || readingsList.Count == 0)
            {
                return;
            }
		
            Vector2 point = Vector2.zero;
            // Left edge of the window: readings whose x is below beatTimer minus widthTime are
            // dropped, which compares summed intervals against elapsed frame time.
            float toRemove = beatTimer - widthTime;
            // With targetWidth 5 and widthTime 45, one second is 0.111 units, so x from the left
            // edge up to beatTimer maps to -2.5 through +2.5.
            float scalingFactorX = targetWidth / widthTime;
            float minRead = this.minRead;
            int middle = Mathf.FloorToInt(maxReadings * .5f);
		
            string uiString = string.Empty;
            float min = 999;
            float max = 1;
            List<Vector2> points2 = theLine.points2;

            Vector3 worldPoint = Vector3.zero;
            Vector3 lastPoint = Vector3.zero;
            Vector3 particleScale = Vector3.one;
            Vector3 drawPoint = Vector3.zero;
            // Also runs over points2, so line points beyond the current readings are set to the
            // last computed world position instead of keeping stale ones.
            for (int i = 0; i < readingsList.Count || i < points2.Count; ++i)
            {
                if (i < readingsList.Count)
                {
                    point = readingsList[i];
                    if (min > readingsList[i].y)
                        min = readingsList[i].y;
                    if (max < readingsList[i].y)
                        max = readingsList[i].y;
                    string tempString = Mathf.RoundToInt(readingsList[i].y) + "\n";
                    uiString = tempString + uiString;
				
                    point.x = (point.x - toRemove) * scalingFactorX + offsetX;
                    // With a range of 0 to 200 and targetHeight 4, scaleY is 0.02 and offsetY is
                    // -2, so 75 bpm lands at 75 * 0.02 - 2 = -0.5.
                    point.y = (point.y - minRead) * scaleY + offsetY;
                        
                        drawPoint = point;
                        worldPoint = transform.TransformPoint(point);
                }
                // Expired readings are removed in place and the next one takes their index, so the
                // same i is used again with fresh point values.
                while (i < readingsList.Count && beatTimer - widthTime > readingsList[i].x)
                {
                    readingsList.RemoveAt(i);
                    if (i < readingsList.Count)
                    {
                        point = readingsList[i];
                        point.x = (point.x - toRemove) * scalingFactorX + offsetX;
                        point.y = (point.y - minRead) * scaleY + offsetY;
                        drawPoint = point;
                    
                        worldPoint = transform.TransformPoint(point);
                    }
                    
                    if (psPrefab != null && pses.Count > i) {
                        var particleEmitter = pses [i];
                        particleEmitter.SetEmission (false);
					
                        pses.RemoveAt (0);
                        ObjectPooling.S_ReturnObjToPool (particleEmitter.gameObject);
                    }
                }
                point = worldPoint;
                if (i >= points2.Count)
                    points2.Add(point);
                else
                    points2[i] = point;
                
                if (lastPoint == Vector3.zero) {
                    lastPoint = drawPoint;
                }
                if (psPrefab != null) {
                    ParticlesEmmisionRate pe;
                    if (pses.Count <= i) {
                        GameObject pePrefab = ObjectPooling.S_GetObjFromPool (psPrefab);
                        pePrefab.transform.SetParent(psParent);
                        pePrefab.transform.localEulerAngles = Vector3.zero;
                        pePrefab.transform.localScale = Vector3.one;
                        pe = pePrefab.GetComponent<ParticlesEmmisionRate>();
                        pe.SetEmission(true);
                        pses.Add(pe);
                    } else {
                        pe = pses[i];
                    }
                    pe.transform.localPosition = drawPoint;
                    // Each emitter points back to the previous point and is stretched in x to that
                    // segment's length in psParent space; the first emitter has zero length
                    // because lastPoint starts at the same point.
                    pe.transform.right = lastPoint - drawPoint;
                    particleScale.x = psParent.InverseTransformVector(lastPoint - drawPoint).magnitude;
                    pe.transform.localScale = particleScale;
				
                    pe.SetEmissionScale (particleScale.x);
                    
                    lastPoint = drawPoint;
                }
            }
            
            if (uiText != null) 
            {
                uiText.text = "Readings:\n" + uiString;
            }
		
            if (psPrefab == null)
                theLine.Draw();
            
            TrySetScales(min, max);
	
            UpdateParticleEdge ();
        }
    
	protected void TrySetScales(float min, float max, bool force = false)
	{
		if (!force && !variableMinMaxRead)
			return;
		
		float prevMin = this.minRead;
		float prevMax = this.maxRead;
		
		// Each bound moves at most one graphStep per call: with minRead 0, graphStep 20 and a
		// lowest reading of 45, minRead goes to 20, then 40, then stays there because 45 - 40 is
		// not over 20.
		if (min < this.minRead)
			this.minRead -= graphStep;
		else if (min - this.minRead > graphStep)
			this.minRead += graphStep;
		// A maxRead of 200 with a top reading of 90 steps down through 180, 160, 140, 120 and 100,
		// then stays there because 100 - 90 is only 10.
		if (max > this.maxRead)
			this.maxRead += graphStep;
		else if (this.maxRead - max > graphStep)
			this.maxRead -= graphStep;
		
		if (!force)
		{
			if (prevMax == this.maxRead && prevMin == this.minRead)
				return;
		}
		
		targetMinRead = this.minRead;
		targetMaxRead = this.maxRead;
		currRange =  this.maxRead - this.minRead;
		scaleY = targetHeight / (this.maxRead - this.minRead);
		scaleX = targetWidth / maxReadings;

		if (frame != null)
			framePos = frame.transform.position;
		offsetX = -targetWidth * .5f;
		// Centres the range on zero: offsetY works out to -targetHeight / 2, so readings span -2
		// to +2 for a height of 4.
		offsetY = -currRange * .5f * scaleY;
		if (txtMax != null)
		{
			txtMax.text = string.Format("{0:N1}", maxRead);
		}
		if (txtMin != null)
		{
			txtMin.text = string.Format("{0:N1}", minRead);
		}
	}
    
	protected void UpdateRange()
	{
		if (minRead == targetMinRead && maxRead == targetMaxRead)
			return;
	}

	protected void UpdateParticleEdge()
	{
	}
}
