// Stand-in for the TextMesh Pro plug-in's TMP_Text (plug-in not rebuilt): a text component that keeps
// the text set on it and draws nothing.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}
}
