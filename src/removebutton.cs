/*
 * Flashes to pulsecolor when a Pulse message arrives, tells playbutton to remove a player, and
 * fades back to the original colour over pulsetime.
 */
using UnityEngine;

public class removebutton : MonoBehaviour
{
    [SerializeField] private GameObject playbutton;
    [SerializeField] private SpriteRenderer sr;
    [SerializeField] private float pulsetime;
    [SerializeField] private Color pulsecolor;

    bool pulsing = false;
    float pulsetimer;
    Color origcolor;

    private void Start()
    {
        origcolor = sr.color;
    }

    private void Update()
    {
        if (pulsing)
        {
            pulsetimer -= Time.deltaTime;
            // The ratio runs from 1 down to 0, so the colour fades from pulsecolor back to
            // origcolor. Lerp clamps the final negative step.
            sr.color = Color.Lerp(origcolor, pulsecolor, pulsetimer / pulsetime);
            if (pulsetimer <= 0f)
            {
                pulsing = false;
            }
        }
    }

    private void Pulse()
    {
        sr.color = pulsecolor;
        pulsing = true;
        pulsetimer = pulsetime;
        playbutton.SendMessage("RemovePlayer");
    }
}
