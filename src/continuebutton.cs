/*
 * Starts a one-time fade when anything enters this trigger. Over pulsetime seconds the button
 * colour moves from pulsecolor back to its original, the black screen fades in and the music fades
 * out. Then manager.sceneID is set, the tutorial flag is optionally cleared, and scenename is
 * loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class continuebutton : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer blackscreen;
    private bool pulsing;
    [SerializeField]
    private SpriteRenderer sr;
    [SerializeField]
    private float pulsetime;
    [SerializeField]
    private Color pulsecolor;
    private float pulsetimer;
    private Color origcolor;
    [SerializeField]
    private AudioSource musica;
    [SerializeField]
    private int sceneID;
    [SerializeField]
    private string scenename;
    [SerializeField]
    private bool deactivatetutorial;

    void Start()
    {
        origcolor = sr.color;
    }

    // Update is called once per frame
    void Update()
    {
        if(pulsing){
            pulsetimer -= Time.deltaTime;
            // pulsetimer/pulsetime falls from 1 to 0; with pulsetime 2, after 1.5 s the ratio is
            // 0.25, so the colour is mostly original, black alpha is 0.75 and volume is 0.25.
            sr.color = Color.Lerp(origcolor,pulsecolor,pulsetimer/pulsetime);
            blackscreen.color = new Color(0,0,0,1-pulsetimer/pulsetime);
            musica.volume = pulsetimer/pulsetime;
            if(pulsetimer <= 0){
                if(deactivatetutorial) manager.showtutorial = false;
                manager.sceneID = sceneID;
                SceneManager.LoadScene(scenename);
            }
        }
    }

    private void OnTriggerEnter2D(){
        if(!pulsing){
            blackscreen.sortingOrder = 11;
            sr.color = pulsecolor;
            pulsing = true;
            pulsetimer = pulsetime;
        }
    }
}
