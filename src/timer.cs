/*
 * Shows the round's remaining time as m:ss, taken from the collectathon track's playback position,
 * and publishes the raw time to manager.time.
 */
using System;
using TMPro;
using UnityEngine;

public class timer : MonoBehaviour
{
    [SerializeField] private TextMeshPro text;
    [SerializeField] private float secondsinround;
    [SerializeField] private AudioSource collectathon;

    private float starttime;
    private float oldtime;
    private float time;
    private DateTime timeobj;

    // Update is called once per frame
    void Update()
    {
        oldtime = time;
        time = collectathon.time;
        manager.time = time;

        if (Math.Floor(-oldtime) != Math.Floor(-time)) // seconds position has changed
        {
            // The cast truncates before scaling: 60 − 5.2 = 54.8 becomes 54 s, shown as "0:54".
            timeobj = new DateTime((long)(secondsinround - time) * TimeSpan.TicksPerSecond);
            text.text = timeobj.ToString("m:ss");
        }
    }
}
