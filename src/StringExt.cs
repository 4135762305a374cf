/*
 * Parses numbers from strings with hand-written digit loops, builds Vector2 values from comma
 * pairs, and checks an MD5 signature line in a block of text. The number parsers skip any
 * character that is neither a digit nor a leading '-'. ToVector2 builds on ToFloat, and
 * VerifySignature builds on Md5Sum.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;

public static class StringExt
{
    /// <summary>
    /// Collects every digit in order and ignores other characters, so "a1-2b3" gives 123. A '-'
    /// counts only before the first digit and makes the result negative. With no digits the sign
    /// stays 0, so "" and "-" both return 0.
    /// </summary>
    public static long ToLong(string value)
    {
        long res = 0;
        long signOrDigit = 0;

        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (c == '-' && signOrDigit == 0)
            {
                signOrDigit = -1;
            }
            else
            {
                if (c >= '0' && c <= '9')
                {
                    // Arithmetic is unchecked by default, so digits past the long range wrap
                    // around rather than throw.
                    res = res * 10 + (c - '0');

                    if (signOrDigit == 0)
                    {//add positive sign
                        signOrDigit = 1;
                    }
                }
            }
        }
        return res * signOrDigit;
    }

    /// <summary>
    /// Same rules as ToLong but in int, e.g. "-12px" gives -12.
    /// </summary>
    public static int ToInt(this string value)
    {
        int res = 0;
        int signOrDigit = 0;

        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (c == '-' && signOrDigit == 0)
            {
                signOrDigit = -1;
            }
            else
            {
                if (c >= '0' && c <= '9')
                {
                    res = res * 10 + (c - '0');

                    if (signOrDigit == 0)
                    {//add positive sign
                        signOrDigit = 1;
                    }
                }
            }
        }
        return res * signOrDigit;
    }

    public static byte ToByte(string value)
    {
        // The cast keeps the low 8 bits, e.g. "300" gives 44.
        return (byte)ToInt(value);
    }

    /// <summary>
    /// The first ',' or '.' starts the fraction, and each later digit adds digit/10, then digit/100
    /// and so on. Any further separator is skipped. For example, "-3,25" gives -(3 + 0.2 + 0.05) =
    /// -3.25.
    /// </summary>
    public static float ToFloat(this string value)
    {
        int fractionDivisor = 0; //digit after ','
        float res = 0;
        int signOrDigit = 0;

        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (c == '-' && signOrDigit == 0)
            {
                signOrDigit = -1;
            }
            else
            {
                if (c == ',' || c == '.')
                {
                    if (fractionDivisor == 0)
                    {
                        fractionDivisor = 10;
                        continue;
                    }
                }

                if (c >= '0' && c <= '9')
                {
                    if (fractionDivisor > 0)
                    {
                        res += ((float)(c - '0')) / fractionDivisor;
                        fractionDivisor *= 10;
                    }
                    else
                    {
                        res = res * 10 + (c - '0');
                    }

                    if (signOrDigit == 0)
                    {//add positive sign
                        signOrDigit = 1;
                    }
                }
            }
        }
        return res * signOrDigit;
    }

    public static Vector2 ToVector2(this string value)
    {
        Vector2 res = Vector2.zero;
        // Because the split is on ',', the decimal separator here must be '.': "1.5,2" gives (1.5,
        // 2), while "1,5,2" gives (1, 5). Missing parts stay 0.
        string[] arrayValue = value.Split(',');
        if (arrayValue.Length > 0)
            res.x = StringExt.ToFloat(arrayValue[0]);
        if (arrayValue.Length > 1)
            res.y = StringExt.ToFloat(arrayValue[1]);
        return res;
    }

    /// <summary>
    /// Splits text into non-empty lines. A line starting with "timestamp" supplies the expected
    /// hash as its second whitespace-separated field; if several do, the last such line wins. Lines
    /// starting with '#' after trimming are dropped, and all other lines are joined with no
    /// separator. The MD5 of md5Key + body + md5Key is then compared ordinally, so the field must
    /// be lowercase hex as Md5Sum produces. Returns the hash on a match, and null otherwise or when
    /// no field was found.
    /// </summary>
    public static string VerifySignature(string text)
    {
        if (string.IsNullOrEmpty(text))
            return null;
        string strForVerification;
        string keyForSignature = "timestamp";
        string md5Key = "SIGNATURE_SECRET_PLACEHOLDER";
        string originalStr = String.Empty;
        string value = null;
        string[] lines = text.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; i++)
        {
            string trimmedLine = lines[i].Trim();

            if (trimmedLine.StartsWith(keyForSignature))
            {
                string[] kvp = trimmedLine.Split(new string[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                if (kvp.Length > 1)
                    value = kvp[1];
            }
            else
            {
                if (trimmedLine.StartsWith("#"))
                {
                    continue;
                }
                // The untrimmed line is appended, so leading and trailing spaces count toward the
                // hash while line breaks do not.
                originalStr += lines[i];
            }
        }

        if (value == null)
            return null;

        strForVerification = md5Key + originalStr + md5Key;

        string hashStr = Md5Sum(strForVerification);
        if (value == hashStr)
        {
            return hashStr;
        }

        return null;
    }

    /// <summary>
    /// Hashes the UTF-8 bytes and writes each of the 16 hash bytes as two lowercase hex digits. The
    /// result is therefore always 32 characters, and the final PadLeft leaves it unchanged.
    /// </summary>
    public static string Md5Sum(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        using System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hashed bytes to a string (base 16)
        string hashString = String.Empty;

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
}
