using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;

public class player : MonoBehaviour
{
    private float angle;
    private float angleVel;
    [SerializeField]
    private float maxAngleVel;
    [SerializeField]
    private float dashcdlen;
    private float dashcd;
    private int people = 1;
    public Color playercolor;
    [SerializeField]
    private float bigscale;
    [SerializeField]
    private float scaleinterp;
    [SerializeField]
    private float analogmultiplier;
    private Vector2 targetangle;
    [SerializeField]
    private float pplspeed;
    [SerializeField]
    private float pplspeedmodifier;
    private int kills;
    private int deaths;
    private int captures;
    [SerializeField]
    private GameObject ppl;
    private int place;
    public int getplace{get{return place;}}
    private float timeofdeath;
    public int colorindex;
    private Vector3 identity = new Vector3(1,1);
    [SerializeField]
    private UnityEngine.InputSystem.PlayerInput input;
    [SerializeField]
    private GameObject rip;
    
    void Awake(){
        // Players persist into later scenes. The handler resets per-round state on every scene
        // change.
        DontDestroyOnLoad(this.gameObject);
        SceneManager.activeSceneChanged += OnSceneWasChanged;
    }

    // Update is called once per frame
    void Update()
    {
        // Stick input takes priority over button steering whenever it is non-zero.
        if(targetangle != Vector2.zero){ //Analog stick operation.
            // diff is how far the angle is ahead of the stick direction, wrapped to 0..360. For
            // example, angle 10 with the stick at -10 gives diff 20, so the angle drops by
            // min(20*analogmultiplier, maxAngleVel) per second.
            float diff = Mathf.Repeat(angle-Vector2.SignedAngle(Vector2.up,targetangle),360);
            if(diff < 180){
                angle -= System.Math.Min(diff*analogmultiplier,maxAngleVel)*Time.deltaTime; //This is a slightly complicated way of saying it moves the sprite closer to the angle determined by the vector.
            }
            else{
                // Past 180 the shorter turn is the other way: diff 340 gives -20, so the angle
                // rises, capped at maxAngleVel per second.
                angle -= System.Math.Max((diff-360)*analogmultiplier,-maxAngleVel)*Time.deltaTime; 
            }
            // Turn reaches this object and all its children, such as controller.Turn.
            BroadcastMessage("Turn",angle);
        }
        else if(angleVel != 0){
            angle+=angleVel*Time.deltaTime; //Five button steering operation.
            BroadcastMessage("Turn",angle);
        }
        // A cooldown of exactly 0, as after a scene change, enters this block once and ends
        // immediately, resetting scales and motors.
        if(dashcd >= 0){
            dashcd -= Time.deltaTime;
            if(dashcd < 0){ //Dash cooldown has ended.
                foreach(Transform person in transform){
                    person.GetChild(0).transform.localScale = identity; //Make all sprites smaller if they're not already.
                }
                if(input.currentControlScheme == "Controller") //If controller is being used, stop shaking it.
                    input.devices.OfType<UnityEngine.InputSystem.Gamepad>().First().SetMotorSpeeds(0,0);
            }
            else{
                foreach(Transform person in transform){
                    // Scale eases from bigscale at the moment of the dash back to 1 as the
                    // cooldown runs out, with scaleinterp shaping the curve.
                    person.GetChild(0).transform.localScale = Vector3.Lerp(identity*bigscale,identity,(float)System.Math.Pow(1-dashcd/dashcdlen,scaleinterp));
                     //Change scale for each person in the player's circle if a dash was recently performed.
                }
                // Motor speeds fall linearly with the remaining cooldown; with half of it left
                // they are 0.125 and 0.375.
                if(input.currentControlScheme == "Controller")
                    input.devices.OfType<UnityEngine.InputSystem.Gamepad>().First().SetMotorSpeeds(0.25f*dashcd/dashcdlen,0.75f*dashcd/dashcdlen);
                    //Shake the controller.
            }
        }
    }

    private void OnHorizontal(UnityEngine.InputSystem.InputValue value){ //Storing the angle velocity for five button movement if you want to keep your thumb on the trigger.
        // The input is negated so positive input lowers the angle, which turns clockwise.
        angleVel = -value.Get<float>()*maxAngleVel;
    }

    private void OnAnalog(UnityEngine.InputSystem.InputValue value){ //Storing the angle you want to turn towards with six button movement.
        targetangle = value.Get<Vector2>();
    }

    public void OnDash(){
        // A dash is accepted only after the cooldown has fully run out.
        if(dashcd <= 0){
            if(input.currentControlScheme == "Controller") //Shake controller on dash.
                input.devices.OfType<UnityEngine.InputSystem.Gamepad>().First().SetMotorSpeeds(0.25f,0.75f);
            BroadcastMessage("Dash"); //Broadcast that the player has dashed to the subscripts.
            dashcd = dashcdlen;
        }
    }

    private void AddPpl(bool kill){
        people++;
        if(kill) kills++;
        else captures++;
        // For example, pplspeed 5 with modifier 0.5 and 3 people gives speed 3.5.
        BroadcastMessage("SetSpeed",pplspeed-people*pplspeedmodifier); //Slows the people surrounding the player down, as there are more of them now.
    }

    private void RemovePpl(GameObject person){
        Vector2 deathspot = person.transform.position; //Store the position of the player that hit you, so you can spawn an X and leave the sprite in place there.
        people--;
        deaths++;
        // manager.players drops once per elimination. No marker is spawned when that leaves one
        // player, because gameender then ends the round.
        if(people == 0){ //If you have no more people, you die.
            timeofdeath = manager.time;
            manager.players--;
            if(manager.players != 1)Instantiate(rip,deathspot,Quaternion.identity);
            // Disabling stops Update, which halts steering and the cooldown; Okay re-enables the
            // component.
            enabled = false;
        }
        else BroadcastMessage("SetSpeed",pplspeed-people*pplspeedmodifier); //Speeds the people surrounding the player up, as there are fewer of them now.
    }

    private void Remove(){
        // The colour index goes back to the shared pool before the object is destroyed.
        manager.colorsavailable.Add(colorindex);
        if(input.currentControlScheme == "Controller") //Turn off controller.
            input.devices.OfType<UnityEngine.InputSystem.Gamepad>().First().SetMotorSpeeds(0,0);
        Destroy(gameObject);
    }

    private void OnApplicationQuit(){
        if(input.currentControlScheme == "Controller") //Turn off controller in case player number manipulation was done.
            input.devices.OfType<UnityEngine.InputSystem.Gamepad>().First().SetMotorSpeeds(0,0);
    }

    private void OnSceneWasChanged(Scene current, Scene next){
        // These are reset on every scene change, including into the results scene. Kills, deaths
        // and captures are not reset here.
        angle = 0;
        dashcd = 0;
        people = 1;
    }

    void OnDestroy(){
        SceneManager.activeSceneChanged -= OnSceneWasChanged;
    }

    public void AddData(){
        // Eliminated players report when they died. Survivors report -1 if time had not run out,
        // and the current time otherwise, which sorts above every earlier death.
        playerdata mydata = new playerdata(kills,deaths,captures,people,playercolor,people==0?timeofdeath: //Create playerdata to send to DeathRoom.
        manager.secondsinround>=manager.time ? -1 : manager.time , gameObject);
        manager.data.Add(mydata);
    }

    public void Okay(){ //Destroy the player's child objects and create a single fresh circle of people for the results scene.
        enabled = true;
        // Destruction is deferred to the end of the frame, so the loop sees every old child and
        // the new circle is added afterwards.
        foreach(Transform child in transform){Destroy(child.gameObject);}
        Instantiate(ppl,transform);
        for(int i=0;i<manager.data.Count;i++){ //Find this player's place in the sorted data.
            // Players are matched by colour, so place is correct only while every player has a
            // distinct colour.
            if(manager.data[i].color == playercolor){
                place = i;
                break;
            }
        }
    }
}
