/*
 * Holds game-wide settings as compile-time constants and mutable static fields, along with shared
 * delegate types, and one method that loads a saved preference. The static fields live for the
 * whole process, so any code can read or overwrite them and every reader sees the change.
 * CheckInitOptions reads PlayerPrefs only on its first call. Later calls leave BPM as it is.
 */
#region

using UnityEngine;
using UnityEngine.SceneManagement;

#endregion

/// <summary>
/// Every member is const or static, so values are shared program-wide rather than held per
/// instance.
/// </summary>
public class GlobalConsts {
    #region Delegates

    public delegate bool BoolDelegateVoid();

    public delegate void DelegateBool(bool param);

    /// <summary>
    /// Takes a DelegateVoid as its argument, so one callback can be handed another to invoke later.
    /// </summary>
    public delegate void DelegateDelegateVoid(DelegateVoid param);

    public delegate void DelegateFloat(float param);

    public delegate void DelegateInt(int param);

    public delegate void DelegateStr(string param);

    public delegate void DelegateVoid();

    #endregion

    #region Constants

    /// <summary>
    /// Const values are copied into calling code when it is compiled, so changing one means
    /// recompiling its users. Static fields, by contrast, can be changed while the game runs.
    /// </summary>
    public const string photonConnectionSettings = "1.2.3";
    public const bool doAnalytics = true;
    public const bool canPlayTest = false;
    public const bool useCastingCost = true;

    /// <summary>
    /// Static bools that are not initialized start as false, because C# zero-initializes static
    /// fields.
    /// </summary>
    public static bool devMode;
    public static bool canChooseNet;
    public const int maxDecks = 6; // How many decks each player can have
    /// <summary>
    /// Unlike the const maxDecks, these deck sizes start at 8 and 24 but can be reassigned at
    /// runtime.
    /// </summary>
    public static int deckSize = 8;
    public static int minPlayDeckSize = 24;
    public static bool doMulligan;
    public static bool manacurve;
    public static bool beamEnd;

    public static bool useSummoningSickness;
    public static bool hasCounterAtk;
    /// <summary>
    /// This flag and the three below it start as true, unlike the uninitialized flags around them.
    /// </summary>
    public static bool strictTurnSkipping = true;
    public static bool castAllFirst = true;
    public static bool doDataLogging = true;
    public static bool doShiftLogging = true;
    public const bool canKeepCards = true;
    public const int xtraHandMax = 8;

    public const string vsAIScene = "CotS_MainGame";
    public const string tutorialScene = "TutorialMenu";

    public const string startScene = "MainMenu";

    // Server's backend.
    public const string androidLink = "com.welratro.cots";
    public const string iosLink = "YOUR_IOS_APP_ID";
    public const string backendUrl = "https://backend.example";
    public const bool autoLogin = true;

    #endregion

    #region Static variables

    public static bool offlineMode;
    public static bool gamePause; // Is the Global VS AI Game paused?
    public static bool fakeHrvr; // If device is HRVR device.

    /// <summary>
    /// Starts at 1.0 and is mutable, so any code may change it for every reader.
    /// </summary>
    public static float moveTimescale = 1.0f;
    /// <summary>
    /// Default only. CheckInitOptions replaces it with the saved "cl_bpmPP" preference when one
    /// exists.
    /// </summary>
    public static float BPM = 6.5f;
    /// <summary>
    /// Makes CheckInitOptions run only once; it stays false until that first call.
    /// </summary>
    public static bool hasInitOptions;

    // default radian dist array data.
    public static string defaultRaceData = "0.2379135,0.2346097,0.2289461,0.2287364,0.2258958,0.2234585,0.2212088,0.2191257,0.2260045,0.2290999,0.2259056,0.2243084,0.2227112,0.2241855,0.2331292,0.237601,0.2442399,0.246407,0.2596129,0.2673542,0.2771129,0.2868716,0.2621737,0.2829143,0.3243954,0.3451359,0.3558032,0.3797763,0.3930821,0.406388,0.4196938,0.4261596,0.4406687,0.4406687,0.4561363,0.4612463,0.4674696,0.4685829,0.4696962,0.4708095,0.4761615,0.4761615,0.4824689,0.4834243,0.4825927,0.4808057,0.4790187,0.4585055,0.4407708,0.4397904,0.4378297,0.4368493,0.438319,0.4390539,0.4412929,0.4430624,0.4289788,0.4020007,0.3896925,0.385314,0.3831248,0.3809356,0.3835576,0.3819408,0.3787073,0.3770905,0.3765993,0.3834698,0.3903402,0.3972107,0.4040811,0.4017205,0.4005403,0.39936,0.3969994,0.3941039,0.3971682,0.3987003,0.4007021,0.4144408,0.4303228,0.4574161,0.4616224,0.4730364,0.4802443,0.482641,0.482641,0.4850376,0.460589,0.4324767,0.436758,0.433831,0.4323675,0.4172719,0.4130547,0.4046205,0.3982227,0.391825,0.3746018,0.3637764,0.3421256,0.3369568,0.3343724,0.3317";
    /// <summary>
    /// The B strings end with a trailing comma, so splitting them on commas yields an empty final
    /// entry.
    /// </summary>
    public static string defaultRaceBData = "0,0.02913625,4.981456,3.070044,2.951131,0.08096625,1.857214,3.475092,3.361223,1.074578,4.36862,2.842882,5.322701,3.251284,4.955459,2.050021,3.33463,2.085146,4.232104,4.505078,3.555965,4.437863,3.581025,4.976336,2.137985,5.234053,4.590347,2.086749,1.930801,2.05734,2.033237,0.5658369,4.974953,1.72232,1.687993,2.778732,4.732043,2.849681,";

    public static string defaultRaceData2 = "0.2491488,0.2596722,0.2645516,0.2658569,0.2654187,0.2624601,0.2624601,0.2595015,0.2549557,0.2594611,0.2639665,0.2690794,0.2693831,0.2745432,0.2745432,0.281166,0.2844774,0.2503852,0.2655131,0.2957689,0.3108968,0.3246003,0.3520072,0.3657106,0.382539,0.4133295,0.4334902,0.4556836,0.4794582,0.4903957,0.4964623,0.5004723,0.4984156,0.496359,0.4943023,0.5011979,0.5149891,0.5158144,0.5101575,0.5073291,0.5045007,0.4986971,0.4998768,0.4916226,0.484548,0.4810107,0.4762761,0.4719538,0.4676315,0.4633092,0.450298,0.4531485,0.4559991,0.466571,0.4774902,0.4993286,0.5102478,0.521167,0.5199922,0.5188174,0.5164678,0.5189468,0.5217162,0.5231009,0.5244856,0.5236041,0.5129381,0.5076051,0.4969391,0.4892662,0.4788104,0.4735825,0.4705379,0.4593913,0.4512893,0.4431873,0.4237854,0.4124856,0.3909632,0.3807406,0.3736598,0.3594981,0.3548942,0.3502902,0.3432708,0.3397611,0.3342199,0.3366399,0.3390599,0.3439,0.34632,0.34874,0.3605112,0.3722824,0.3958249,0.4075961,0.4297432,0.4408167,0.4547141,0.4365089,0.4146875,0.4425472,0.4564771,0.47391";
    public static string defaultRaceBData2 = "4.92963,3.038333,4.300008,4.872375,0.7048183,0.08640192,0.1724057,0.05906333,0.175653,0.09653183,6.561667,3.315233,8.034197,4.889851,2.949035,2.228348,6.151811,3.123002,4.595516,3.760963,4.48051,2.69135,7.80865,4.366786,5.952125,3.934632,8.04404,3.91628,4.380867,3.446609,";

    #endregion

    #region Static methods

    public static void CheckInitOptions() {
        // After the first call this returns at once, so a preference saved later is not read
        // unless hasInitOptions is reset to false.
        if (hasInitOptions) return;
        hasInitOptions = true;
        // The current BPM is passed as the fallback. If no "cl_bpmPP" key is saved, BPM keeps
        // whatever it held, including any value assigned before this call.
        BPM = PlayerPrefs.GetFloat("cl_bpmPP", BPM);
    }
    #endregion
}

namespace Lordavio.GlobalConstsSpace { }
