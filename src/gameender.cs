using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class gameender : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro text;
    [SerializeField]
    private AudioSource whistle;
    private GameObject[] players;
    private bool endinggame;
    [SerializeField]
    private SpriteRenderer blackscreen;
    [SerializeField]
    private AudioSource musica;
    void Start()
    {
        // Results from any earlier round are cleared so that AddData starts from an empty list.
        manager.data = new List<playerdata>();
        endinggame = false;
    }

    // Update is called once per frame
    void Update()
    {
        if(manager.players <= 1 || manager.secondsinround < manager.time){
            if(!endinggame) EndGame(); //Condition for game to end: the round is over (out of time) and one player is still alive or only one player is alive.
        }
    }

    /// <summary>
    /// Player data must be gathered here, before the wait, because SwitchScene sorts it afterwards.
    /// </summary>
    public void EndGame(){
        endinggame = true;
        // This finds only active objects tagged Player, and each must have a player component.
        players = GameObject.FindGameObjectsWithTag("Player");
        foreach(GameObject player in players){
            player.GetComponent<player>().AddData(); //Create playerdata objects from each player.
        }
        text.enabled = true;
        whistle.Play();
        StartCoroutine(SwitchScene());
    }

    IEnumerator SwitchScene(){
        // With timeScale at 0 the game is frozen, so the wait has to use realtime or it would
        // never end.
        Time.timeScale = 0;
        musica.Pause();
        yield return new WaitForSecondsRealtime(2); //Wait for two seconds.
        blackscreen.enabled = true;
        // timeScale carries over into the next scene, so it is restored before loading.
        Time.timeScale = 1;
        manager.sceneID = 2;
        manager.sortplayers(); //Sort data.
        foreach(GameObject player in players){
            player.GetComponent<player>().Okay(); //Make gameobjects and scripts compatable with Death Room.
        }
        SceneManager.LoadScene("endscreen");
    }
}
