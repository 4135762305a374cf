/*
 * Turns a plain text file beside the application into a list of Hashtables, each holding an int
 * OfferLvl and a string OfferStr.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class SpecialOffers
{
    // Reads SpecialOffers.txt (lines "OfferLvl;OfferStr", '#' starts a comment) shipped beside the game.
    public static List<Hashtable> readOffers()
    {
        List<Hashtable> offers = new List<Hashtable>();
        foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "SpecialOffers.txt")))
        {
            string[] parts = line.Trim().Split(';');
            // Blank lines and lines with no ';' are skipped, and any fields after the second are
            // ignored.
            if (parts.Length < 2 || parts[0].StartsWith("#"))
                continue;
            Hashtable offer = new Hashtable();
            // A non-numeric level makes int.Parse throw, which ends the whole read, as a missing
            // file also does.
            offer["OfferLvl"] = int.Parse(parts[0]);
            offer["OfferStr"] = parts[1];
            offers.Add(offer);
        }
        return offers;
    }
}
