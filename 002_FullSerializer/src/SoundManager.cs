/*
 * Central audio player reached through static methods that use the most recently awakened
 * instance. Sounds are SoundObject assets looked up by id in a static cache, then in the
 * instance's preloadSounds table, and finally loaded from Resources under "SoundAssets/" and
 * cached. Clips play either through mainAudioSource or as one-shot clips at a point. A separate
 * inhaleExhaleSource plays breath sounds whose volume is faded in or out by a timer-driven
 * delegate that Update runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {
    /// <summary>
    /// Inspector-editable pair of inhale and exhale sounds. PlayInhale and PlayExhale index
    /// gemBreathSounds by array position.
    /// </summary>
    [System.Serializable]
    public class GemBreathSounds {
        public SoundObject inhale;
        public SoundObject exhale;
    }
    protected static SoundManager soundManager;
    /// <summary>
    /// Static, so it outlives scene changes. It is cleared only by ClearAudioDict, which OnDestroy
    /// calls for the active instance.
    /// </summary>
    private static Dictionary<string, SoundObject> audioDict;

    public AudioSource mainAudioSource;
    public AudioSource inhaleExhaleSource;

    public SoundObject[] preloadSounds;

    protected static float coinTimer = 2f;

    public GemBreathSounds[] gemBreathSounds;

    /// <summary>
    /// Built in Awake from preloadSounds, keyed by each asset's id; a later duplicate id replaces
    /// the earlier one.
    /// </summary>
    protected Dictionary<string, SoundObject> loadedAudioDict;

    protected float timer = 0f;
    protected int currCoinSound = 0;

    //======
    protected GlobalConsts.DelegateVoid updateDelegate;
    protected GlobalConsts.DelegateVoid updateBreathSounds;

    protected float easeTimer;
    /// <summary>
    /// easeTimeStart holds the full fade duration and easeTimer the part left; their ratio drives
    /// the volume.
    /// </summary>
    protected float easeTimeStart;
    protected float easetVal;
    protected float breatheTime;

    //==========================================
    //static methods

    public static void ClearAudioDict() {
        if(audioDict != null) {
            audioDict.Clear();
        }
    }

    public static void StopMainAudioSource() {
        if(soundManager == null || soundManager.mainAudioSource == null) {
            return;
        }
        soundManager.mainAudioSource.Stop();
    }

    /// <summary>
    /// The lookup order is static cache, then preload table, then Resources. When none finds the
    /// id, an error is logged and null is returned.
    /// </summary>
    public static SoundObject GetAudioEntry(string id) {
        if(audioDict==null) {
            InitAudioDict();
        }
        
        SoundObject so = null;
        if (audioDict.TryGetValue(id, out so)){
        }
        else if (soundManager!=null && soundManager.loadedAudioDict != null) {
            if (soundManager.loadedAudioDict.TryGetValue(id, out so)) {
            }
        }
        if (so == null) {
            so = LoadAudio(id); //load if not exists
        }

        if(so == null) {
            UnityEngine.Debug.LogError("Invalid audio ID :"+id);
        }

        return so;
    }

    public static void PlayMe(AudioSource audioSource, string id) {
        if (audioDict == null) {
            InitAudioDict();
        }
        if (id == string.Empty) {
            return;
        }
        SoundObject ae = GetAudioEntry(id);
        if (ae == null || ae.audioClip == null) {
            return;
        }

        // Looping is turned off so a source that was last used for a looping clip plays this one
        // once.
        audioSource.loop = false;
        audioSource.clip = ae.audioClip;
        audioSource.volume = ae.volume;
        audioSource.Play();
    }
    public static void PlayMe(AudioSource audioSource, SoundObject ae) {
        if (audioDict == null) {
            InitAudioDict();
        }
        if (ae == null || ae.audioClip == null) {
            return;
        }
        audioSource.loop = false;
        audioSource.clip = ae.audioClip;
        audioSource.volume = ae.volume;
        audioSource.Play();
    }
    ////////
    public static void PlayAudio(string id, bool useMainAS = false) {
        if(useMainAS && soundManager != null && soundManager.mainAudioSource != null) {
            PlayMe(soundManager.mainAudioSource, id);
        } else {
            // Without the main source, the clip is played at the world origin through
            // PlayClipAtPoint.
            PlayAudioAtPoint(id, Vector3.zero);
        }
    }
    public static void PlayAudio(SoundObject so, bool useMainAS = false) {
        if(so == null) {
            return;
        }
        if (useMainAS && soundManager != null && soundManager.mainAudioSource != null) {
            PlayMe(soundManager.mainAudioSource, so);
        } else {
            PlayAudioAtPoint(so, Vector3.zero);
        }
    }

    public static void PlayAudioAtPoint(string id, Vector3 pos) {
        if (audioDict == null) {
            InitAudioDict();
        }
        if(id == string.Empty) {
            return;
        }

        
        SoundObject sgo = GetAudioEntry(id);
        if (sgo == null || sgo.audioClip == null) {
            return;
        }

        AudioSource.PlayClipAtPoint(sgo.audioClip, pos, sgo.volume);

    }

    public static void PlayAudioAtPoint(SoundObject sgo, Vector3 pos) {
        if(sgo == null) {
            return;
        }
        AudioSource.PlayClipAtPoint(sgo.audioClip, pos, sgo.volume);
    }

    public static SoundObject LoadAudio(string id, bool doCheck = false) {
        // Fetches the asset at Resources path "SoundAssets/<id>"; on a miss nothing is cached and
        // null is returned.
        SoundObject ewKey = Resources.Load<SoundObject>("SoundAssets/" + id) as SoundObject;
        if (ewKey == null) {
            return null;
        }
        if (audioDict == null) {
            audioDict = new Dictionary<string, SoundObject>();
        } else if (doCheck && audioDict.ContainsKey(id)) {
            return audioDict[id];
        }

        // The key is the asset's own id field, not the requested id, so lookups by the requested
        // id hit the cache only when the two match.
        audioDict[ewKey.id] = ewKey;
        return ewKey;
    }

    protected static void InitAudioDict() {
        if (audioDict != null) {
            return;
        }
        audioDict = new Dictionary<string, SoundObject>();
    }

    //==========================================
    #region breath sounds
    public static void PlayInhale(int idx = -1) {
        if(soundManager == null || soundManager.inhaleExhaleSource == null) {
            return;
        }
        SoundObject ae = null;
        // An index outside gemBreathSounds falls back to the shared "Inhale" entry, which is what
        // the default of -1 selects.
        if(idx >= 0 && idx < soundManager.gemBreathSounds.Length) {
            ae = soundManager.gemBreathSounds[idx].inhale;
        } else {
            ae = GetAudioEntry("Inhale");
        }

        if (ae == null) {
            return;
        }

        soundManager.inhaleExhaleSource.clip = ae.audioClip;
        soundManager.inhaleExhaleSource.Play();

        //gradually ease to desired volume
        soundManager.inhaleExhaleSource.volume = 0;
        soundManager.EaseInBreath(ae.volume, 0.1f);
    }
    public static void StopInhale() {
        if (soundManager == null || soundManager.inhaleExhaleSource == null) {
            return;
        }

        //ease out to 0
        soundManager.EaseOutBreath(soundManager.inhaleExhaleSource.volume, 1f);
    }
    public static void PlayExhale(int idx = -1) {
        if (soundManager == null || soundManager.inhaleExhaleSource == null) {
            return;
        }
        SoundObject ae = null;
        if(idx >= 0 && idx < soundManager.gemBreathSounds.Length) {
            ae = soundManager.gemBreathSounds[idx].exhale;
        } else {
            // Same fallback as PlayInhale, using the shared "Exhale" entry.
            ae = GetAudioEntry("Exhale");
        }

        if (ae == null) {
            return;
        }

        soundManager.inhaleExhaleSource.clip = ae.audioClip;
        // This volume is replaced by 0 a few lines below, so the exhale fades in the same way as
        // the inhale.
        soundManager.inhaleExhaleSource.volume = ae.volume;
        soundManager.inhaleExhaleSource.Play();

        //gradually ease to desired volume
        soundManager.inhaleExhaleSource.volume = 0;
        soundManager.EaseInBreath(ae.volume, 0.1f);
    }
    public static void StopExhale() {
        if (soundManager == null || soundManager.inhaleExhaleSource == null) {
            return;
        }

        //ease out to 0
        soundManager.EaseOutBreath(soundManager.inhaleExhaleSource.volume, 1f);
    }
    #endregion
    //==========================================

    public bool TryPlaySound(string id, Vector3 pos) {
        SoundObject ae = null;
        // Only the preloaded table is searched here; no Resources load happens.
        loadedAudioDict.TryGetValue(id, out ae);
        if(ae == null) {
            return false;
        }

        // No volume is passed, so the SoundObject's volume setting is not applied.
        AudioSource.PlayClipAtPoint(ae.audioClip, pos);
        return true;
    }

    protected void EaseInBreath(float easeTo, float time) {
        easetVal = easeTo;
        easeTimeStart = easeTimer = time;

        // Assigning the delegate replaces any fade in progress, so a new inhale cancels a pending
        // fade-out.
        updateBreathSounds = UpdateEaseIn;
    }

    protected void EaseOutBreath(float easeTo, float time) {
        easetVal = easeTo;
        easeTimeStart = easeTimer = time;

        updateBreathSounds = UpdateEaseOut;
    }

    void OnDestroy() {
        // Only the registered instance clears the static pointer and the shared cache.
        if(soundManager == this) {
            soundManager = null;
            ClearAudioDict();
        }
    }
    // Use this for initialization
    void Awake() {
        // Each Awake takes over the static reference, so the newest instance serves the static
        // calls.
        soundManager = this;

        loadedAudioDict = new Dictionary<string, SoundObject>();
        if (preloadSounds != null) {
            foreach (SoundObject so in preloadSounds) {
                loadedAudioDict[so.id] = so;
            }
        }
    }
    // Use this for initialization
    void Start() {

    }
    // Update is called once per frame
    void Update() {
        if (updateDelegate != null) {
            updateDelegate();
        }
        if (updateBreathSounds != null) {
            updateBreathSounds();
        }
    }


    //===
    protected void UpdateCoinTimer() {
        // When timer runs out, the delegate is cleared and currCoinSound goes back to 0.
        timer -= Time.deltaTime;
        if (timer > 0f) {
            return;
        }

        updateDelegate = null;
        currCoinSound = 0;
    }

    protected void UpdateEaseIn() {
        easeTimer -= Time.deltaTime;
        if (easeTimer <= 0f) {
            updateBreathSounds = null;
            easeTimer = 0f;
        }

        // Example: easing to 0.8 over 0.1 s gives a volume of 0.8 × (1 − 0.05/0.1) = 0.4 after
        // 0.05 s. With easeTimer clamped to 0, it ends exactly at 0.8.
        inhaleExhaleSource.volume = easetVal * (1f - easeTimer / easeTimeStart);
    }

    protected void UpdateEaseOut() {
        easeTimer -= Time.deltaTime;
        if (easeTimer <= 0f) {
            updateBreathSounds = null;
            easeTimer = 0f;
            // Stopping here leaves the source stopped rather than playing on at volume 0.
            inhaleExhaleSource.Stop();
        }

        // Example: fading out from 0.6 over 1 s gives 0.6 × 0.75 = 0.45 after 0.25 s.
        inhaleExhaleSource.volume = easetVal * easeTimer / easeTimeStart;
    }
}
