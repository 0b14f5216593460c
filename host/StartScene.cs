// The start: the game's first scene ("StartScene", where HRVReader checks that it is on the connection screen),
// put in place as the engine loads a scene: each object is made inactive, its components added and their scene
// references set, the rest filled with blank placeholders, then the objects are activated (Awake, OnEnable);
// Start runs on the next frame.
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

public class StartScene
{
	public SplashScreenAnim Splash;
	public ElvaNoController ElvaNo;
	public GameObject Logging;          // DataLogging, CachedDataLogging and DataLoggingEvents; survives scene loads
	public HRVReader Reader;
	public CotSHRMConnectAnim ConnectAnim;
	public CotSLoginInit Login;
	public PrivatePolicy Policy;
	public CloseAppTimer QuitPanel;
	public DebugPlayerUI DebugUI;

	// tutorialHook: CotSLoginInit's tutorial hook is linked; a player with fewer than 8 cards is then sent by it
	// straight to the tutorial scene, before the sensor. Left out, a new player gets the default cards and deck.
	public static StartScene Build(bool tutorialHook = false)
	{
		var s = new StartScene();

		GameObject cam = Inactive("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();

		s.Logging = Inactive("DataLogging");
		s.Logging.AddComponent<DataLogging>();
		s.Logging.AddComponent<CachedDataLogging>();
		s.Logging.AddComponent<DataLoggingEvents>();

		// The game's log panel: CotSLoginInit reports each login step to it (DebugPlayerUI.AddSystemText).
		GameObject debugUI = Inactive("DebugPlayerUI");
		s.DebugUI = Filled(debugUI.AddComponent<DebugPlayerUI>());

		GameObject sound = Inactive("SoundManager");
		Filled(sound.AddComponent<SoundManager>());

		GameObject loader = Inactive("SceneLoader");
		loader.AddComponent<SceneLoader>();

		GameObject touch = Inactive("PlayerTouchController");
		touch.AddComponent<PressGesture>();
		touch.AddComponent<TransformGesture>();
		touch.AddComponent<ReleaseGesture>();
		touch.AddComponent<FlickGesture>();
		touch.AddComponent<PlayerTouchController>().positionMapCamera = cam.GetComponent<Camera>();

		// The heart-rate connector and its connection screen.
		GameObject reader = Inactive("HRVReader");
		s.Reader = reader.AddComponent<HRVReader>();
		GameObject anim = Inactive("HRMConnectAnim");
		s.ConnectAnim = anim.AddComponent<CotSHRMConnectAnim>();
		s.Reader.connectAnim = s.ConnectAnim;
		s.ConnectAnim.connector = s.Reader;
		GameObject refresh = Inactive("RefreshButton", anim.transform);
		refresh.AddComponent<TapGesture>();
		s.ConnectAnim.refreshBtn = refresh.AddComponent<TouchscriptButton>();
		// The found-device crystal the screen instantiates for each sensor (a prefab: kept inactive).
		GameObject crystal = Inactive("ConnectingCrystal", anim.transform);
		crystal.AddComponent<TapGesture>();
		ConnectingCrystalController crystalCtl = crystal.AddComponent<ConnectingCrystalController>();
		crystalCtl.connectAnim = s.ConnectAnim;
		Filled(crystalCtl);
		s.ConnectAnim.devicePrefab = crystal;
		s.ConnectAnim.crystalPrefab = crystal;
		Filled(s.ConnectAnim);
		// The screen's main animation: its closing clip ("Play" set false once login and sensor are done) ends with
		// the event that moves the screen on (OnMainAnimEndCB); AnimClipEnd (host/DuelScene.cs) plays that clip.
		s.ConnectAnim.mainAnim.gameObject.AddComponent<Animator>();
		AnimClipEnd close = s.ConnectAnim.mainAnim.gameObject.AddComponent<AnimClipEnd>();
		close.trigger = "Play";
		close.onFall = true;
		Filled(s.Reader);

		// The login: CotSLoginInit with its social sign-in, privacy policy, prompt, close panel and tutorial hook.
		GameObject login = Inactive("LoginInit");
		s.Login = login.AddComponent<CotSLoginInit>();
		SocialWrapper social = login.AddComponent<SocialWrapper>();
		social.loginInit = s.Login;
		s.Login.socialWrapper = social;
		if (tutorialHook) s.Login.tutorialHook = Filled(login.AddComponent<CotSLoginTutorialHook>());
		s.Policy = Filled(Inactive("PrivatePolicy").AddComponent<PrivatePolicy>());
		s.Login.privatePolicy = s.Policy;
		s.Login.loginPrompt = Filled(Inactive("LoginPrompt").AddComponent<UIPromptController>());
		s.QuitPanel = Filled(Inactive("QuitPanel").AddComponent<CloseAppTimer>());
		s.Login.quitPanel = s.QuitPanel;
		Filled(s.Login);
		if (!tutorialHook) s.Login.tutorialHook = null;

		// The splash: the studio logo, the one-time full-game prompt, the logo movie; then the login is revealed.
		GameObject elvaNo = Inactive("ElvaNo");
		s.ElvaNo = Filled(elvaNo.AddComponent<ElvaNoController>());
		s.ElvaNo.mainGO.SetActive(false);
		GameObject splash = Inactive("SplashScreen");
		s.Splash = splash.AddComponent<SplashScreenAnim>();
		s.Splash.elvaNo = s.ElvaNo;
		s.Splash.onDoneReveal = new[] { login };
		Filled(s.Splash);
		s.Splash.ElvaNoGO.SetActive(false);

		// Objects that the scene holds active (the policy, prompt and close panel show themselves when needed).
		foreach (GameObject go in new[] { cam, s.Logging, debugUI, sound, loader, touch, reader, anim, refresh, login,
			s.Login.loginPrompt.gameObject, elvaNo, splash })
			go.SetActive(true);
		return s;
	}

	static GameObject Inactive(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	static T Filled<T>(T c) where T : Component
	{
		Player.FillPlaceholders(c, 1);
		return c;
	}
}
