/*
 * Sets the fill amount of an Image, with Awake defaulting to the Image on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageFiller : MonoBehaviour {
	public Image targetImg;

	public void SetFill(float frac){
		if(targetImg == null) return;
		targetImg.fillAmount = frac;
	}

	void Awake(){
		if(targetImg == null) targetImg = GetComponent<Image>();
	}
}
