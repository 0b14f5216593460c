/*
 * Fades whichever SpriteRenderer, UI Image or UI Text sits on the same object between its starting
 * color and fadeOutColor. Awake records the starting color and can snap to the faded color at
 * once. FadeIn and FadeOut set a start color, a target color and a countdown. Update lowers that
 * countdown each frame and interpolates each component's color by how much of the fade time has
 * passed. A FadeOut requested while a fade is running is held and started by Update once the
 * countdown reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

// Fades a sprite, UI image or UI text in and out.

public class ColorFader : MonoBehaviour 
{
    public float startFadeOutTime = 0.5f;
    public float startFadeInTime = 0.5f;

    protected float startTime = 0.1f;
    public Color fadeOutColor;
    public bool startFadeOut;
    public bool fadeInOnStart;
    public bool fadeOutOnStart;
    public bool useMoveTimeScale;

	protected Color startColor;
    protected float timer;
    protected Color targetColor;
    protected Color colorStart;
    protected bool waitForFade;
    protected float waitForFadeVal = 0.5f;

    protected SpriteRenderer sr;
    protected Image uiImage;
    protected Text uiText;

    /// <summary>
    /// True when the last requested direction is toward startColor; Awake or Reset with
    /// startFadeOut, or FadeOut, set it false.
    /// </summary>
    protected bool isIn = true;

    /// <summary>
    /// While faded in, this also replaces colorStart and, if idle, gives timer a small positive
    /// value so Update runs again next frame.
    /// </summary>
    public void SetStartColor(Color val)
    {
        startColor = val;
        if (isIn)
        {
            colorStart = val;
            if (timer <= 0)
                timer = 0.01f;
        }
    }
    public void SetTargetColor(Color val)
    {
        fadeOutColor = val;
    }

    public bool GetIsIn()
    {
        return isIn;
    }

    public void FadeIn(float time = 0.5f)
    {
        FadeIn(time, false);
    }
    public void FadeIn(float time, bool fromZero)
    {
        gameObject.SetActive(true);
        // startTime is the divisor in Update's interpolation, so it is floored at 0.1 while timer
        // keeps the requested time.
        startTime = timer = time;

        if (startTime <= 0.1f)
            startTime = 0.1f;
        
        targetColor = startColor;

        if (fromZero)
        {
            if (sr != null)
                sr.color = fadeOutColor;
            if (uiImage != null)
                uiImage.color = fadeOutColor;
            if (uiText != null)
                uiText.color = fadeOutColor;
        }
        
        colorStart = fadeOutColor;

        isIn = true;

        // A zero or negative time still leaves timer positive, so the next Update runs and applies
        // the target color.
        if (time <= 0)
            timer = 0.01f;
    }
    public void FadeOut(float time = 0.5f, bool waitIn = true )
    {
        // With waitIn, a fade still running makes this request wait; Update starts it with the
        // stored time once timer hits zero.
        if(waitIn)
            if (timer > 0)
            {
                waitForFade = true;
                waitForFadeVal = time;
                return;
            }
        startTime = timer = time;

        if (startTime <= 0.1f)
            startTime = 0.1f;

        targetColor = fadeOutColor;

        // When several components exist, the last one checked (Text, then Image, then
        // SpriteRenderer) supplies colorStart.
        if (sr != null)
            colorStart = sr.color;
        if (uiImage != null)
            colorStart = uiImage.color;
        if (uiText != null)
            colorStart = uiText.color;

        isIn = false;

        if (time <= 0)
            timer = 0.01f;
    }

    /// <summary>
    /// Puts the startFadeOut state back, cancels any running or queued fade, then fades in again if
    /// fadeInOnStart is set.
    /// </summary>
    public void Reset()
    {
        if (startFadeOut)
        {
            if (sr != null)
            {
                sr.color = fadeOutColor;
                isIn = false;
            }
            if (uiImage != null)
            {
                uiImage.color = fadeOutColor;
                isIn = false;
            }
            if (uiText != null)
            {
                uiText.color = fadeOutColor;
                isIn = false;
            }
        }

        timer = 0;
        waitForFade = false;

        if (fadeInOnStart)
            FadeIn(startFadeInTime);
    }

    /// <summary>
    /// Each component found overwrites startColor, so with several present the Text color wins.
    /// </summary>
    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            startColor = sr.color;
            if (startFadeOut)
            {
                sr.color = fadeOutColor;
                isIn = false;
            }
        }
        uiImage = GetComponent<Image>();
        if (uiImage != null)
        {
            startColor = uiImage.color;
            if (startFadeOut)
            {
                uiImage.color = fadeOutColor;
                isIn = false;
            }
        }

        uiText = GetComponent<Text>();
        if (uiText != null)
        {
            startColor = uiText.color;
            if (startFadeOut)
            {
                uiText.color = fadeOutColor;
                isIn = false;
            }
        }
    }
	// Use this for initialization
    void Start()
    {
        if (fadeInOnStart)
            FadeIn(startFadeInTime);
        if (fadeOutOnStart)
            FadeOut(startFadeOutTime);
    }

	// Update is called once per frame
    void Update()
    {
        if (timer <= 0)
        {
            if (waitForFade)
            {
                waitForFade = false;
                FadeOut(waitForFadeVal);
            }
            return;
        }
        // Each present component subtracts the frame time again, so timer drops once per component
        // every frame.
        if (sr != null) 
        {
            if (useMoveTimeScale)
                timer -= Time.deltaTime * GlobalConsts.moveTimescale;
            else
                timer -= Time.deltaTime;
            if (timer <= 0)
                timer = 0;
            // Fraction done is 1 - timer/startTime; with startTime 1 and timer 0.25 the color sits
            // 75% of the way to targetColor.
            sr.color = Color.Lerp(colorStart, targetColor, 1 - timer / startTime);
        }
        if (uiImage != null)
        {
            if (useMoveTimeScale)
                timer -= Time.deltaTime * GlobalConsts.moveTimescale;
            else
                timer -= Time.deltaTime;
            if (timer <= 0)
                timer = 0;
            uiImage.color = Color.Lerp(colorStart, targetColor, 1 - timer / startTime);
        }
        if (uiText != null)
        {
            if (useMoveTimeScale)
                timer -= Time.deltaTime * GlobalConsts.moveTimescale;
            else
                timer -= Time.deltaTime;
            if (timer <= 0)
                timer = 0;
            uiText.color = Color.Lerp(colorStart, targetColor, 1 - timer / startTime);
        }
    }
}
