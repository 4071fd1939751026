/*
 * Runs the start pad: trigger enters and exits count the players standing on it, and UpdateLabel
 * shows that count against allplayers and arms or cancels the transition. Once at least two
 * players are all on the pad, Update grows the transition bar. It then either shows the
 * instructions with a half-second fade from black, freezing the count, or loads maingame.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class playbutton : MonoBehaviour
{
    private int allplayers;
    private int players;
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
    private TextMeshPro playerdisp;
    [SerializeField]
    private Color failcolor;
    private float transitiontimer=-1;
    [SerializeField]
    private Transform transition;
    [SerializeField]
    private float transitiontime;
    [SerializeField]
    private GameObject instructions;
    [SerializeField]
    private SpriteRenderer blackscreen;
    private bool tutorial;
    [SerializeField]
    private GameObject removebutton;
    public bool intutorial{
        get{return tutorial;} //So player presses don't register when in the tutorial.
    }


    /// <summary>
    /// Runs before Start empties manager.data, so allplayers is read from the previous results list
    /// first.
    /// </summary>
    void Awake(){
        allplayers = manager.data.Count;
        manager.players = allplayers;
    }

    void Start()
    {
        manager.sceneID = 0;
        origcolor = sr.color;
        playerdisp.color = failcolor;
        manager.data = new List<playerdata>();
        tutorial = false;
        UpdateLabel();
    }

    // Update is called once per frame
    void Update()
    {
        if(pulsing){
            pulsetimer -= Time.deltaTime;
            sr.color = Color.Lerp(origcolor,pulsecolor,pulsetimer/pulsetime);
            if(pulsetimer <= 0) pulsing = false;
        }
        if(transitiontimer != -1){
            if(transitiontimer < transitiontime){ //Transition to the game.
                transitiontimer+=Time.deltaTime;
                // The height is 2*(1-cos(t/transitiontime*pi/2)): 0 at the start, about 0.59
                // halfway, and 2 at the end. The width stays 21.
                transition.localScale = new Vector3(21,(1-(float)System.Math.Cos(transitiontimer/transitiontime*System.Math.PI/2))*2);
            }
            else if(transitiontimer < transitiontime+0.5){ //Fade to black for half a second.
                // Copies the latest total, which AddPlayer and RemovePlayer may have changed since
                // Awake.
                manager.players = allplayers;
                if(manager.showtutorial){
                    tutorial = true;
                    transitiontimer+=Time.deltaTime;
                    removebutton.SetActive(false);
                    instructions.SetActive(true);
                    // Alpha is 2*(0.5 minus the time past transitiontime), falling from 1 to 0
                    // over the half second; after that no branch runs and the instructions stay
                    // up.
                    blackscreen.color = new Color(0,0,0,2*(0.5f-transitiontimer+transitiontime));
                }
                else{
                    blackscreen.sortingOrder = 11;
                    blackscreen.color = Color.black;
                    manager.sceneID = 1;
                    SceneManager.LoadScene("maingame");
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other){
        if(!tutorial){
            players++;
            sr.color = pulsecolor;
            pulsing = true;
            pulsetimer = pulsetime;
            UpdateLabel();
        }
    }

    private void OnTriggerExit2D(Collider2D other){
        if(!tutorial){
            players--;
            UpdateLabel();
        }
    }

    private void AddPlayer(){
        allplayers++;
        UpdateLabel();
    }

    private void RemovePlayer(){
        allplayers--;
        UpdateLabel();
    }

    private void UpdateLabel(){
        playerdisp.text = players+"/"+allplayers;
        // Fewer than two players, or anyone off the pad, cancels the transition and collapses the
        // bar. A full pad sets the timer to 0, so each further change restarts the grow.
        if(allplayers < 2 || players < allplayers){
            playerdisp.color = failcolor;
            transitiontimer = -1;
            transition.localScale = new Vector3(21,0);
        }
        else{
            playerdisp.color = Color.white;
            transitiontimer = 0;
        }
    }
}
