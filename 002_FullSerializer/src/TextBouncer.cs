/*
 * Puts a legacy TextMesh, a UI Text and TextMesh Pro text behind one text property and passes
 * animation calls on to a set of AnimatorTriggerer components. Writes go to every assigned text
 * field, including the subTMPro copies. Reads and positions return the first assigned field in a
 * fixed order, and that order differs between methods.
 */
using UnityEngine;

public class TextBouncer : MonoBehaviour
{
    public AnimatorTriggerer[] animTrigs;

    public TextMesh textMesh;
    public UnityEngine.UI.Text uiText;

    public TMPro.TMP_Text textMeshPro;
    public TMPro.TMP_Text[] subTMPro;

    public AnimController animController;

    public bool autoResize;

    public GameObject altGO;

    protected int oriFontSize;

    public virtual string text
    {
        get { return GetText(); }
        set { SetText(value); }
    }

    public virtual bool richText
    {
        // Only the TextMesh is read or set; the value is false when there is none.
        get { return textMesh != null && textMesh.richText; }
        set { if (textMesh != null) textMesh.richText = value; }
    }

    // Use this for initialization
    void Awake()
    {
        if (uiText != null && autoResize)
        {
            // The font size set in the editor becomes the best-fit cap, so auto-resize can only
            // shrink the text.
            uiText.resizeTextMaxSize = uiText.fontSize;
            uiText.resizeTextForBestFit = true;
        }
    }

    public Transform GetTextTrans()
    {
        if (uiText != null)
            return uiText.transform;
        if (textMeshPro != null)
            return textMeshPro.transform;
        // Checks UI text, then TMP, then TextMesh, an order that differs from GetText and
        // GetTextPos.
        return textMesh.transform;
    }

    public Vector3 GetTextPos()
    {
        if (uiText != null)
            return uiText.transform.position;

        if (textMesh != null)
            return textMesh.transform.position;

        if (textMeshPro != null)
            return textMeshPro.transform.position;

        // Falls back to this object's position when no text is assigned.
        return transform.position;
    }

    public void SetPlayBool(bool val)
    {
        if (animTrigs == null)
            return;

        if (val)
        {
            foreach (AnimatorTriggerer animTrig in animTrigs)
                animTrig.BoolPlayTrue(string.Empty);
        }
        else
        {
            foreach (AnimatorTriggerer animTrig in animTrigs)
                animTrig.BoolPlayFalse(string.Empty);
        }
    }

    public string GetText()
    {
        // Checks TextMesh, then UI, then TMP, and returns an empty string when none is assigned.
        if (textMesh != null)
            return textMesh.text;
        if (uiText != null)
            return uiText.text;
        if (textMeshPro != null)
            return textMeshPro.text;
        return string.Empty;
    }

    public virtual void SetText(string txt)
    {
        if (textMesh != null)
            textMesh.text = txt;
        if (uiText != null)
            uiText.text = txt;
        if (textMeshPro != null)
            textMeshPro.text = txt;

        // Null entries in subTMPro are skipped.
        if(subTMPro != null && subTMPro.Length > 0)
        {
            foreach (TMPro.TMP_Text t in subTMPro)
                if (t != null)
                    t.text = txt;
        }
    }

    public void TrigAnimStart()
    {
        if (animTrigs == null)
            return;

        foreach (AnimatorTriggerer animTrig in animTrigs)
            animTrig.TriggerStart();
    }

    public void TrigAnimEnd()
    {
        if (animTrigs == null)
            return;

        foreach (AnimatorTriggerer animTrig in animTrigs)
            animTrig.TriggerEnd();
    }
}
