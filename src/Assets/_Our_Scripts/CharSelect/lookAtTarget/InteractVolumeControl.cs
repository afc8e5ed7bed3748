using UnityEngine;

public class InteractVolumeControl : MonoBehaviour
{
    private Transform cameraTrans;
    public Transform playerTrans;

    private float offsetDist;
    private float altitude;

    // Start is called before the first frame update
    void Start()
    {
        //Calculate the difference projected on XZ
        Vector3 diff = transform.position - playerTrans.position;
        altitude = diff.y; //Save altitude
        diff.y = 0; //Project diff to XZ
        // Height and horizontal distance are stored separately so the volume keeps its height
        // whatever the camera pitch.
        offsetDist = diff.magnitude; //Save distance from player

        GameObject cameraObj = GameObject.FindGameObjectWithTag("PlayerCam");
        if (cameraObj==null)
        {
            Debug.LogError("Cannot find player can or it is not tagged correctly");
        }
        cameraTrans = cameraObj.transform;
    }

    // Update is called once per frame
    void Update()
    {
        //Get global angle between the player and the camera, rotate the target to the viewpoint of the camera's perception of target position
        //The camera will only focus on the tandem duo, therefore it doesn't matter what the camera's vertical angle is
        Vector3 diff = playerTrans.position - cameraTrans.position;
        
        float angle = Mathf.Atan2(diff.x, diff.z) * (180/Mathf.PI);

        //Set rotation
        diff.y = 0;
        // Puts the volume offsetDist past the player, away from the camera; with the camera
        // straight above, it lands on the player.
        diff = diff.normalized * offsetDist;

        // Facing matches the camera's yaw.
        transform.rotation = Quaternion.Euler(0, angle, 0);
        diff += playerTrans.position;
        diff.y += altitude;
        transform.position = diff;
    }
    
}
