using UnityEngine;

public class CameraTargetControl : MonoBehaviour
{
    private Transform cameraTrans;
    public Transform playerTrans;

    private Vector3 offset;

    // Start is called before the first frame update
    void Start()
    {
        // The initial world offset is kept and swung around the player each frame.
        offset = transform.position - playerTrans.position; //Constant offset between player and camera target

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
        
        // Atan2(x, z) gives the yaw of the camera-to-player line in degrees; for example, diff
        // (1,0,1) gives 45.
        float angle = Mathf.Atan2(diff.x, diff.z) * (180/Mathf.PI);

        transform.position = playerTrans.position + Quaternion.Euler(0, angle, 0) * offset;
    }
    
}
