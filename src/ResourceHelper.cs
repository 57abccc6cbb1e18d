/*
 * Turns asset names into Sprites. It loads them synchronously from textures bundled under Unity
 * Resources folders, or asynchronously by downloading them through APIHelper. Every static method
 * goes through the single ResourceHelper instance set in Awake and kept across scene loads, so
 * none of them may be called before that Awake has run. Bundled loads share one path: a category
 * folder prefix is joined to the name, the shared sprite cache is checked, and otherwise the
 * texture is wrapped in a centre-pivoted sprite. Remote loads strip the folder prefix off again,
 * request the image, and hand the result to the callback of that request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

public class ResourceHelper : MonoBehaviour
{
    /// <summary>
    /// Set by Awake; every static method reads its cache or callback, so it must be assigned first.
    /// </summary>
    public static ResourceHelper instance;

    /// <summary>
    /// Folder prefixes joined to a name with '/' to form a Resources path, e.g. MONSTER_ASSETS with
    /// "Beast" gives "Monsters/Beast".
    /// </summary>
    public static string MONSTER_ASSETS = "Monsters";
    public static string DOJO_ASSETS = "Dojo";
    public static string ITEM_ASSETS = "Item";
    public static string PRIMAL_ASSETS = "Primal";
    public static string MANA_ASSETS = "Mana";
    public static string META_ASSETS = "Meta";
    public static string STATS_ASSETS = "Stats";
    public static string EFFECT_ASSETS = "Effect";
    public static string QUESTS_ASSETS = "Quests";
    public static string PARTS_ASSETS = "Parts";
    public static string MODES_ASSETS = "Modes";
    public static string GEMS_ASSETS = "Gems";
    public static string LANDS_ASSETS = "Lands";
    public static string ENCHANT_ASSETS = "Enchant";
    public static string LANDICONS_ASSETS = "LandIcons";
    public static string ACCESSORY_ASSETS = "Accessory";
    /// <summary>
    /// For remote loads RESOURCE_ASSETS only prefixes the cache key; LoadRemoteSprite strips it
    /// again before the download request.
    /// </summary>
    public static string RESOURCE_ASSETS = "Resources";
    /// <summary>
    /// LANDICON_ASSETS forms the cache key for land icons, while LANDICON_PATH is the lower-case
    /// folder used in the download request.
    /// </summary>
    public static string LANDICON_ASSETS = "Landicon";
    public static string LANDICON_PATH = "landicon";
    public static string LAND_ASSETS = "Land";
    public static string LAND_PATH = "land";
    public static string PROFILE_ICON_ASSETS = "ProfileIcon";

    /// <summary>
    /// Keyed by the full prefixed path and created lazily by InitCache, which each public loader
    /// calls before reaching LoadSprite or a remote loader.
    /// </summary>
    public Dictionary<string, Sprite> spriteCache;

    private static void InitCache()
    {
        if (instance.spriteCache == null)
        {
            instance.spriteCache = new Dictionary<string, Sprite>();
        }
    }

    /// <summary>
    /// Asynchronous: the sprite arrives through callbackAction, at once if the path is cached,
    /// otherwise after APIHelper's download finishes.
    /// </summary>
    public static void LoadResourceSprite(string resourceName, UnityAction<Sprite> callbackAction)
    {
        InitCache();
        string fullResourcePath = RESOURCE_ASSETS + "/" + resourceName;
        LoadRemoteSprite(fullResourcePath, callbackAction);
    }

    /// <summary>
    /// With iconUrl "forest", the cache key is "Landicon/forest" and the requested file is
    /// "landicon/forest.png".
    /// </summary>
    public static void LoadResourceLandIconSprite(string iconUrl, UnityAction<Sprite> callbackAction)
    {
        InitCache();
        LoadRemoteSubPathSprite(LANDICON_ASSETS + "/" + iconUrl, LANDICON_ASSETS + "/", LANDICON_PATH, callbackAction);
    }

    public static Sprite LoadProfileIconSprite(string profileIconId)
    {
        InitCache();
        return LoadSprite(PROFILE_ICON_ASSETS + "/" + profileIconId);
    }

    public static Sprite LoadMonsterSprite(string monsterName)
    {
        InitCache();
        return LoadSprite(MONSTER_ASSETS + "/" + monsterName);
    }

    public static Sprite LoadPartSprite(string partName)
    {
        InitCache();
        return LoadSprite(PARTS_ASSETS + "/" + partName);
    }

    public static Sprite LoadItemSprite(string itemName)
    {
        InitCache();
        return LoadSprite(ITEM_ASSETS + "/" + itemName);
    }

    /// <summary>
    /// Mana cores are looked up by name in the Mana folder; every other item needs an imageUrl and
    /// yields null when it is null or empty, as a null item does.
    /// </summary>
    public static Sprite LoadItemSprite(ItemBaseObj itemBase)
    {
        if (itemBase == null) return null;
        if (itemBase.type == ItemBaseType.ManaCore.ToString())
        {
            return LoadManaSprite(itemBase.name);
        }
        else
        {
            if (String.IsNullOrEmpty(itemBase.imageUrl)) return null;
            return LoadItemSprite(itemBase.imageUrl);
        }
    }

    public static Sprite LoadManaSprite(string manaName)
    {
        // Null or empty names return null before the cache is touched.
        if (String.IsNullOrEmpty(manaName)) return null;
        InitCache();
        //Remove level part from ItemBase.Name by regex ' [IVXLCDM]+$'
        string newManaName = Regex.Replace(manaName, " [IVXLCDM]+$", "");
        // e.g. "Sun Mana IV" becomes "Sun Mana", so every level of a mana shares one image.
        return LoadSprite(MANA_ASSETS + "/" + newManaName);
    }

    public static Sprite LoadModeSprite(string modeName)
    {
        InitCache();
        return LoadSprite(MODES_ASSETS + "/" + modeName);
    }

    public static Sprite LoadStatSprite(string statName)
    {
        InitCache();
        return LoadSprite(STATS_ASSETS + "/" + statName);
    }

    public static Sprite LoadLandSprite(string landKey)
    {
        InitCache();
        return LoadSprite(LANDS_ASSETS + "/" + landKey);
    }

    public static Sprite LoadLandIconsSprite(string landIconKey)
    {
        InitCache();
        return LoadSprite(LANDICONS_ASSETS + "/" + landIconKey);
    }

    private static string TrimPrimal(string input)
    {
        // Keeps the word Core and drops everything after it, e.g. "Moon Core Shard" becomes "Moon
        // Core"; names without a standalone Core pass through unchanged.
        return Regex.Replace(input, @"(Core)\b.*", "$1");
    }

    public static Sprite LoadPrimalSprite(string primalName)
    {
        InitCache();
        return LoadSprite(PRIMAL_ASSETS + "/" + TrimPrimal(primalName));
    }

    public static Sprite LoadGemSprite(string gemName)
    {
        InitCache();
        return LoadSprite(GEMS_ASSETS + "/" + gemName);
    }

    public static Sprite LoadMetaSprite(string metaName)
    {
        InitCache();
        return LoadSprite(META_ASSETS + "/" + metaName);
    }

    public static Sprite LoadAccessorySprite(string accessoryKey)
    {
        InitCache();
        return LoadSprite(ACCESSORY_ASSETS + "/" + accessoryKey);
    }

    public static Sprite LoadEffectSprite(string effectName)
    {
        InitCache();
        return LoadSprite(EFFECT_ASSETS + "/" + effectName);
    }

    public static Sprite LoadDojoSprite(string dojoName)
    {
        InitCache();
        return LoadSprite(DOJO_ASSETS + "/" + dojoName);
    }

    public static Sprite LoadQuestsSprite(string questName)
    {
        InitCache();
        return LoadSprite(QUESTS_ASSETS + "/" + questName);
    }

    public static Sprite LoadEnchantSprite(string enchantTypeName)
    {
        InitCache();
        return LoadSprite(ENCHANT_ASSETS + "/" + enchantTypeName);
    }

    /// <summary>
    /// Returns a cached sprite when the exact path is present; otherwise it loads the texture and
    /// wraps the whole of it in a new sprite pivoted at its centre. A missing asset, or one that is
    /// not a texture, logs an error and returns null, which callers pass straight on.
    /// </summary>
    private static Sprite LoadSprite(string resourcePath)
    {
        if (instance.spriteCache.ContainsKey(resourcePath))
        {
            return instance.spriteCache[resourcePath];
        }

        Texture2D spriteTexture = Resources.Load(resourcePath) as Texture2D;
        if (spriteTexture == null)
        {
            Debug.LogError(resourcePath + " is not found!");
            return null;
        }

        Rect rect = new Rect(0, 0, spriteTexture.width, spriteTexture.height);
        Vector2 pivot = new Vector2(0.5f, 0.5f);
        return Sprite.Create(spriteTexture, rect, pivot);
    }

    private static void LoadRemoteSubPathSprite(string resourcePath, string toRemove, string subPath, UnityAction<Sprite> callbackAction)
    {
        if (instance.spriteCache.ContainsKey(resourcePath))
        {
            callbackAction(instance.spriteCache[resourcePath]);
            return;
        }

        // Drops the category prefix so only the bare name goes into the server path.
        string replaceResourcePath = resourcePath.Replace(toRemove, "");
        //subpath e.g: landicon
        APIHelper.DownloadImage(subPath + "/" + replaceResourcePath + ".png", (resourceName, loadedSprite) => LoadRemoteSpriteFinish(resourceName, loadedSprite, callbackAction));
    }

    private static void LoadRemoteSprite(string resourcePath, UnityAction<Sprite> callbackAction)
    {
        if (instance.spriteCache.ContainsKey(resourcePath))
        {
            callbackAction(instance.spriteCache[resourcePath]);
            return;
        }

        string toRemove = RESOURCE_ASSETS + "/";

        // e.g. "Resources/banner" is requested as "banner".
        APIHelper.DownloadImage(resourcePath.Replace(toRemove, ""), (resourceName, loadedSprite) => LoadRemoteSpriteFinish(resourceName, loadedSprite, callbackAction));
    }

    /// <summary>
    /// Called by APIHelper when a download completes; forwards the sprite to the callback of that
    /// request if one is set.
    /// </summary>
    private static void LoadRemoteSpriteFinish(string resourceName, Sprite loadedSprite, UnityAction<Sprite> callbackAction)
    {
        if (callbackAction != null)
        {
            callbackAction(loadedSprite);
        }
    }

    /// <summary>
    /// The first instance becomes the shared one and survives scene changes; any later copy
    /// destroys its own GameObject, so the static methods keep one cache.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            GameObject.Destroy(gameObject);
        }
    }
}
