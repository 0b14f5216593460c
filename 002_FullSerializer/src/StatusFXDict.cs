/*
 * A scene component that holds the damage-token prefabs and a map from effect type to prefab,
 * reached through a static instance set in Awake. The static getters return null until an instance
 * exists. Registration is ignored without an instance, creates the map on first use, and keeps the
 * first prefab given for each effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusFXDict : MonoBehaviour
{

    /// <summary>
    /// The last instance to run Awake becomes current; it is cleared only when that same instance
    /// is destroyed.
    /// </summary>
    public static StatusFXDict sfxd = null;

    public GameObject tokenDamagePrefab;

    public GameObject tokenDamageMercyPrefab;

    protected Dictionary<CardBase.EffectsData.EFFECT, GameObject> effectPrefabDict;

    public static GameObject GetTokenDmgPrefab()
    {
        if(sfxd == null)
        {
            return null;
        }

        return sfxd.tokenDamagePrefab;

    }

    public static GameObject GetTokenDmgMercyPrefab()
    {
        if (sfxd == null)
        {
            return null;
        }

        return sfxd.tokenDamageMercyPrefab;

    }

    public static GameObject GetFXPrefab(CardBase.EffectsData.EFFECT effect)
    {
        if (sfxd == null || sfxd.effectPrefabDict == null)
        {
            return null;
        }

        GameObject go = null;
        // An unregistered effect leaves go null, so callers get null rather than an exception.
        sfxd.effectPrefabDict.TryGetValue(effect, out go);

        return go;

    }

    public static void RegisterFXPrefab(CardBase.EffectsData.EFFECT effect, GameObject prefab)
    {
        if (sfxd == null)
        {
            return;
        }

        if (sfxd.effectPrefabDict == null)
        {
            sfxd.effectPrefabDict = new Dictionary<CardBase.EffectsData.EFFECT, GameObject>();
        }

        Dictionary<CardBase.EffectsData.EFFECT, GameObject> localDict = sfxd.effectPrefabDict;

        // The first registration wins, and later ones for the same effect are dropped silently.
        if (localDict.ContainsKey(effect))
        {
            return;
        }

        localDict.Add(effect, prefab);

    }

    void Awake()
    {
        sfxd = this;

    }

    void Start()
    {

    }

    void Update()
    {

    }

    void OnDestroy()
    {
        // The check stops a newer instance that has replaced this one from being cleared.
        if (sfxd == this)
        {
            sfxd = null;
        }


        if (effectPrefabDict != null)
        {
            effectPrefabDict.Clear();
        }

    }

}
