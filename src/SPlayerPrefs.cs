/*
 * Stores strings, ints, floats, bools and comma-joined lists in Unity PlayerPrefs as encrypted
 * text. Each setter turns its value into a string, passes it through encrypt (UTF-16 bytes, DES
 * with the static key and iv, then Base64), writes it with PlayerPrefs.SetString and saves at
 * once. Each getter checks HasKey, then decrypts and parses. It returns its default when the key
 * is absent or when decryption or parsing throws. Every value is stored as a string, so keys
 * written here must be read back through this class and not through PlayerPrefs.GetInt or
 * GetFloat.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;

/// <summary>
/// Encripts and stores strings into PlayerPrefs.
/// </summary>
public class SPlayerPrefs : ScriptableObject
{
    //You need to remember that  Key and IvKey ARE USED BOTH for ENCRYPTION and DECRYPTION, so if you change the values after you used encrypted data(saved using these keys), you will not be able to decrypt it later.

    private static byte[] key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
    /// <summary>
    /// DES takes an 8-byte key and an 8-byte iv. A decrypt failure caused by changed arrays lands
    /// in the getters' catch blocks, which then return the default.
    /// </summary>
    private static byte[] iv = { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

    #region Strings

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, encrypt(value));
        // Every setter flushes to disk, so a run of sets writes once per call.
        Save();
    }

    public static string GetString(string key, string defaultValue)
    {
        if (!HasKey(key))
        {
            return defaultValue;
        }

        try
        {
            // Text that isn't valid Base64, or that fails DES padding, throws inside decrypt and
            // is caught here, so a corrupted or hand-edited entry reads as defaultValue.
            return decrypt(PlayerPrefs.GetString(key));
        }
        catch (Exception ex)
        {
            return defaultValue;
        }
    }

    public static string GetString(string key)
    {
        return GetString(key, string.Empty);
    }

    #endregion

    #region Ints

    public static void SetInt(string key, int value)
    {
        // Ints are saved as encrypted decimal text, e.g. 42 is stored as encrypt("42"), not as a
        // PlayerPrefs int.
        PlayerPrefs.SetString(key, encrypt(value.ToString()));
        Save();
    }

    public static int GetInt(string key, int defaultValue)
    {
        if (!HasKey(key))
        {
            return defaultValue;
        }

        try
        {
            string result = decrypt(PlayerPrefs.GetString(key));
            // int.Parse throws on text that isn't an int, e.g. a value written by SetFloat under
            // the same key, and the catch then yields defaultValue.
            return int.Parse(result);
        }
        catch (Exception ex)
        {
            return defaultValue;
        }
    }

    public static int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    #endregion

    #region Floats

    public static void SetFloat(string key, float value)
    {
        // InvariantCulture keeps '.' as the decimal point, so a value saved under a comma-decimal
        // locale still parses in GetFloat, which uses the same culture.
        PlayerPrefs.SetString(key, encrypt(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        Save();
    }

    public static float GetFloat(string key, float defaultValue)
    {
        if (!HasKey(key))
        {
            return defaultValue;
        }

        try
        {
            string result = decrypt(PlayerPrefs.GetString(key));
            return float.Parse(result, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            return defaultValue;
        }
    }

    public static float GetFloat(string key)
    {
        return GetFloat(key, 0.0f);
    }

    #endregion

    #region Bools

    public static void SetBool(string key, bool value)
    {
        // bool.ToString gives "True" or "False", which bool.Parse in GetBool accepts regardless of
        // case.
        PlayerPrefs.SetString(key, encrypt(value.ToString()));
        Save();
    }

    public static bool GetBool(string key)
    {
        return GetBool(key, false);
    }

    public static bool GetBool(string key, bool defaultValue)
    {
        if (!HasKey(key))
        {
            return defaultValue;
        }

        try
        {
            string result = decrypt(PlayerPrefs.GetString(key));
            return bool.Parse(result);
        }
        catch (Exception ex)
        {
            return defaultValue;
        }
    }

    #endregion

    #region Arrays

    public static void SetStringArray(string key, string[] value)
    {
        string toSave = string.Empty;
        int index = 0;
        foreach (string item in value)
        {
            // Items are joined with ',' and nothing is escaped, so items must not contain ','. An
            // empty array saves as the empty string.
            toSave += index == 0 ? item : "," + item;

            index++;
        }

        PlayerPrefs.SetString(key, encrypt(toSave));
        Save();
    }

    public static void SetIntArray(string key, List<int> value)
    {
        string toSave = string.Empty;
        for (int i = 0; i < value.Count; i++)
        {
            // For example, [3, 7, 12] becomes "3,7,12" before encryption.
            toSave += i == 0 ? (string.Empty + value[i]) : ("," + value[i]);
        }

        PlayerPrefs.SetString(key, encrypt(toSave));
        Save();
    }

    public static void SetListIntArray(string key, List<List<int>> value)
    {
        string toSave = string.Empty;
        for (int i = 0; i < value.Count; i++)
        {
            // Rows are separated by '|' and values within a row by ','. For example,
            // [[1,2],[],[3]] becomes "1,2||3".
            toSave += i == 0 ? string.Empty : "|";

            for (int j = 0; j < value[i].Count; j++)
            {
                toSave += j == 0 ? (string.Empty + value[i][j]) : ("," + value[i][j]);
            }
        }

        PlayerPrefs.SetString(key, encrypt(toSave));
        Save();
    }

    /// <summary>
    /// defaultValue uses the same "1,2|3" format and is parsed when the key is missing or the
    /// stored value fails. An empty string gives no rows, and an empty segment gives an empty row,
    /// so "1,2||3" reads back as three rows. A list holding one empty row saves as "" and reads
    /// back with no rows.
    /// </summary>
    public static List<List<int>> GetListIntArray(string key, string defaultValue)
    {
        if (!HasKey(key))
        {
            List<List<int>> result = new List<List<int>>();
            string[] strings = (defaultValue != string.Empty) ? defaultValue.Split('|') : new string[0];
            for (int i = 0; i < strings.Length; i++)
            {
                List<int> row = new List<int>();
                string[] subStrings = (strings[i] != string.Empty) ? strings[i].Split(',') : new string[0];
                for (int j = 0; j < subStrings.Length; j++)
                {
                    row.Add(int.Parse(subStrings[j]));
                }

                result.Add(row);
            }

            return result;
        }

        try
        {
            string value = decrypt(PlayerPrefs.GetString(key));
            List<List<int>> result = new List<List<int>>();
            string[] strings = (value != string.Empty) ? value.Split('|') : new string[0];
            for (int i = 0; i < strings.Length; i++)
            {
                List<int> row = new List<int>();
                string[] subStrings = (strings[i] != string.Empty) ? strings[i].Split(',') : new string[0];
                for (int j = 0; j < subStrings.Length; j++)
                {
                    row.Add(int.Parse(subStrings[j]));
                }

                result.Add(row);
            }

            return result;
        }
        catch (Exception ex)
        {
            // If defaultValue itself holds a non-integer, int.Parse throws here and the exception
            // leaves the method.
            List<List<int>> result = new List<List<int>>();
            string[] strings = (defaultValue != string.Empty) ? defaultValue.Split('|') : new string[0];
            for (int i = 0; i < strings.Length; i++)
            {
                List<int> row = new List<int>();
                string[] subStrings = (strings[i] != string.Empty) ? strings[i].Split(',') : new string[0];
                for (int j = 0; j < subStrings.Length; j++)
                {
                    row.Add(int.Parse(subStrings[j]));
                }

                result.Add(row);
            }

            return result;
        }
    }

    public static string[] GetStringArray(string key)
    {
        // A missing key yields the one-element array {"0"}, not an empty one.
        return GetStringArray(key, "0");
    }

    public static string[] GetStringArray(string key, string defaultValue)
    {
        if (!HasKey(key))
        {
            // Splitting an empty defaultValue gives one empty string, not an empty array.
            return defaultValue.Split(',');
        }

        try
        {
            string value = decrypt(PlayerPrefs.GetString(key));
            return value.Split(',');
        }
        catch (Exception ex)
        {
            return defaultValue.Split(',');
        }
    }

    /// <summary>
    /// Every comma-separated piece must parse as an int. A stored "" (SetIntArray with an empty
    /// list) throws and falls to the default branch. defaultValue must be a non-empty list of ints,
    /// because its pieces are parsed the same way outside any catch.
    /// </summary>
    public static List<int> GetIntArray(string key, string defaultValue)
    {
        if (!HasKey(key))
        {
            List<int> result = new List<int>();
            for (int i = 0; i < defaultValue.Split(',').Length; i++)
            {
                result.Add(int.Parse(defaultValue.Split(',')[i]));
            }

            return result;
        }

        try
        {
            string value = decrypt(PlayerPrefs.GetString(key));
            List<int> result = new List<int>();
            for (int i = 0; i < value.Split(',').Length; i++)
            {
                result.Add(int.Parse(value.Split(',')[i]));
            }

            return result;
        }
        catch (Exception ex)
        {
            List<int> result = new List<int>();
            for (int i = 0; i < defaultValue.Split(',').Length; i++)
            {
                result.Add(int.Parse(defaultValue.Split(',')[i]));
            }

            return result;
        }
    }

    #endregion

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void DeleteAll()
    {
        // This clears every PlayerPrefs entry, including ones not written by this class.
        PlayerPrefs.DeleteAll();
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    #region Save

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    public void OnApplicationQuit()
    {
        PlayerPrefs.Save();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        PlayerPrefs.Save();
    }

    #endregion

    #region SPrivate Methods

    /// <summary>
    /// Encoding.Unicode gives two bytes per char, so "ab" is 4 bytes. TransformFinalBlock pads them
    /// to one 8-byte DES block, which Base64 turns into 12 characters.
    /// </summary>
    public static string encrypt(string s)
    {
        //Encode string to chars
        byte[] encodedText = Encoding.Unicode.GetBytes(s);

        //Create encryptor
        ICryptoTransform cryptor = DES.Create().CreateEncryptor(key, iv);

        //encrypt and return resulting string
        byte[] result = cryptor.TransformFinalBlock(encodedText, 0, encodedText.Length);

        return Convert.ToBase64String(result);
    }

    /// <summary>
    /// Undoes encrypt step by step. It throws on text that isn't Base64 or whose padding doesn't
    /// check out, and the getters catch that.
    /// </summary>
    public static string decrypt(string s)
    {
        //Decode from Base64 string to bytes
        byte[] encryptedData = Convert.FromBase64String(s);

        //Create decryptor
        ICryptoTransform cryptor = DES.Create().CreateDecryptor(key, iv);

        //Decrypt bytes
        byte[] result = cryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);

        //Decrypt string to original view
        return Encoding.Unicode.GetString(result);
    }

    #endregion
}
