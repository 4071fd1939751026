using UnityEngine;

public class rip : MonoBehaviour
{
    [SerializeField] private AudioSource bell;
    [SerializeField] private SpriteRenderer skull;
    [SerializeField] private float time;

    float timer;

    // Start is called before the first frame update
    void Start()
    {
        bell.Play();
        timer = time;
    }

    // Update is called once per frame
    void Update()
    {
        timer -= Time.deltaTime;
        // The alpha goes from 1 to 0 over time seconds while the marker drifts up 2 units per
        // second.
        skull.color = new Color(1f, 1f, 1f, timer / time);

        transform.position = new Vector2(transform.position.x, transform.position.y + Time.deltaTime * 2f);

        if (timer < 0f)
        {
            Destroy(gameObject);
        }
    }
}
