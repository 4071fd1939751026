/*
 * When a collider tagged lilguy enters this trigger, resets manager.sceneID to 0 and loads Menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class backbutton : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D col){
        if(col.CompareTag("lilguy")){
            manager.sceneID = 0;
            SceneManager.LoadScene("Menu");
        }
    }
}
