/*
 * Treats the text already on its text components at Start as format patterns, and SetText puts the
 * given string into each pattern as {0}.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextBouncerStrFormat : TextBouncer {

    protected List<string> subFormat;
    /// <summary>
    /// Until Start reads a pattern, "{0}" passes the text through unchanged.
    /// </summary>
    protected string mainFormat = "{0}";

    // Use this for initialization
    void Start () {
	    if (textMesh != null) {
            mainFormat = textMesh.text;
        } else if (uiText != null) {
            mainFormat = uiText.text;
        }
        // A TextMeshPro pattern overrides one taken from textMesh or uiText.
        if (textMeshPro != null) {
            mainFormat = textMeshPro.text;
        }
        if (subTMPro != null && subTMPro.Length > 0) {
            subFormat = new List<string>();
            for (int i = 0; i < subTMPro.Length; i++) {
                subFormat.Add( subTMPro[i].text );
            }
        }
    }

    public override void SetText(string txt ) {
        string mainTxt = string.Format( mainFormat, txt );

        if (textMesh != null) {
            textMesh.text = mainTxt;
        }
        if (uiText != null) {
            uiText.text = mainTxt;
        }
        if (textMeshPro != null) {
            textMeshPro.text = mainTxt;
        }
        // Each sub text uses its own pattern at the same index, and any sub text without a pattern
        // gets the raw string.
        if (subTMPro != null && subTMPro.Length > 0) {
            int i = 0;
            foreach (TMPro.TMP_Text s in subTMPro) {
                if (subFormat.Count > i) {
                    mainTxt = string.Format( subFormat[i], txt );
                } else {
                    mainTxt = txt;
                }

                if (s != null) {
                    s.text = mainTxt;
                }
                i++;
            }
        }
    }

    void Update() {

    }

}
