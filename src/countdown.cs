/*
 * Drives a beat-synced on-screen cue from the playback position of collectathon. It counts whole
 * bars of four spb beats until bar 15, then shows "!", "3", "2", "1" one beat apart, each growing
 * and fading. Next it swaps the text for the explosion sprite, and fourteen bars later shows a
 * final "!" that fades over a full bar.
 */
using UnityEngine;
using TMPro;

public class countdown : MonoBehaviour
{
    private float starttime;
    private float oldtime;
    private float timer;
    private float timeroffset;
    [SerializeField]
    private TextMeshPro text;
    [SerializeField]
    private AudioSource collectathon;
    [SerializeField]
    private float bpm;
    private float spb;
    private int counter;
    [SerializeField]
    private SpriteRenderer explosion;
    private Color origcolor;
    private Color color;
    
    void Start()
    {
        spb = 60/bpm;
        origcolor = text.color;
    }

    // Update is called once per frame
    void Update()
    {

        if(timer < 0){
            // timer climbs from minus the step length to 0 before each offset is reached, so for a
            // one-beat step the scale goes from 1 to 2 and alpha from 1 to 0.
            if(counter > 15 && counter <= 20){
                float scale = 2+timer/spb;
                transform.localScale = new Vector2(scale,scale);
                color = origcolor;
                color.a = -timer/spb;
                text.color = color;
            }
            else if(counter == 35){
                float scale = 2+timer/spb/4;
                transform.localScale = new Vector2(scale,scale);
                color = origcolor;
                color.a = -timer/spb/4;
                text.color = color;
            }
        }
        else{
            // At 120 bpm (spb 0.5) a bar is 2 s, so "!" appears at 30 s, the explosion at 32 s and
            // the final "!" at 60 s.
            if(counter < 15 || (counter > 19 && counter != 34)){
                timeroffset+=(spb*4);
                counter++;
            }
            else if(counter < 19){
                transform.localScale = new Vector2(1,1);
                text.color = origcolor;
                if(counter == 15) text.text = "!";
                else if(counter == 16) text.text = "3";
                else if(counter == 17) text.text = "2";
                else if(counter == 18) text.text = "1";
                timeroffset += spb;
                counter++;
            }
            else if(counter == 19){
                explosion.enabled = true;
                transform.localScale = new Vector2(1,1);
                text.enabled = false;
                counter++;
            }
            else if(counter == 34){
                text.enabled = true;
                explosion.enabled = false;
                transform.localScale = new Vector2(1,1);
                text.color = origcolor;
                text.text = "!";
                timeroffset += spb*4;
                counter++;
            }
        }
        timer = collectathon.time-timeroffset;
    }
}
