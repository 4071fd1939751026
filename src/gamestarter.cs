using UnityEngine;
using TMPro;

public class gamestarter : MonoBehaviour
{
    [SerializeField]
    private float bpm;
    private float spb;
    private float timer;
    private float timeroffset;
    /// <summary>
    /// On successive beats this shows 4, 3, 2 and 1, and the game starts on the fifth beat.
    /// </summary>
    private int counter = 5;
    [SerializeField]
    private TextMeshPro text;
    private Color origcolor;
    private Color color;
    [SerializeField]
    private AudioSource musica;
    [SerializeField]
    private AudioSource cowbell;
    
    void Start()
    {
        spb = 60/bpm;
        // Gameplay stays frozen until the count ends. The count follows the cowbell's playback
        // position, which keeps advancing while timeScale is 0.
        Time.timeScale = 0;
        origcolor = text.color;
    }

    // Update is called once per frame
    void Update()
    {
        if(timer < 0){ //Runs the Beat the next time it the music goes on beat.
            counter--; //Decrease counter by one each beat.
            
            if(counter == 0){ //If it equals 0 at the start of a new beat then the game starts.
                musica.Play();
                Time.timeScale = 1;
                Destroy(gameObject);
            }
            text.text = counter.ToString(); //Set the countdown text to the counter value.
            timeroffset += spb; //Change the amount of time offset from the current time.
            // This keeps the next frame in the else branch so the same beat does not fire twice.
            timer = spb;
        }
        else{ //Runs each frame, decrements the timer by however long the frame is.
            timer = timeroffset-cowbell.time; //Sets the timer to the amount offset(When the time until the next beat will finish) minus where the music is in the clip.
            // When timer equals spb, scale is 1 and alpha 1. Halfway through the beat they are
            // 1.25 and 0.5, and on the beat 1.5 and 0.
            float scale = 1.5f-timer/2/spb; //Changes the scale to be 0.5 bigger and 0.5 smaller over one beat.
            transform.localScale = new Vector2(scale,scale);
            color = origcolor;
            color.a = timer/spb; //Makes the text more transparent as it gets smaller to mimic granular synthesis.
            text.color = color;
        }
    }
}
