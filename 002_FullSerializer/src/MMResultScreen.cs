/*
 * Shows a final score on an active panel, pauses the game through GlobalConsts.gamePause and logs
 * the panel and score. The back action reopens the breath setter and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MMResultScreen : MonoBehaviour {

    public Text scoreText;
    public MMBreathSetter breathSetter;
    protected int score;


    public void ShowScreen(int score) {
        gameObject.SetActive(true);
        scoreText.text = score.ToString();
        GlobalConsts.gamePause = true;
        CachedDataLogging.SetEventDict ("CurrPanel", "Result");
        CachedDataLogging.SetEventDict ("MagicScore", score.ToString ());
    }

    public void OnBackToBreathSetter() {
        breathSetter.ShowScreen();
        gameObject.SetActive(false);
    }
}
