/*
 * Spawns a ppl child at a random position and heading each time the collectathon track passes the
 * next beat offset, stopping once the offset reaches 21 s.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class pplspawner : MonoBehaviour
{
    [SerializeField] private float bpm;
    [SerializeField] private GameObject ppl;
    [SerializeField] private AudioSource collectathon;

    private float spb;
    private float timer;
    private float timeroffset = 0;

    void Start()
    {
        spb = 60f / bpm;
        // This is integer division: 2 or 3 players give ×4, 4 to 7 players give ×2.
        spb *= 4 / Unity.Mathematics.math.floorlog2(manager.players);
    }

    void Update()
    {
        if (timer < 0f)
        {
            timer = collectathon.time - timeroffset;
        }
        else if (timeroffset < 21)
        {
            Instantiate(ppl, new Vector2(Random.Range(-10.25f, 10.25f), Random.Range(-2.5f, 2.5f)), Quaternion.Euler(0, 0, Random.Range(0f, 360f)), transform);

            timeroffset += spb;
    
            timer = -1f;
        }
    }
}
