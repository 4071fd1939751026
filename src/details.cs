/*
 * Fills the results line for sorted position id in manager.data with people, kills:deaths and
 * survival time, or blanks it and hides placenum when fewer entries exist.
 */
using UnityEngine;
using TMPro;

public class details : MonoBehaviour
{
    
    [SerializeField]
    private int id;
    [SerializeField]
    private TextMeshPro placenum;
    private TextMeshPro text;
    private playerdata data;
    void Start()
    {
        text = GetComponent<TextMeshPro>();
        if(id < manager.data.Count) {
            data = manager.data[id];
            string extra;
            // timeofdeath -1 marks a survivor.
            if(data.timeofdeath == -1) extra = "Last One Standing!";
            else extra = "Seconds Survived - " + string.Format("{0:0.00}",data.timeofdeath);
            text.text = "# - " + data.people + ", KDR - " + data.kills + ":" + data.deaths + ",\n"
                + extra;
        
        }
        else{
            text.text = "";
            placenum.enabled = false;
        }
    }
}
