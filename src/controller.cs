using UnityEngine;

public class controller : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    /// <summary>
    /// Receives the angle that player broadcasts while steering; only the z rotation is set.
    /// </summary>
    void Turn(float angle){
        transform.rotation = Quaternion.Euler(0, 0, angle);
    }
}
