/*
 * Reads game settings from Unity Remote Settings, falling back to defaults registered locally. The
 * first getter call runs InitDefaults, which puts a default for every key constant into one of
 * four dictionaries, one each for int, float, string and int[]. Each getter chooses its fallback
 * from those dictionaries, converting between types where needed, and passes it to RemoteSettings.
 * RemoteSettings returns the remote value when the key exists and the fallback otherwise. The
 * indexed getters and GetStringsArray treat the value as a space-separated list, while GetIntArray
 * splits on commas.
 */
using System.Collections.Generic;
using UnityEngine;

public class RSettings
{

    /// <summary>
    /// The constant values, not the constant names, are the keys read from RemoteSettings and the
    /// default dictionaries. For example, TommyGun_SKINS reads the key "Tommy_SKINS".
    /// </summary>
    public const string PlaysToInterstitial = "FSPlays";
    public const string PlaysToBanner = "BNPlays";
    public const string VideoAdsDailyLimit = "DailyLimit";
    public const string VideoAdReward = "VideoAdReward";
    public const string IapVerificationStrenght = "IapVerificationStrenght";
    public const string FacebookPage = "FacebookPage";
    public const string RateUsUrlI = "RateUsUrlI";
    public const string RateUsUrlA = "RateUsUrlA";
    public const string ShareScoreUrlI = "ShareScoreUrlI";
    public const string ShareScoreUrlA = "ShareScoreUrlA";
    public const string TermsUrl = "TermsUrl";
    public const string PrivacyUrl = "PrivacyUrl";
    public const string NotifLevel1 = "NotifLevel1";
    public const string NotifLevel2 = "NotifLevel2";
    public const string ReviveCost = "ReviveCost";
    public const string PlaysToGold = "PlaysToGold";
    public const string PlaysToAds = "PlaysToAds";
    public const string IAPCheckStrengthIOS = "iappCheck_ios";
    public const string IAPCheckStrengthDroid = "iappCheck_droid";
    public const string CoinsShopAmmount = "CoinsShopAmmount";
    public const string Glock_GUN = "Glock_GUN";
    public const string Revolver_GUN = "Revolver_GUN";
    public const string Uzi_GUN = "Uzi_GUN";
    public const string Shotgun_GUN = "Shotgun_GUN";
    public const string Fnp_GUN = "Fnp_GUN";
    public const string Mp5_GUN = "Mp5_GUN";
    public const string Aka_GUN = "Aka_GUN";
    public const string Desert_GUN = "Desert_GUN";
    public const string Ump_GUN = "Ump_GUN";
    public const string Muskete_GUN = "Muskete_GUN";
    public const string Stricker_GUN = "Stricker_GUN";
    public const string Blaster_GUN = "Blaster_GUN";
    public const string M16a1_GUN = "M16a1_GUN";
    public const string MaxVolcano_GUN = "MaxVolcano_GUN";
    public const string Tommy_GUN = "Tommy_GUN";
    public const string RPG_GUN = "RPG_GUN";
    public const string Glock_SKINS = "Glock_SKINS";
    public const string Revolver_SKINS = "Revolver_SKINS";
    public const string Uzi_SKINS = "Uzi_SKINS";
    public const string Shotgun_SKINS = "Shotgun_SKINS";
    public const string Fnp_SKINS = "Fnp_SKINS";
    public const string Mp5_SKINS = "Mp5_SKINS";
    public const string Aka_SKINS = "Aka_SKINS";
    public const string Desert_SKINS = "Desert_SKINS";
    public const string Ump_SKINS = "Ump_SKINS";
    public const string Muskete_SKINS = "Muskete_SKINS";
    public const string Stricker_SKINS = "Stricker_SKINS";
    public const string Blaster_SKINS = "Blaster_SKINS";
    public const string M16a1_SKINS = "M16a1_SKINS";
    public const string MaxVolcano_SKINS = "MaxVolcano_SKINS";
    public const string TommyGun_SKINS = "Tommy_SKINS";
    public const string RPG_SKINS = "RPG_SKINS";
    public const string FreeGiftAmmount = "FreeGiftAmmount";
    public const string StarGiftAmmount = "StarGiftAmmount";
    public const string StarChestRaw = "StarChestRaw";
    public const string FreeChestRaw = "FreeChestRaw";

    /// <summary>
    /// The flag is set before any default is added. If InitDefaults throws partway, later getters
    /// run with only the defaults added so far.
    /// </summary>
    static bool _initialized = false;
    /// <summary>
    /// The compile-time type of each value picks the SetDefault overload, and so the dictionary the
    /// key lands in. Literal ints go to iDefault, strings to sDefault, and int[] values to
    /// iaDefault through the private overload. If a public SetDefault call registers one of these
    /// keys before the first getter runs, this method throws on the duplicate Add.
    /// </summary>
    private static void InitDefaults()
    {
        _initialized = true;
        SetDefault(PlaysToInterstitial, 2);
        SetDefault(PlaysToBanner, 5);
        SetDefault(VideoAdsDailyLimit, 5);
        SetDefault(VideoAdReward, 300);
        SetDefault(IapVerificationStrenght, 1);
        SetDefault(FacebookPage, "https://www.facebook.com/Ralnolor/");
        SetDefault(NotifLevel1, DefaultSettings.NotifLevel1);
        SetDefault(NotifLevel2, DefaultSettings.NotifLevel2);
        SetDefault(PlaysToGold, DefaultSettings.PlaysToGold);
        SetDefault(PlaysToAds, DefaultSettings.PlaysToAds);
        SetDefault(IAPCheckStrengthIOS, 1);
        SetDefault(IAPCheckStrengthDroid, 1);
        SetDefault(ReviveCost, DefaultSettings.ReviveCost);
        SetDefault(FreeGiftAmmount, DefaultSettings.FreeGiftAmmount);
        SetDefault(StarGiftAmmount, DefaultSettings.StarGiftAmmount);
        SetDefault(Glock_GUN, DefaultSettings.Glock_GUN);
        SetDefault(Revolver_GUN, DefaultSettings.Revolver_GUN);
        SetDefault(Uzi_GUN, DefaultSettings.Uzi_GUN);
        SetDefault(Shotgun_GUN, DefaultSettings.Shotgun_GUN);
        SetDefault(Fnp_GUN, DefaultSettings.Fnp_GUN);
        SetDefault(Mp5_GUN, DefaultSettings.Mp5_GUN);
        SetDefault(Aka_GUN, DefaultSettings.Aka_GUN);
        SetDefault(Desert_GUN, DefaultSettings.Desert_GUN);
        SetDefault(Ump_GUN, DefaultSettings.Ump_GUN);
        SetDefault(Muskete_GUN, DefaultSettings.Muskete_GUN);
        SetDefault(Stricker_GUN, DefaultSettings.Stricker_GUN);
        SetDefault(Blaster_GUN, DefaultSettings.Blaster_GUN);
        SetDefault(RPG_GUN, DefaultSettings.RPG_GUN);
        SetDefault(M16a1_GUN, DefaultSettings.M16a1_GUN);
        SetDefault(MaxVolcano_GUN, DefaultSettings.MaxVolcano_GUN);
        SetDefault(Tommy_GUN, DefaultSettings.Tommy_GUN);
        SetDefault(Glock_SKINS, DefaultSettings.Glock_SKINS);
        SetDefault(Revolver_SKINS, DefaultSettings.Revolver_SKINS);
        SetDefault(Uzi_SKINS, DefaultSettings.Uzi_SKINS);
        SetDefault(Shotgun_SKINS, DefaultSettings.Shotgun_SKINS);
        SetDefault(Fnp_SKINS, DefaultSettings.Fnp_SKINS);
        SetDefault(Mp5_SKINS, DefaultSettings.Mp5_SKINS);
        SetDefault(Aka_SKINS, DefaultSettings.Aka_SKINS);
        SetDefault(Desert_SKINS, DefaultSettings.Desert_SKINS);
        SetDefault(Ump_SKINS, DefaultSettings.Ump_SKINS);
        SetDefault(Muskete_SKINS, DefaultSettings.Muskete_SKINS);
        SetDefault(Stricker_SKINS, DefaultSettings.Stricker_SKINS);
        SetDefault(Blaster_SKINS, DefaultSettings.Blaster_SKINS);
        SetDefault(RPG_SKINS, DefaultSettings.RPG_SKINS);
        SetDefault(M16a1_SKINS, DefaultSettings.M16a1_SKINS);
        SetDefault(MaxVolcano_SKINS, DefaultSettings.MaxVolcano_SKINS);
        SetDefault(TommyGun_SKINS, DefaultSettings.TommyGun_SKINS);
        SetDefault(CoinsShopAmmount, DefaultSettings.CoinsShopAmmount);
        SetDefault(StarChestRaw, DefaultSettings.Star_CHEST);
        SetDefault(FreeChestRaw, DefaultSettings.Free_CHEST);
        SetDefault(RateUsUrlI, DefaultSettings.RateUsUrlI);
        SetDefault(RateUsUrlA, DefaultSettings.RateUsUrlA);
        SetDefault(ShareScoreUrlI, DefaultSettings.ShareScoreUrlI);
        SetDefault(ShareScoreUrlA, DefaultSettings.ShareScoreUrlA);
        SetDefault(TermsUrl, DefaultSettings.TermsUrl);
        SetDefault(PrivacyUrl, DefaultSettings.PrivacyUrl);
    }

    //Default values
    static Dictionary<string, int> _iDefault;
    /// <summary>
    /// The dictionary is created on first access, so SetDefault works even before InitDefaults has
    /// run.
    /// </summary>
    static Dictionary<string, int> iDefault
    {
        get
        {
            if (_iDefault == null)
                _iDefault = new Dictionary<string, int>();

            return _iDefault;
        }
    }
    static Dictionary<string, float> _fDefault;
    static Dictionary<string, float> fDefault
    {
        get
        {
            if (_fDefault == null)
                _fDefault = new Dictionary<string, float>();

            return _fDefault;
        }
    }
    static Dictionary<string, string> _sDefault;
    static Dictionary<string, string> sDefault
    {
        get
        {
            if (_sDefault == null)
                _sDefault = new Dictionary<string, string>();

            return _sDefault;
        }
    }
    static Dictionary<string, int[]> _iaDefault;
    static Dictionary<string, int[]> iaDefault
    {
        get
        {
            if (_iaDefault == null)
                _iaDefault = new Dictionary<string, int[]>();

            return _iaDefault;
        }
    }

    /// <summary>
    /// Each overload uses Dictionary.Add, which throws ArgumentException if the key is already in
    /// that dictionary. bool values are stored as 1 or 0, and double values are narrowed to float.
    /// The same key can sit in two different dictionaries, and each getter then follows its own
    /// lookup order.
    /// </summary>
    public static void SetDefault(string key, bool value)
    {
        iDefault.Add(key, value ? 1 : 0);
    }
    public static void SetDefault(string key, int value)
    {
        iDefault.Add(key, value);
    }
    public static void SetDefault(string key, float value)
    {
        fDefault.Add(key, value);
    }
    public static void SetDefault(string key, double value)
    {
        fDefault.Add(key, (float)value);
    }
    public static void SetDefault(string key, string value)
    {
        sDefault.Add(key, value);
    }
    private static void SetDefault(string key, int[] value)
    {
        iaDefault.Add(key, value);
    }

    // Getters
    public static bool GetBool(string key)
    {
        if (!_initialized) InitDefaults();

        // The default is looked up in the int dictionary, then the float dictionary (truncated, so
        // 0.9f becomes 0), then the string dictionary. A string default is tried as "true" or
        // "false" first and then with int.Parse, which throws on text such as a URL. Any nonzero
        // result, remote or default, counts as true.
        int v = 0;
        if (iDefault.ContainsKey(key))
        {
            v = iDefault[key];
        }
        else if (fDefault.ContainsKey(key))
        {
            v = (int)fDefault[key];
        }
        else if (sDefault.ContainsKey(key))
        {
            bool b = false;
            if (bool.TryParse(sDefault[key], out b))
            {
                v = b ? 1 : 0;
            }
            else
            {
                v = int.Parse(sDefault[key]);
            }
        }
        return RemoteSettings.GetInt(key, v) == 0 ? false : true;
    }
    public static int GetInt(string key)
    {
        if (!_initialized) InitDefaults();

        // The lookup order is int, then float truncated toward zero (2.7 becomes 2), then string
        // through int.Parse, which throws on non-numeric text. A key with no default falls back to
        // 0.
        int v = 0;
        if (iDefault.ContainsKey(key))
        {
            v = iDefault[key];
        }
        else if (fDefault.ContainsKey(key))
        {
            v = (int)fDefault[key];
        }
        else if (sDefault.ContainsKey(key))
        {
            v = int.Parse(sDefault[key]);
        }
        return RemoteSettings.GetInt(key, v);
    }
    public static int GetInt(string key, int index, bool clampIndex = true)
    {
        if (!_initialized) InitDefaults();

        // Only string defaults are used here, so a key registered as an int has an empty fallback
        // and returns 0. The value is split on single spaces; for example, "10 20 30" at index 5
        // gives 30 with clamping and 0 without. A negative index is clamped to 0 either way. A
        // double space yields an empty entry, on which int.Parse throws.
        string defaultVal = sDefault.ContainsKey(key) ? sDefault[key] : string.Empty;
        string str = RemoteSettings.GetString(key, defaultVal);
        if (str != null && str.Length > 0)
        {
            string[] vals = str.Split(' ');
            if (!clampIndex && index >= vals.Length) return 0;
            index = Mathf.Clamp(index, 0, vals.Length - 1);
            return int.Parse(vals[index]);
        }
        else
        {
            return 0;
        }
    }
    public static float GetFloat(string key)
    {
        if (!_initialized) InitDefaults();

        // The float dictionary is checked first, then the int dictionary, then the string
        // dictionary parsed with the invariant culture. A key with no default falls back to 0.
        float v = 0f;
        if (fDefault.ContainsKey(key))
        {
            v = fDefault[key];
        }
        else if (iDefault.ContainsKey(key))
        {
            v = (float)iDefault[key];
        }
        else if (sDefault.ContainsKey(key))
        {
            v = float.Parse(sDefault[key], System.Globalization.CultureInfo.InvariantCulture);
        }
        return RemoteSettings.GetFloat(key, v);
    }
    public static float GetFloat(string key, int index, bool clampIndex = true)
    {
        if (!_initialized) InitDefaults();

        string defaultVal = sDefault.ContainsKey(key) ? sDefault[key] : string.Empty;
        string str = RemoteSettings.GetString(key, defaultVal);
        if (str != null && str.Length > 0)
        {
            string[] vals = str.Split(' ');
            if (!clampIndex && index >= vals.Length) return 0;
            index = Mathf.Clamp(index, 0, vals.Length - 1);
            // The invariant culture means "1.5" reads as 1.5 on every device locale.
            return float.Parse(vals[index], System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            return 0f;
        }
    }
    public static string GetString(string key)
    {
        if (!_initialized) InitDefaults();

        // Only string defaults are used here. For example, VideoAdReward is registered as the int
        // 300, so without a remote value this returns an empty string rather than "300".
        if (sDefault.ContainsKey(key))
        {
            return RemoteSettings.GetString(key, sDefault[key]);
        }
        else
        {
            return RemoteSettings.GetString(key, string.Empty);
        }
    }
    public static string GetString(string key, int index, bool clampIndex = true)
    {
        if (!_initialized) InitDefaults();

        string defaultVal = sDefault.ContainsKey(key) ? sDefault[key] : string.Empty;
        string str = RemoteSettings.GetString(key, defaultVal);
        if (str != null && str.Length > 0)
        {
            string[] vals = str.Split(' ');
            // Out of range with clamping off gives an empty string. With clamping on, the index is
            // pulled to the nearest entry, as in the indexed GetInt.
            if (!clampIndex && index >= vals.Length) return string.Empty;
            index = Mathf.Clamp(index, 0, vals.Length - 1);
            return vals[index];
        }
        else
        {
            return string.Empty;
        }
    }

    public static string[] GetStringsArray(string key)
    {
        if (!_initialized) InitDefaults();

        string defaultVal = sDefault.ContainsKey(key) ? sDefault[key] : string.Empty;
        string str = RemoteSettings.GetString(key, defaultVal);
        if (str != null && str.Length > 0)
        {
            return str.Split(' ');
        }
        else
        {
            // An empty or missing value gives null, not an empty array, so callers must check for
            // it.
            return null;
        }
    }
    /// <summary>
    /// Uses commas, unlike the space-separated indexed getters. Without a remote key it reads the
    /// string or int default registered in InitDefaults, else iaDefault, which throws
    /// KeyNotFoundException for a key registered nowhere.
    /// </summary>
    public static int[] GetIntArray(string key)
    {
        if (!_initialized) InitDefaults();

        // A string default wins over an int default. An int default is turned into text, so 5
        // becomes "5" and the method returns {5}.
        string defaultVal = sDefault.ContainsKey(key) ? sDefault[key] : iDefault.ContainsKey(key) ? iDefault[key].ToString() : null;
        if (RemoteSettings.HasKey(key) || defaultVal != null)
        {
            string[] strVals = RemoteSettings.GetString(key, defaultVal).Split(',');
            int[] iVals = new int[strVals.Length];
            for (int i = 0; i < iVals.Length; i++)
            {
                // int.Parse accepts surrounding spaces, so "1, 2,3" gives {1, 2, 3}. An empty
                // entry, such as the one after a trailing comma, throws FormatException.
                iVals[i] = int.Parse(strVals[i]);
            }
            return iVals;
        }
        else
        {
            // The stored array itself is returned, so a caller that changes its elements also
            // changes the default seen by later calls.
            return iaDefault[key];
        }
    }
}
