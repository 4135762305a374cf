/*
 * Static screen-recording and broadcast hooks that do no work: every availability and state query
 * returns false, StartRecording returns true, and the stop, preview and discard methods are empty.
 */
using UnityEngine;

public class ReplayKitHelper : MonoBehaviour
{
    //Видео начало
    public static bool isBroadcastAvaliable()
    {
        return false;
    }

    public static void StopBroadcasting()
    {
    }

    public static bool isBroadcasting()
    {
        return false;
    }

    public static bool isRecordAvaliable()
    {
        return false;
    }

    public static bool StartRecording()
    {
        try
        {
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    public static void StopRecording()
    {
    }

    public static bool isRecording()
    {
        return false;
    }

    public static void PreviewRecording()
    {
    }

    public static void DiscardRecording()
    {
    }
}
//Видео конец
