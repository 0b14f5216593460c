/*
 * Draws a scrolling heart-rate graph with Vectrosity lines and drives a timed breathing guide,
 * colour bands and sounds from a heart-rate-variability value. RR intervals in milliseconds arrive
 * through AddReading: from the HRVReader delegate, from a once-per-second pulse-rate poll, or as
 * random debug values. Each one becomes a (time, beats-per-minute) point in readingsBuffer. Every
 * frame UpdateLine merges buffered points into readingsList, maps them into the graph rectangle,
 * builds one spline and hands its points to the second and extra lines. The breathing state
 * machine and the HRV colouring then restyle those lines. Start depends on Awake having fixed
 * maxReadings and the scales, and UpdateLineCol depends on Start having found hrvWrapper.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class CotSHeartbeatGraph : MonoBehaviour
{
    /// <summary>
    /// Points at the most recently awakened instance. OnDestroy clears it only if it still points
    /// at the instance being destroyed, so a newer graph keeps its reference.
    /// </summary>
    public static CotSHeartbeatGraph s_graph;
    /// <summary>
    /// Awake copies this into widthTime only when it exceeds 5 seconds, so zero or small values
    /// leave the inspector value in place.
    /// </summary>
    public static float s_widthTime = 0f;

    public AnimatorTriggerer[] bpmAnims;

    public float thickness = 0.1f;
    public float thicknessMin = 0.1f;
    public float thickness2 = 0.1f;
    public float thickness2Min = 0.1f;
    public float extraLineThickness = 0.2f;
    public float extraLineBOThickness = 0.2f;
    /// <summary>
    /// Amount, in beats per minute, by which TrySetScales moves minRead or maxRead in a single
    /// call.
    /// </summary>
    public int graphStep = 20;
    /// <summary>
    /// Height and width of the plotting area in the graph's local units; widthTime is how many
    /// seconds of readings span targetWidth.
    /// </summary>
    public float targetHeight = 4;
    public float targetWidth = 5;
    public float widthTime = 45;
    public float maxWeldDistance = 0.05f;
    /// <summary>
    /// When false, TrySetScales acts only when forced, so the vertical range stays at the
    /// inspector's minRead and maxRead after Awake.
    /// </summary>
    public bool variableMinMaxRead = true;
    public float maxRead = 200;

    protected float scaleX = 10;
    protected float scaleY = 300;
    /// <summary>
    /// Cap on buffered and plotted readings. It also sizes every VectorLine in InitLine at four
    /// points per reading, so it must be settled before Start.
    /// </summary>
    protected int maxReadings = 30;
    protected int numberOfPoints = 2;
    public GameObject frame;
    public Camera uiCamera;
    public Material lineMaterial;
    public Text uiText;
    public Text txtMax;
    public Text txtMin;
    public string canvasLayer = "UI";
    public int canvasSortingOrder = 10;

    public bool strictCol = false;
    public Material line2Material;
    public Material[] extraLineMaterial;
    public Material[] extraLineBOMaterial;

    public Texture2D endcapTexture;
    public Texture2D endcapTextureMain;

    public bool debugMode = false;
    public bool playSound = true;
    /// <summary>
    /// When true and not in debug mode, Update polls HRVReader.GetPulseRate once a second instead
    /// of Start subscribing to RR intervals.
    /// </summary>
    public bool usePulseRate = false;
    public Color[] hrvColors;
    public Color[] hrvColors2;
    public float minRead = 0;

    public GameObject psPrefab;
    public Transform psParent;
    public GameObject maskGO;
    public RectMask2D graphMask;
    public GameObject endCapGO;
    public GameObject HRVGemGO;
    public bool useZ = false;

    /// <summary>
    /// Pooled particle emitters, one per plotted point, matched to readingsList by index in
    /// RecalculatePoints.
    /// </summary>
    protected List<ParticlesEmmisionRate> pses;
    protected Mesh psMesh;

    /// <summary>
    /// Set by AddReading. While true, UpdateLine rebuilds points from readings; while false, it
    /// only scrolls the existing points left. UpdateEndcapPath clears it.
    /// </summary>
    protected bool readingsUpdate = true;
    protected VectorLine theLine;
    protected VectorLine the2ndLine;
    protected VectorLine[] extraLines;
    protected VectorLine[] extraLinesBO;
    /// <summary>
    /// Points as (seconds on the beatTimer clock, beats per minute), oldest first, after merging
    /// from readingsBuffer.
    /// </summary>
    protected List<Vector2> readingsList;
    protected List<double> rawReadings;
    /// <summary>
    /// Previous smoothed reading; Vector2.zero marks that none has arrived yet, so the first
    /// reading is stored unsmoothed.
    /// </summary>
    protected Vector2 lastReading = Vector2.zero;

    protected int lastIdx = 0;
    protected Vector2[] points;
    protected List<Vector2> pointsList;
    protected VectorLine[] guideLines;
    protected List<Vector2> guidePoints;
    /// <summary>
    /// Countdown in seconds to the next generated reading in debug or pulse-rate mode.
    /// </summary>
    protected float timer;
    /// <summary>
    /// Set by TrySetScales so the plotting rectangle is centred on the transform: x runs from
    /// offsetX to offsetX + targetWidth, y from offsetY upward by targetHeight.
    /// </summary>
    protected float offsetY;
    protected float offsetX;

    protected float currRange = 0;

    /// <summary>
    /// Seconds since the graph started. Readings are aligned to this clock, and the left edge of
    /// the graph is at beatTimer - widthTime.
    /// </summary>
    protected float beatTimer = 0;
    /// <summary>
    /// Running sum of RR intervals in seconds, which gives each new reading its time stamp.
    /// </summary>
    protected float lastReadingTime = 0;

    /// <summary>
    /// Rate of the end cap's per-frame Lerp toward its target; larger values make it follow the
    /// newest point more tightly.
    /// </summary>
    protected float endcapLerpSpd = 3;
    /// <summary>
    /// Current end-cap position in world space; Vector3.zero means it has not been placed yet.
    /// </summary>
    protected Vector3 lastPos = Vector3.zero;
    protected Vector3 framePos;
    /// <summary>
    /// Left end of the line, prepended to pointsList each frame; zero means unset.
    /// </summary>
    protected Vector2 firstPos = Vector2.zero;
    protected Vector2 firstPosTarget = Vector2.zero;
    protected float targetMinRead = 0;
    protected float targetMaxRead = 0;

    protected float debugTimer;
    protected float timeOffset = 0;
    protected Vector3 lastPosTarget = Vector3.zero;
    protected float endCapTrailSpd = 0;
    protected float lastAngle;
    protected Vector3 endCapFacing;

    /// <summary>
    /// Time left in the current breathing phase, in seconds.
    /// </summary>
    protected float bpmTimer;
    /// <summary>
    /// Seconds per breath from GlobalConsts.BPM; breathInOutTime is the inhale or exhale portion of
    /// it.
    /// </summary>
    protected float breathLength;
    protected float breathInOutTime;
    /// <summary>
    /// Seconds over which the overlays fade in at the start of an inhale or exhale and fade out at
    /// its end.
    /// </summary>
    protected float fadeTime = 2f;
    protected Color breathFullCol;
    protected Color breathEndCol;

    /// <summary>
    /// Current breathing-phase handler. UpdateBPMPhases calls it once per frame, and each phase
    /// replaces it when its timer runs out.
    /// </summary>
    protected GlobalConsts.DelegateVoid breathDel;
    protected Color targetCol;

    protected float pointTrailSpd = 0;
    protected string readingsTxt = string.Empty;

    /// <summary>
    /// Readings waiting to be merged into readingsList; their time stamps are on the RR-sum clock,
    /// not on beatTimer.
    /// </summary>
    protected List<Vector2> readingsBuffer;
    /// <summary>
    /// Accumulated shift between the RR-sum clock and beatTimer, added by each merge. AddReading
    /// adds it to lastReadingTime when the previous buffer was never consumed.
    /// </summary>
    protected float readingTimeOffset = 0f;
    protected List<Vector2> pathPoints;
    protected VectorLine pathSpline;
    /// <summary>
    /// Progress from 0 to 1 of the end cap along pathSpline. nextPath01Check is the progress at
    /// which the next path point goes to readingsList, and currPathIdx counts the points handed
    /// over.
    /// </summary>
    protected float currPath01 = 0;
    protected float nextPath01Check = 0;
    protected int currPathIdx = 0;
    /// <summary>
    /// Smoothed HRV value that drives line colours, line widths and gem sounds.
    /// </summary>
    protected float currHrvFrac = 0f;

    protected bool hasSetupLineSpd = false;
    private HRVWrapper hrvWrapper;

    /// <summary>
    /// Sets the registered graph's vibrate flag; does nothing when no instance is registered.
    /// </summary>
    public static void SetGraphVibrate(bool val)
    {
        if (s_graph != null)
            s_graph.vibrate = val;
    }

    public static bool s_canVibrate;
    public bool vibrate = true;
    /// <summary>
    /// Vibrates the handheld device only when both the global s_canVibrate and this graph's vibrate
    /// flag are true.
    /// </summary>
    public void TryVibrate()
    {
        if (s_canVibrate && vibrate)
            Handheld.Vibrate();
    }

    /// <summary>
    /// graphMask can stay null until UpdateLine has moved the line under maskGO and picked up its
    /// RectMask2D.
    /// </summary>
    public void ToggleMask()
    {
        if(graphMask == null)
        {
            return;
        }
        graphMask.enabled = !graphMask.enabled;
    }

    /// <summary>
    /// Converts an RR interval in milliseconds into a buffered (time, bpm) point and flags the
    /// graph for a rebuild.
    /// </summary>
    public void AddReading(double val)
    {
        // Created on the first call, which at the latest is Start's seed reading; this replaces
        // the buffer Awake made.
        if(readingsList == null)
        {
            readingsList = new List<Vector2>();
            rawReadings = new List<double>();
            readingsBuffer = new List<Vector2>();
        }

        // If the previous buffer was never merged, its points are dropped and the clock moves by
        // the accumulated merge shift, so new stamps continue from the beatTimer-aligned time.
        if (!readingsUpdate)
        {
            readingsBuffer.Clear();
            lastReadingTime += readingTimeOffset;
        }

        // Time stamps are the running sum of intervals. After the 666.67 ms seed the stamp is
        // about 0.667 s, and a following 500 ms interval gives 1.167 s.
        float currReadingTime = lastReadingTime + (float)val * 0.001f;
        lastReadingTime = currReadingTime;
        timeOffset = 0;
        Vector2 reading;
        Vector2 rawReading;
        // A zero interval is plotted as 0 bpm rather than divided by. Otherwise 60000 / ms gives
        // beats per minute: 800 ms gives 75.
        if (val == 0)
        {
            reading = new Vector2(currReadingTime, (float)val);
            rawReading = reading;
        }
        else
        {
            reading = new Vector2(currReadingTime, 60000/(float)val);
            rawReading = reading;
        }
        // Smoothing averages both coordinates with the previous smoothed point. A previous point
        // of (0.667, 90) and a new one of (1.167, 120) give (0.917, 105), which becomes the new
        // reference.
        if(lastReading != Vector2.zero)
        {
            Vector2 temp = reading;
            reading = (reading + lastReading) * 0.5f;
            lastReading = reading;
        }
        else {
            lastReading = reading;
        }
        readingsBuffer.Add(reading);
        // Keeps only the newest maxReadings points when several arrive before a merge.
        if (readingsBuffer.Count > maxReadings)
            readingsBuffer.RemoveAt(0);
        // The text shows unsmoothed bpm, newest first, and grows with every reading.
        readingsTxt = Mathf.RoundToInt(rawReading.y) + "\n" + readingsTxt;
        if(uiText != null)
        {
            uiText.text = "Readings:\n" + readingsTxt;
        }
        // Makes UpdateLine rebuild points from readings on its next frame.
        readingsUpdate = true;
    }

    /// <summary>
    /// With bpmTimer at 0, the next UpdateHoldLow call switches straight to UpdateBreatheIn and
    /// plays the inhale sound.
    /// </summary>
    public void RestartToBreatheIn()
    {
        if(bpmAnims != null)
        {
            for(int a =0; a < bpmAnims.Length; a++)
            {
                bpmAnims[a].TriggerStart();
            }
        }
        breathDel = UpdateHoldLow;
        bpmTimer = 0;
    }

    /// <summary>
    /// Unsubscribes the method that Start may have subscribed, so the reader no longer calls into a
    /// destroyed object.
    /// </summary>
    void OnDestroy()
    {
        HRVReader.RemoveRRDelegate(AddReading);
        if (s_graph == this)
            s_graph = null;
    }

    void Awake()
    {
        s_graph = this;

        if (s_widthTime > 5f)
            widthTime = s_widthTime;
        // Raises the reading cap to twice widthTime when it is lower.
        if (maxReadings < widthTime * 2)
            maxReadings = Mathf.CeilToInt(widthTime * 2);
        pses = new List<ParticlesEmmisionRate>();
        targetMinRead = minRead;
        targetMaxRead = maxRead;
        // Forcing makes the inspector range fill scaleY, offsetX and offsetY before any point is
        // mapped; unforced, the call would return early because nothing changes.
        TrySetScales(minRead, maxRead, true);
        if (psParent == null)
            psParent = transform;

        // With GlobalConsts.BPM = 6, a breath lasts 10 s, inhale and exhale take 4 s each, and
        // each hold lasts 1 s (half the breath minus 4 s).
        breathLength = 60f / GlobalConsts.BPM;
        breathInOutTime = breathLength * 0.4f;
        breathFullCol = new Color(1, 1, 1, 1);
        breathEndCol = new Color(1, 1, 1, 0);
        // Starting in the low hold with a zero timer moves the first frame straight into breathing
        // in.
        breathDel = UpdateHoldLow;
        bpmTimer = 0;

        readingsBuffer = new List<Vector2>();
    }
    // Use this for initialization
    void Start()
    {
        // Requires an object tagged Player that carries HRVWrapper; UpdateLineCol reads its HRV
        // every frame.
        hrvWrapper = GameObject.FindGameObjectWithTag("Player").GetComponent<HRVWrapper>();
        // Scales thickness by the object's x scale before InitLine uses it; UpdateLineCol later
        // derives the main line's width from this scaled value.
        thickness *= transform.localScale.x;
        InitLine();
        // The seed interval of 666.67 ms plots a first point at 90 bpm, so the line has data
        // before any sensor reading.
        AddReading(666.6666666666666);
        // Fake mode switches to generated readings and skips the subscription. Pulse-rate mode
        // also skips it and polls in Update instead.
        if(GlobalConsts.fakeHrvr)
        {
            debugMode = true;
        
        }else if(!usePulseRate)
        {
            HRVReader.AddRRDelegate(AddReading);
        }
        pointTrailSpd = -targetWidth / widthTime;
    }

    // Update is called once per frame
    void Update()
    {
        // Advances every frame whether or not data arrives; readings are aligned to this clock.
        beatTimer += Time.deltaTime;
        if (debugMode)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                // Picks a random interval in milliseconds between the two bounds and schedules the
                // next batch that many seconds later. Then it adds one to three copies of that
                // interval.
                debugTimer = UnityEngine.Random.Range(923.0769f, 500);
                timer += debugTimer / 1000f;
                int quantityToAdd = UnityEngine.Random.Range(1, 4);
                for(int a = 0; a < quantityToAdd; a++)
                {
                    AddReading(debugTimer);
                }
            }
        }else if (usePulseRate)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                // Polls once a second. 0 bpm is passed as a zero interval; otherwise bpm is turned
                // back into milliseconds (75 bpm becomes 800 ms), so AddReading recovers the same
                // bpm.
                timer += 1;
                int bpm = HRVReader.GetPulseRate();
                if (bpm == 0)
                {
                    AddReading(0);
                }else
                {
                    AddReading(60000d / (double) bpm);
                }
            }
        }
        UpdateLine();
        UpdateBPMPhases();
        UpdateLineCol();
        // Sets the animator speed once, on the first Update, scaled from GlobalConsts.BPM: 6
        // breaths per minute gives speed 1.
        if(!hasSetupLineSpd)
        {
            hasSetupLineSpd = true;
            if (bpmAnims != null)
            {
                foreach (AnimatorTriggerer at in bpmAnims)
                {
                    at.SetSpeed(GlobalConsts.BPM/6f);
                }
            }
        }
        // The sound cool-down counts down here and again inside UpdateCheckPlaySound, so while
        // active it drops by twice the frame time.
        if (changeSoundTimeBuffer > 0)
        {
            changeSoundTimeBuffer -= Time.deltaTime;
        }
        UpdateCheckPlaySound();
    }

    /// <summary>
    /// Builds all lines with room for four points per reading. lineMaterial, line2Material,
    /// hrvColors and both extra material arrays must be assigned.
    /// </summary>
    protected void InitLine()
    {
        theLine = new VectorLine("GraphLine", new List<Vector2>(new Vector2[maxReadings * 4]), lineMaterial.mainTexture, thickness, LineType.Continuous, Joins.Weld);

        // These settings are on Vectrosity's shared canvas, so the last graph to run InitLine
        // decides them for every line.
        VectorLine.canvas.sortingOrder = canvasSortingOrder;
        VectorLine.canvas.gameObject.layer = gameObject.layer;
        VectorLine.canvas.renderMode = RenderMode.WorldSpace;
        VectorLine.canvas.worldCamera = uiCamera;
        VectorLine.canvas.sortingLayerName = canvasLayer;
        theLine.material = lineMaterial;
        theLine.continuousTexture = true;
      

        the2ndLine = new VectorLine("Graph2ndLine", new List<Vector2>(new Vector2[maxReadings * 4]), line2Material.mainTexture, thickness2, LineType.Continuous, Joins.Fill);

        the2ndLine.material = line2Material;
        the2ndLine.textureScale = 5f;
        // The second line starts at the first HRV colour; UpdateLineCol replaces it from
        // hrvColors2 each frame.
        if (hrvColors.Length > 0)
            the2ndLine.color = hrvColors[0];

        // One inhale overlay per material. Each starts transparent (breathEndCol) until
        // UpdateBreatheIn fades it up.
        extraLines = new VectorLine[extraLineMaterial.Length];
        VectorLine tvl;
        for (int b = 0; b < extraLineMaterial.Length; b++)
        {
            tvl = new VectorLine("extraLine" + b, new List<Vector2>(new Vector2[maxReadings * 4]), extraLineMaterial[b].mainTexture, extraLineThickness, LineType.Continuous, Joins.Weld);
            tvl.maxWeldDistance = maxWeldDistance;
            tvl.material = extraLineMaterial[b];
            tvl.textureScale = 2;
            tvl.continuousTexture = false;
            tvl.color = breathEndCol;
            extraLines[b] = tvl;
        }

        // Exhale overlays; only UpdateBreatheOut changes their colour.
        extraLinesBO = new VectorLine[extraLineBOMaterial.Length];
        for (int b = 0; b < extraLineBOMaterial.Length; b++)
        {
            tvl = new VectorLine("extraLineBO" + b, new List<Vector2>(new Vector2[maxReadings * 4]), extraLineBOMaterial[b].mainTexture, extraLineBOThickness, LineType.Continuous, Joins.Weld);
            tvl.maxWeldDistance = maxWeldDistance;
            tvl.material = extraLineBOMaterial[b];
            tvl.textureScale = 2;
            tvl.continuousTexture = false;
            tvl.color = breathEndCol;
            extraLinesBO[b] = tvl;
        }

        // Spline that UpdateEndcapPath uses to move the end cap along recent readings.
        pathSpline = new VectorLine("endCapPath", new List<Vector2>(new Vector2[maxReadings]), null, 0.1f, LineType.Continuous, Joins.Weld);
        pathPoints = new List<Vector2>();
    }

    /// <summary>
    /// Rebuilds and draws every line for this frame, then places the end cap, the left-end marker
    /// and the optional guide wave.
    /// </summary>
    protected void UpdateLine()
    {
        // && binds tighter than ||, so this returns when readingsList is missing, or when both it
        // and the buffer are empty.
        if (readingsList == null || readingsList.Count == 0 && readingsBuffer.Count == 0) return;
        timeOffset += Time.deltaTime;
        if (pointsList == null)
        {
            pointsList = new List<Vector2>();
        }
        float scrollSpd = targetWidth / widthTime;
        if(readingsUpdate)
            RecalculatePoints();
        else
        {
            DoPointsTrailing();
        }

        // A spline needs at least two points.
        if (pointsList.Count < 2)
        {
            return;
        }
        Vector2 currPos = pointsList[pointsList.Count - 1];
        // First frame: the end cap starts at the right edge (local x = offsetX + targetWidth) at
        // the height of the newest point.
        if (lastPos == Vector3.zero)
        {
            Vector3 temp = transform.InverseTransformPoint(currPos);
            temp.x = offsetX + targetWidth;
            endCapFacing = lastPosTarget 
                = lastPos = transform.TransformPoint(temp);
        }else
        {
            // Later frames: the target stays at the right edge at the newest point's height. The
            // current position first drifts left at scroll speed and is then eased back toward the
            // target further down.
            Vector3 temp = transform.InverseTransformPoint(currPos);
            temp.x = offsetX + targetWidth;
            lastPosTarget = transform.TransformPoint(temp);
            lastPos.x -= Time.deltaTime * scrollSpd;

        }
        // Replaces the newest point with the end-cap position, so the line ends where the cap is
        // drawn.
        pointsList[pointsList.Count - 1] = lastPos;
        
        // First time, the left end goes to the left edge at local height 0. Afterwards its target
        // takes the oldest point's height at the left edge, and Insert adds it before the oldest
        // point.
        if(firstPos == Vector2.zero)
        {

            firstPosTarget = firstPos = transform.TransformPoint(Vector3.right * offsetX);
        }else
        {
            Vector3 temp = transform.InverseTransformPoint(pointsList[0]);
            temp.x = offsetX;
            firstPosTarget = transform.TransformPoint(temp);
        }
        pointsList.Insert(0, firstPos);
        // The spline is computed once on the main line, and its point list is handed to the other
        // lines so every overlay follows the same curve.
        theLine.MakeSpline(pointsList.ToArray());
        theLine.Draw();
        List<Vector2> theLineSpline = theLine.points2;
        the2ndLine.points2 = theLineSpline;
        the2ndLine.Draw();

        for (int a = 0; a < extraLines.Length; a++)
        {
            extraLines[a].points2 = theLineSpline;
            extraLines[a].Draw();
        }
        for (int a = 0; a < extraLinesBO.Length; a++)
        {
            extraLinesBO[a].points2 = theLineSpline;
            extraLinesBO[a].Draw();
        }
        if(endCapGO != null)
        {
            endCapGO.transform.position = lastPos;
        }
        UpdateParticleEdge();
        // One-time setup. It moves maskGO under the Vectrosity canvas and puts the main line's
        // canvas child inside it so the RectMask2D clips it. It keeps the mask for ToggleMask and
        // nulls maskGO so this does not repeat.
        if(maskGO != null)
        {
            Transform t = VectorLine.canvas.transform.Find(theLine.name);
            Debug.Log("Childcount " + VectorLine.canvas.transform.childCount);
            maskGO.transform.SetParent(VectorLine.canvas.transform);
            if(t != null)
            {
                t.transform.SetParent(maskGO.transform);
            }
            graphMask = maskGO.GetComponent<RectMask2D>();
            maskGO = null;
        }
        // Eases the end cap at endcapLerpSpd and the left end at a rate of 1. pointsList has
        // already used the old values, so the movement shows on the next frame.
        lastPos = Vector2.Lerp(lastPos, lastPosTarget, Time.deltaTime * endcapLerpSpd);
        firstPos = Vector2.Lerp(firstPos, firstPosTarget, Time.deltaTime);
        if(HRVGemGO != null)
        {
            HRVGemGO.transform.position = firstPos;
        }

        // Optional guide wave that repeats every 10 s of beatTimer. s spreads widthTime/10 cycles
        // across the width (4.5 cycles for widthTime 45). Its height spans (maxRead - minRead) *
        // scaleY, which is targetHeight, centred by offsetY. Requires guideLines[0].
        if(guidePoints != null)
        {
            float fullSinCircle = Mathf.PI * 2 * 0.1f;
            float s = Mathf.PI * 2 * (widthTime / 10f) / guidePoints.Count;
            float step = targetWidth / guidePoints.Count;
            Vector2 currPos2 = Vector2.zero;
            for(int a=0; a < guidePoints.Count; a++)
            {
                currPos2.x = offsetX + a * step;
                currPos2.y = (Mathf.Sin(beatTimer * fullSinCircle + a * s) + 1) * (maxRead - minRead) * scaleY / 2f + offsetY;
                guidePoints[a] = currPos2;
            }
            guideLines[0].MakeSpline(guidePoints.ToArray());
            guideLines[0].Draw();
        }
    }

    /// <summary>
    /// Merges buffered readings into readingsList, trims old ones, and maps each reading to a
    /// world-space point in pointsList. It also positions one particle emitter per point.
    /// </summary>
    protected void RecalculatePoints()
    {
        if(readingsBuffer != null && readingsBuffer.Count > 0)
        {
            float lastReadingListItemsTime = 0;
            if (readingsList.Count > 0)
            {
                Vector2 lastReadingListItem = readingsList[readingsList.Count - 1];
                lastReadingListItemsTime = lastReadingListItem.x;
            }
            // Shifts the whole batch so its newest reading lands at the current beatTimer. With
            // beatTimer 30 and a newest stamp of 12.5, every buffered point moves by 17.5 s.
            float timeBufferDiff = beatTimer - readingsBuffer[readingsBuffer.Count - 1].x;
            readingTimeOffset += timeBufferDiff;

            for (int a = 0; a < readingsBuffer.Count; a++)
            {
                Vector2 r = readingsBuffer[a];
                r.x += timeBufferDiff;
                // Only points later than the last stored reading are appended, which keeps
                // readingsList in time order.
                if (r.x > lastReadingListItemsTime)
                {
                    readingsList.Add(r);
                }
            }
            readingsBuffer.Clear();
        }
        if (readingsList.Count > maxReadings)
            readingsList.RemoveRange(0, readingsList.Count - maxReadings);

        Vector2 currReading = Vector2.zero;
        // findPoint is the time at the left edge. With widthTime 45, targetWidth 5 and beatTimer
        // 100, t = 100 maps to x = 2.5 (right edge) and t = 55 to x = -2.5 (left edge).
        float findPoint = beatTimer - widthTime;
        float scrollSpd = targetWidth / widthTime;
        float maxMinDiff = minRead;
        int maxIdx = Mathf.FloorToInt(maxReadings * 0.5f);

        // Seeds for the observed range, replaced by any reading below 999 or above 1. The range
        // includes readings this pass later drops off the left edge.
        float minReadTemp = 999f;
        float maxReadTemp = 1;
        Vector3 prevPoint = Vector3.zero;
        Vector3 leftPoint = Vector3.zero;
        Vector3 scaleMod = Vector3.one;
        Vector3 origPoint = Vector3.zero;
        ParticlesEmmisionRate pe;
        pointsList.Clear();
        float rangeMod = (maxRead + minRead) * 0.5f - maxMinDiff;
        for (int a = 0; a < readingsList.Count; a++)
        {
            if (a < readingsList.Count)
            {
                currReading = readingsList[a];
                if (minReadTemp > readingsList[a].y)
                    minReadTemp = readingsList[a].y;
                if (maxReadTemp < readingsList[a].y)
                    maxReadTemp = readingsList[a].y;
                currReading.x = (currReading.x - findPoint) * scrollSpd + offsetX;
                // With minRead 40, maxRead 120 and targetHeight 4, scaleY is 0.05 and offsetY is
                // -2, so 80 bpm maps to 0, the vertical centre.
                currReading.y = (currReading.y - maxMinDiff) * scaleY + offsetY;
                // origPoint keeps local graph coordinates for the emitters; pointsList gets world
                // coordinates.
                origPoint = currReading;
                currReading = transform.TransformPoint(currReading);
            }

            // Drops readings that have scrolled past the left edge, but always keeps the last one.
            // Each removal re-maps the reading that slides into index a.
            while (a + 1 < readingsList.Count && findPoint > readingsList[a].x)
            {
                readingsList.RemoveAt(a);
                currReading = readingsList[a];
                currReading.x = (currReading.x - findPoint) * scrollSpd + offsetX;
                currReading.y = (currReading.y - maxMinDiff) * scaleY + offsetY;
                origPoint = currReading;
                currReading = transform.TransformPoint(currReading);
                // For each dropped reading, the emitter at index a is stopped and returned to the
                // pool, and one entry is removed from the front of pses.
                if (psPrefab != null && pses.Count > a)
                {
                    pe = pses[a];
                    pe.SetEmission(false);
                    pses.RemoveAt(0);
                    ObjectPooling.S_ReturnObjToPool(pe.gameObject);
                }
            }

            rangeMod = currReading.y;
            pointsList.Add(currReading);
            // The first point uses itself as the previous point, so its emitter has zero length.
            if (prevPoint == Vector3.zero)
            {
                prevPoint = origPoint;
            }
            if (psPrefab != null)
            {
                // Takes emitters from the pool until there is one per point, then reuses them by
                // index.
                if (pses.Count <= a)
                {
                    GameObject go = ObjectPooling.S_GetObjFromPool(psPrefab);
                    go.transform.SetParent(psParent);
                    go.transform.localEulerAngles = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    pe = go.GetComponent<ParticlesEmmisionRate>();
                    pe.SetEmission(true);
                    pses.Add(pe);
                }
                else
                {
                    pe = pses[a];
                }
                // Each emitter sits at its point, faces the previous point and is stretched along
                // x to the segment length in psParent space. Its emission scales with that length.
                pe.transform.localPosition = origPoint;
                pe.transform.right = prevPoint - origPoint;
                scaleMod.x = psParent.InverseTransformVector(prevPoint - origPoint).magnitude;
                pe.transform.localScale = scaleMod;
                pe.SetEmissionScale(scaleMod.x);
                prevPoint = origPoint;
            }
        }
        // Moves each bound at most one graphStep toward the range seen in this pass.
        TrySetScales(minReadTemp, maxReadTemp);
    }

    /// <summary>
    /// Eases the HRV fraction toward hrvWrapper.HRV, by Time.deltaTime * 5 of the gap per frame,
    /// and sets both main lines' colour and width from it.
    /// </summary>
    protected void UpdateLineCol()
    {
        float currHRV = hrvWrapper.HRV;
        currHrvFrac = Mathf.Lerp(currHrvFrac, currHRV, Time.deltaTime * 5);
        float interLerp;
        // Bands are [0, 0.2], (0.2, 0.3], (0.3, 0.4], (0.4, 0.6] and above 0.6. interLerp is the
        // position inside the band: 0.25 gives (0.25 - 0.2) / 0.1 = 0.5.
        if (currHrvFrac <= 0.2f)
        {
            interLerp = currHrvFrac / 0.2f;
        }else if(currHrvFrac <= 0.3f)
        {
            interLerp = (currHrvFrac - 0.2f) / 0.1f;
        }else if (currHrvFrac <= 0.4f)
        {
            interLerp = (currHrvFrac - 0.3f) / 0.1f;
        }else if (currHrvFrac <= 0.6f)
        {
            interLerp = (currHrvFrac - 0.4f) / 0.2f;
        }else
        {
            interLerp = (currHrvFrac - 0.6f) / 0.4f;
        }
        Color col;
        if (the2ndLine != null)
        {
            // Blended mode lerps between neighbouring hrvColors2 entries (0.25 lands halfway
            // between [1] and [2]). Above 0.6 it holds entry 4, so five colours are needed.
            if (!strictCol)
            {
                if (currHrvFrac <= 0.2f)
                {
                    col = Color.Lerp(hrvColors2[0], hrvColors2[1], interLerp);
                }
                else if (currHrvFrac <= 0.3f)
                {
                    col = Color.Lerp(hrvColors2[1], hrvColors2[2], interLerp);
                }
                else if (currHrvFrac <= 0.4f)
                {
                    col = Color.Lerp(hrvColors2[2], hrvColors2[3], interLerp);
                }
                else if (currHrvFrac <= 0.6f)
                {
                    col = Color.Lerp(hrvColors2[3], hrvColors2[4], interLerp);
                }
                else
                {
                    col = hrvColors2[4];
                }
            }
            else
            {
                // Strict mode uses the flat colour of each band.
                if (currHrvFrac <= 0.2f)
                {
                    col = hrvColors2[0];
                }
                else if (currHrvFrac <= 0.3f)
                {
                    col = hrvColors2[1];
                }
                else if (currHrvFrac <= 0.4f)
                {
                    col = hrvColors2[2];
                }
                else if (currHrvFrac <= 0.6f)
                {
                    col = hrvColors2[3];
                }
                else
                {
                    col = hrvColors2[4];
                }
            }
            the2ndLine.color = col;
            // Width grows linearly from thickness2Min at 0 to thickness2 at 1; the fraction is not
            // clamped.
            the2ndLine.lineWidth = thickness2Min + (thickness2 - thickness2Min) * currHrvFrac;
        }
        if(theLine != null)
        {
            if (!strictCol)
            {
                if (currHrvFrac <= 0.2f)
                {
                    col = Color.Lerp(hrvColors[0], hrvColors[1], interLerp);
                }
                else if (currHrvFrac <= 0.3f)
                {
                    col = Color.Lerp(hrvColors[1], hrvColors[2], interLerp);
                }
                else if (currHrvFrac <= 0.4f)
                {
                    col = Color.Lerp(hrvColors[2], hrvColors[3], interLerp);
                }
                else if (currHrvFrac <= 0.6f)
                {
                    col = Color.Lerp(hrvColors[3], hrvColors[4], interLerp);
                }
                else
                {
                    col = hrvColors[4];
                }
            }
            else
            {
                // The main line's strict bands differ: up to 0.4, 0.6, 0.8 and above, using
                // entries 0 to 3, with the first forced opaque.
                if (currHrvFrac <= 0.4f)
                {
                    col = hrvColors[0];
                    col.a = 1;
                }
                else if (currHrvFrac <= 0.6f)
                {
                    col = hrvColors[1];
                }
                else if (currHrvFrac <= 0.8f)
                {
                    col = hrvColors[2];
                }
                else
                {
                    col = hrvColors[3];
                }
            }
            theLine.color = col;
            // Same linear width rule, using the object-scaled thickness from Start.
            theLine.lineWidth = thicknessMin + (thickness - thicknessMin) * currHrvFrac;
        }
    }

    /// <summary>
    /// Merges buffered readings into pathPoints rather than readingsList, then moves the end cap
    /// along pathSpline. Each path point it passes goes to readingsList.
    /// </summary>
    protected void UpdateEndcapPath()
    {
        // Runs once per new batch and clears readingsUpdate, so UpdateLine switches to scrolling
        // until the next AddReading.
        if (readingsUpdate)
        {
            readingsUpdate = false;
            int prevCount = pathPoints.Count;
            if (readingsBuffer != null && readingsBuffer.Count > 0)
            {
                float prevPathPointTime = 0;
                if (readingsList.Count > 0)
                {
                    Vector2 prevPathPoint = pathPoints[readingsList.Count-1];
                    prevPathPointTime = prevPathPoint.x;
                }
                // Same batch shift as in RecalculatePoints.
                float timeBufferDiff = beatTimer - readingsBuffer[readingsBuffer.Count - 1].x;
                readingTimeOffset += timeBufferDiff;

                for (int a = 0; a < readingsBuffer.Count; a++)
                {
                    Vector2 r = readingsBuffer[a];
                    r.x += timeBufferDiff;
                    if (r.x > prevPathPointTime)
                    {
                        pathPoints.Add(r);
                    }
                }
                readingsBuffer.Clear();
            }
            // Removes path points already handed over and rescales progress to the shorter path.
            // With 10 points, 3 consumed and progress 0.5, delPercent is 0.3 and progress becomes
            // (0.5 - 0.3) / 0.7 ≈ 0.29.
            if (currPathIdx > 0 && pathPoints.Count > 0)
            {
                float delPercent = (float) currPathIdx / (float) prevCount;
                currPath01 = (currPath01 - delPercent) / (1f - delPercent);
                pathPoints.RemoveRange(0, currPathIdx);
                currPathIdx = 0;
            }
            // Rescales progress for newly added points: going from 10 to 12 points divides it by
            // 1.2. The hand-over threshold is reset to 1 / count.
            float percentageAdded = ((float)pathPoints.Count - (float)prevCount) / (float)prevCount;
            currPath01 = currPath01 / (1f + percentageAdded);
            nextPath01Check = 1f / pathPoints.Count;
           
            if (pathPoints.Count > 1)
            {
                pathSpline.MakeSpline(pathPoints.ToArray());
            }
        }
        // With no path yet, the oldest reading seeds it. A single point cannot form a spline, so
        // the method stops there.
        if (pathPoints.Count == 0 && readingsList.Count > 0)
        {
            pathPoints.Add(readingsList[0]);
        }
        if (pathPoints.Count == 1)
            return;

        // Progress eases toward 1. Each time it crosses the threshold, the next path point is
        // appended to readingsList, the threshold moves one point's share further, and the points
        // are rebuilt.
        currPath01 = Mathf.Lerp(currPath01, 1f, endcapLerpSpd * Time.deltaTime);
        if (currPath01 >= nextPath01Check)
        {
            currPathIdx++;
            readingsList.Add(pathPoints[currPathIdx]);
            nextPath01Check += (1f / pathPoints.Count);
            RecalculatePoints();
        }

        // Maps the end-cap target with the same x and y formulas as RecalculatePoints, using
        // minRead as the base.
        float scrollSpd = targetWidth / widthTime;
        lastPosTarget = pathSpline.GetPoint01(currPath01);
        lastPosTarget.x = (lastPosTarget.x - ((beatTimer - widthTime))) * scrollSpd + offsetX;
        lastPosTarget.y = (lastPosTarget.y  - minRead)* scaleY + offsetY;
    }

    /// <summary>
    /// Moves every plotted point and path point left by targetWidth / widthTime per second (about
    /// 0.11 units per second for width 5 over 45 s). This keeps the line scrolling between
    /// readings.
    /// </summary>
    protected void DoPointsTrailing()
    {
        float scrollAmt = Time.deltaTime * -targetWidth / widthTime;
        Vector2 currPoint;
        for(int a = 0; a < pointsList.Count; a++)
        {
            currPoint = pointsList[a];
            currPoint.x += scrollAmt;
            pointsList[a] = currPoint;
        }
        if (pathPoints != null)
        {
            for (int a = 0; a < pathPoints.Count; a++)
            {
                currPoint = pathPoints[a];
                currPoint.x += scrollAmt;
                pathPoints[a] = currPoint;
            }
        }
    }
    /// <summary>
    /// The four phases chain HoldLow, BreatheIn, HoldHigh, BreatheOut and back, and together last
    /// breathLength.
    /// </summary>
    protected void UpdateBPMPhases()
    {
        if(breathDel != null)
        {
            breathDel();
        }
    }

    /// <summary>
    /// Inhale phase lasting breathInOutTime; only the extraLines are recoloured.
    /// </summary>
    protected void UpdateBreatheIn()
    {
        bpmTimer -= Time.deltaTime;
        if(bpmTimer < 0)
        {
            // Adding to the negative leftover keeps the phases from drifting. The high hold lasts
            // half a breath minus the inhale; the overlay goes transparent and the inhale sound
            // stops.
            bpmTimer += (breathLength * 0.5f) - breathInOutTime;
            targetCol = breathEndCol;
            breathDel = UpdateHoldHigh;
            if(playSound)
                SoundManager.StopInhale();
        }else if (bpmTimer > breathInOutTime - fadeTime)
        {
            // bpmTimer counts down, so the first fadeTime seconds fade in and the last fadeTime
            // seconds fade out. With 4 s and fadeTime 2, bpmTimer 3.5 gives a blend of 0.25 and
            // bpmTimer 1 gives 0.5. When the phase is shorter than two fades, the fade-in branch
            // wins.
            targetCol = Color.Lerp(breathEndCol, breathFullCol, (breathInOutTime - bpmTimer) / fadeTime);
        }
        else if(bpmTimer < fadeTime)
        {
            targetCol = Color.Lerp(breathEndCol, breathFullCol, (bpmTimer) / fadeTime);
        }
        else
        {
            targetCol = breathFullCol;
        }

        for (int a = 0; a < extraLines.Length; a++)
        {
            extraLines[a].color = targetCol;
        }
    }
    /// <summary>
    /// High hold makes no colour change. On expiry it starts the exhale, whose sound index comes
    /// from the gem colour of the current HRV.
    /// </summary>
    protected void UpdateHoldHigh()
    {
        bpmTimer -= Time.deltaTime;
        if (bpmTimer < 0)
        {
            bpmTimer += breathInOutTime;
            breathDel = UpdateBreatheOut;
            if (playSound)
                SoundManager.PlayExhale((int)CardBase.GetGemCol(hrvWrapper.HRV));
        }
    }
    
    /// <summary>
    /// Mirror of UpdateBreatheIn for the extraLinesBO overlays. On expiry it enters the low hold
    /// and stops the exhale sound.
    /// </summary>
    protected void UpdateBreatheOut()
    {
        bpmTimer -= Time.deltaTime;
        if (bpmTimer < 0)
        {
            bpmTimer += (breathLength * 0.5f) - breathInOutTime;
            targetCol = breathEndCol;
            breathDel = UpdateHoldLow;
            if(playSound)
                SoundManager.StopExhale();
        }
        else if (bpmTimer > breathInOutTime - fadeTime)
        {
            targetCol = Color.Lerp(breathEndCol, breathFullCol, (breathInOutTime - bpmTimer) / fadeTime);
        }
        else if (bpmTimer < fadeTime)
        {
            targetCol = Color.Lerp(breathEndCol, breathFullCol, (bpmTimer) / fadeTime);
        }
        else
        {
            targetCol = breathFullCol;
        }

        for (int a = 0; a < extraLinesBO.Length; a++)
        {
            extraLinesBO[a].color = targetCol;
        }
    }

    /// <summary>
    /// Low hold; on expiry it starts the inhale and plays the inhale sound for the current gem
    /// colour.
    /// </summary>
    protected void UpdateHoldLow()
    {
        bpmTimer -= Time.deltaTime;
        if (bpmTimer < 0)
        {
            bpmTimer += breathInOutTime;
            breathDel = UpdateBreatheIn;
            if(playSound)
                SoundManager.PlayInhale((int)CardBase.GetGemCol(hrvWrapper.HRV));
        }
    }

    /// <summary>
    /// Moves minRead and maxRead toward the given range by at most graphStep each, then recomputes
    /// scales and offsets when either changed or when forced.
    /// </summary>
    protected void TrySetScales(float min, float max, bool force = false)
    {
        if (!force && !variableMinMaxRead)
            return;
        float minR = minRead;
        float maxR = maxRead;
        // With graphStep 20 and a range of 40 to 120, a minimum of 35 lowers minRead to 20, and a
        // minimum of 70 raises it to 60. A maximum of 130 lifts maxRead to 140, and 90 lowers it
        // to 100. Readings far outside the range need several calls.
        if (min < minRead)
        {
            minRead -= graphStep;
        }else
        {
            if((min - minRead) > graphStep)
                minRead += graphStep;
        }
        if(max > maxRead)
        {
            maxRead += graphStep;
        }else
        {
            if(maxRead - max > graphStep)
                maxRead -= graphStep;
        }
        if (!force && maxRead == maxR && minR == minRead)
            return;
        
        targetMinRead = minRead;
        targetMaxRead = maxRead;

        currRange = maxRead - minRead;
        // Maps the bpm range onto targetHeight: a range of 40 to 120 with height 4 gives 0.05. The
        // offsets then centre the rectangle on the transform.
        scaleY = targetHeight / (maxRead - minRead);
        scaleX = targetWidth / maxReadings;

        if (frame != null)
            framePos = frame.transform.position;

        offsetX = -(targetWidth) * 0.5f;
        offsetY = -currRange * 0.5f * scaleY;

        // The labels show the bounds with one decimal place.
        if (txtMax != null)
            txtMax.text = string.Format("{0:N1}", maxRead);
        if (txtMin != null)
            txtMin.text = string.Format("{0:N1}", minRead);
    }

    protected void UpdateRange()
    {
        if (minRead == targetMinRead && maxRead == targetMaxRead)
            return;
        
    }

    protected void UpdateParticleEdge()
    {
    }

    protected float gemThresholdUp = -1;
    protected float gemThresholdDown = -1;
    protected float[] gemThresholds;
    public SoundObject[] changeGemSounds;
    protected float changeSoundTimeBuffer = 0;
    /// <summary>
    /// Plays a gem-change sound when the smoothed HRV leaves its current threshold band, then waits
    /// out a 1.5 s cool-down.
    /// </summary>
    protected void UpdateCheckPlaySound()
    {
        if(changeSoundTimeBuffer > 0)
        {
            changeSoundTimeBuffer -= Time.deltaTime;
            return;
        }
        // Both bounds are -1 only before the first pass, so the thresholds are loaded from
        // CardBase once.
        if(gemThresholdDown == gemThresholdUp && gemThresholdUp == -1)
        {
            gemThresholds = CardBase.GetGemThresholds();
        }
        // Stays quiet while the value is inside [down, up).
        if (!playSound || changeGemSounds == null || changeGemSounds.Length == 0 || (currHrvFrac >= gemThresholdDown && currHrvFrac < gemThresholdUp))
            return;
        // An up bound of -1 means no band is known yet (first pass, or value below the first
        // threshold), so no sound plays. Otherwise rising past the band plays the sound for the
        // new gem colour, and falling plays entry 0.
        if (gemThresholdUp != -1)
        {
            int idx = 0;
            if (currHrvFrac >= gemThresholdUp)
            {
                idx = (int)CardBase.GetGemCol(currHrvFrac);
            }
            if (idx >= 0 && idx < changeGemSounds.Length)
            {
                SoundManager.PlayAudio(changeGemSounds[idx]);
            }
            changeSoundTimeBuffer = 1.5f;
        }
        // down becomes the highest threshold the value exceeds, and up the next threshold, or 1
        // above the last. Thresholds 0.2, 0.4, 0.6 with value 0.5 give 0.4 to 0.6. The scan stops
        // at the first threshold not exceeded.
        gemThresholdDown = 0;
        gemThresholdUp = -1;
        float cf = currHrvFrac;
        for (int a = 0; a < gemThresholds.Length; a++)
        {
            if (cf > gemThresholds[a])
            {
                gemThresholdDown = gemThresholds[a];
                if (a + 1 >= gemThresholds.Length)
                {
                    gemThresholdUp = 1;
                }
                else
                {
                    gemThresholdUp = gemThresholds[a + 1];
                }
            }
            else
            {
                break;
            }
        }
    }
}
