/*
 * Holds a per-player results record and static state shared across scenes: player counts,
 * collected results, scene number, round clock and free colour slots, plus a sort that ranks the
 * results.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class playerdata{
    public int kills;
    public int deaths;
    public int captures;
    public int people;
    public Color color;
    public float timeofdeath;
    public GameObject obj;
    public playerdata(int k, int d, int c, int p, Color col, float t, GameObject o){
        kills = k;
        deaths = d;
        captures = c;
        people = p;
        timeofdeath = t;
        color = col;
        obj = o;
    }
}

public static class manager
{
    public static int players = 0;
    public static List<playerdata> data = new List<playerdata>();
    public static int sceneID = 0;
    public static float time;
    public static List<int> colorsavailable = new List<int>{0,1,2,3,4,5,6,7};
    public static float secondsinround = 75.455f-10;
    public static bool showtutorial = true;

    public static void sortplayers(){
        // Ranks by people descending, then timeofdeath descending, then integer kills/deaths
        // (kills alone when deaths is 0, so 5:2 scores 2), then kills.
        data = data.OrderByDescending(data => data.people)
        .ThenByDescending(data => data.timeofdeath)
        .ThenByDescending(data => data.deaths==0 ? data.kills : data.kills/data.deaths)
        .ThenByDescending(data => data.kills).ToList();
    }
}
