/*
 * Drives one roaming figure in a top-down 2D game. Figures owned by a parent tagged "Player" move
 * forward at a constant speed and can dash. Ownerless figures wander with random turning.
 * Collisions with tagged walls wrap the figure to the opposite edge, and owned figures send a
 * "Hit" message to any "lilguy" they touch, which recruits an ownerless figure or steals a
 * rival's. Per-scene behaviour is chosen from manager.sceneID. Scene-change work is deferred from
 * the SceneManager callback to the next Update through the scenechanged flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Roamer : MonoBehaviour
{
    [SerializeField] private float velocity;
    [SerializeField] private float dashvel;
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private SpriteRenderer sprite;
    [SerializeField] private GameObject playbutton;
    [SerializeField] private float boundx;
    [SerializeField] private float boundy;
    [SerializeField] private float pullstrength;

    private GameObject parent;
    private Rigidbody2D rb;
    private float truevel;
    private bool player;
    private bool dashing;
    private float angle;
    private float angleVel;
    private float interval;
    private ParticleSystem.MainModule particlesmain;
    private AudioSource musica;
    private bool canCollide;
    private bool scenechanged;
    private float nocontroltimer;
    private Vector2 setposition;
    /// <summary>
    /// Other player-owned figures currently in contact: added in OnCollisionEnter2D, removed in
    /// OnCollisionExit2D, and read by Dash so that a dash started while already touching still hits
    /// them.
    /// </summary>
    private List<GameObject> touching = new List<GameObject>();

    public bool isplayer
    {
        get
        {
            return player;
        }
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // A parent is required: it decides ownership through its "Player" tag and supplies the
        // colour and placement.
        parent = transform.parent.gameObject;
        particlesmain = particles.main;
        angle = transform.rotation.eulerAngles.z;
        SceneManager.activeSceneChanged += OnSceneWasChanged;
        // Pulls the wrap targets 0.32 units inward from the configured bounds, so a wrapped figure
        // is placed just inside the opposite edge.
        boundx -= 0.32f;
        boundy -= 0.32f;
        truevel = velocity;
        nocontroltimer = 0f;
    }

    void Start()
    {
        if (manager.sceneID == 1)
        {
            musica = GameObject.FindWithTag("musica").GetComponent<AudioSource>();
            // Outside scene 1 canCollide stays false, so an owned figure is put on layer 3 below.
            canCollide = musica.time > 21.818;
        }

        if (parent.CompareTag("Player"))
        {
            Color color = parent.GetComponent<player>().playercolor;
            sprite.color = color;
            particlesmain.startColor = color;
            player = true;
            if (!canCollide)
            {
                gameObject.layer = 3;
            }
        }
        else
        {
            particles.Play();
        }
    }

    void FixedUpdate()
    {
        if (player)
        {
            // Below truevel, speed snaps back to truevel and the dash ends. Above it, after a
            // dash, the extra speed is kept but redirected along the current heading.
            if (rb.velocity.magnitude < truevel)
            {
                if (dashing)
                {
                    dashing = false;
                }
                rb.velocity = truevel * transform.up;
            }
            else
            {
                rb.velocity = rb.velocity.magnitude * transform.up;
            }

            if (manager.sceneID == 1 && !canCollide && musica != null && musica.time > 21.818)
            {
                gameObject.layer = 0;
                canCollide = true;
            }
        }
        else if (interval <= 0f)
        {
            if (manager.sceneID == 1 && musica.time > 43f)
            {
                Destroy(gameObject);
            }
            interval = Random.Range(0.2f, 1f);
            angleVel = Random.Range(-180, 180);
        }
        else
        {
            angle += angleVel * Time.deltaTime;
            interval -= Time.deltaTime;
            // The −90 offset is applied only when writing the rotation, so angle itself stays
            // unshifted.
            transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
            rb.velocity = truevel * transform.up;
        }

        // For the 2 s after scene-2 placement, physics movement is overridden every step by
        // pinning the figure to setposition.
        if (nocontroltimer > 0f)
        {
            transform.position = setposition;
            nocontroltimer -= Time.deltaTime;
        }
    }

    void Update()
    {
        if (scenechanged)
        {
            if (manager.sceneID == 2)
            {
                int place = parent.GetComponent<player>().getplace;
                // Lays figures out in 4 columns spaced 14/3 apart and rows 4 apart; for place 5: x
                // = −7 + 1·14/3 − 0.1 ≈ −2.43, y = 2 − 1·4 = −2.
                setposition = new Vector2(-7f + place % 4 * 14f / 3f - 0.1f, 2f - Mathf.Floor(place / 4) * 4f);
                transform.position = setposition;
                nocontroltimer = 2f;
            }
            else
            {
                if (manager.sceneID == 1)
                {
                    gameObject.layer = 3;
                    musica = GameObject.FindWithTag("musica").GetComponent<AudioSource>();
                }
                // Every other scene restarts the figure at the origin and restores the base
                // velocity, undoing any SetSpeed.
                transform.position = new Vector3(0f, 0f);
                truevel = velocity;
                rb.velocity = truevel * transform.up;
            }

            transform.rotation = Quaternion.identity;
            angle = 0f;
            scenechanged = false;
        }
    }

    /// <summary>
    /// Sets an absolute heading in degrees, replacing the current one rather than adding to it.
    /// </summary>
    private void Turn(float angle)
    {
        transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    private void Dash()
    {
        // Velocity is reset to truevel before the force is added, so repeated dashes don't stack.
        // FixedUpdate keeps the boosted speed until it decays below truevel.
        rb.velocity = truevel * transform.up;
        rb.AddForce(dashvel * transform.up);
        dashing = true;
        particles.Play();

        if (touching.Count != 0)
        {
            foreach (GameObject other in touching)
            {
                if (other.CompareTag("lilguy") && other.GetComponent<Roamer>().isplayer && other.transform.parent != transform.parent)
                {
                    // Hit payload: [attacker is dashing, attacker's parent, attacker's rotation].
                    other.SendMessage("Hit", new object[] { true, transform.parent, transform.rotation });
                }
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // In scene 0 the only collision effect is the remove button; wrapping and hits are
        // skipped.
        if (manager.sceneID == 0)
        {
            if (collision.collider.CompareTag("removebutton"))
            {
                collision.collider.gameObject.SendMessage("Pulse");
                Remove();
            }
            return;
        }

        if (manager.sceneID == 2)
        {
            return;
        }

        GameObject other = collision.gameObject;

        if (other.CompareTag("wraphoriz"))
        {
            Vector2 pos = transform.position;
            // Mirrors the x position: with boundx 9 (configured 9.32), a figure at x = 8.8 moves
            // to x = −9.
            pos.x = -System.Math.Sign(pos.x) * boundx;
            transform.position = pos;
        }
        else if (other.CompareTag("wrapvert"))
        {
            Vector2 pos = transform.position;
            pos.y = -System.Math.Sign(pos.y) * boundy;
            transform.position = pos;
        }

        // Ownerless figures still wrap, but only owned ones act on lilguy contacts.
        if (!player)
        {
            return;
        }

        if (other.CompareTag("lilguy"))
        {
            if (other.GetComponent<Roamer>().isplayer)
            {
                touching.Add(other);
                if (dashing && other.transform.parent != transform.parent)
                {
                    other.SendMessage("Hit", new object[] { true, transform.parent, transform.rotation });
                    return;
                }
            }
            else
            {
                // Ownerless figures are recruited on any touch; no dash is needed.
                other.SendMessage("Hit", new object[] { false, transform.parent, transform.rotation });
            }
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (!player || manager.sceneID == 0)
        {
            return;
        }

        GameObject other = collision.gameObject;
        if (other.CompareTag("lilguy") && other.GetComponent<Roamer>().isplayer)
        {
            touching.Remove(other);
        }
    }

    /// <summary>
    /// An ownerless figure joins the sender. An owned figure is stolen only when the sender was
    /// dashing and this figure isn't, so a dash blocks being stolen.
    /// </summary>
    private void Hit(object[] info)
    {
        if (!player)
        {
            player = true;
            ChangePlayer((Transform)info[1], (Quaternion)info[2], false);
            if (!canCollide)
            {
                gameObject.layer = 3;
            }
        }
        else if ((bool)info[0] && !dashing)
        {
            // Captured before ChangePlayer overwrites parent, so the right owner gets RemovePpl.
            GameObject oldparent = parent;
            ChangePlayer((Transform)info[1], (Quaternion)info[2], true);
            oldparent.SendMessage("RemovePpl", gameObject);
        }
    }

    /// <summary>
    /// Reparents to the new owner, reports the gain with the kill flag, takes the attacker's
    /// heading and recolours to the owner's colour.
    /// </summary>
    private void ChangePlayer(Transform newparent, Quaternion rotation, bool kill)
    {
        transform.parent = newparent;
        parent = newparent.gameObject;
        parent.SendMessage("AddPpl", kill);
        transform.rotation = rotation;

        Color color = parent.GetComponent<player>().playercolor;
        sprite.color = color;
        particlesmain.startColor = color;
        particles.Play();
    }

    private void SetSpeed(float speed)
    {
        // Lasts until the next non-scene-2 scene change resets truevel.
        truevel = speed;
    }

    private void Remove()
    {
        parent.SendMessage("Remove");
    }

    private void OnSceneWasChanged(Scene current, Scene next)
    {
        // Only raises a flag; Update does the actual reset on the next frame.
        scenechanged = true;
    }

    private void OnDestroy()
    {
        // The event is static, so unsubscribing prevents callbacks into a destroyed object.
        SceneManager.activeSceneChanged -= OnSceneWasChanged;
    }
}
