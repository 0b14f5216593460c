using UnityEngine;

/// <summary>
/// Used to set up all the side projects done for prototype.
/// e.g. Counter attack, Summoning Sickness, Instant spell damage after cast
/// </summary>
public class PrototypeStuffSetter : MonoBehaviour {

    /// <summary>
    /// Field defaults copy the current global values, so an untouched component writes them back
    /// unchanged.
    /// </summary>
    public bool useCounterAtk = GlobalConsts.hasCounterAtk;
    public bool useSummoningSickness =  GlobalConsts.useSummoningSickness;
    public bool castAllFirst = GlobalConsts.castAllFirst;
    public bool strictSkip = GlobalConsts.strictTurnSkipping;
    public bool manaCurve = GlobalConsts.manacurve;
    public bool beamEnd = GlobalConsts.beamEnd;
    

    /// <summary>
    /// Awake writes the inspector values into the shared globals before any Start runs, so all game
    /// code reads the chosen prototype rules.
    /// </summary>
    void Awake()
    {
        GlobalConsts.hasCounterAtk = useCounterAtk;
        GlobalConsts.useSummoningSickness = useSummoningSickness;
        GlobalConsts.castAllFirst = castAllFirst;
        GlobalConsts.strictTurnSkipping = strictSkip;
        GlobalConsts.manacurve = manaCurve;
        GlobalConsts.beamEnd = beamEnd;
    }
	
    void Start()
    {
    
    }

    void Update()
    {

    }
}
