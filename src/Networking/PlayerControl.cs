/*
 * A first-person networked player controller built on Mirror and the Input System. The input
 * callbacks only store move and look values or send commands, and only on the local player. Update
 * turns the stored values into body yaw, camera pitch and Rigidbody velocity. Firing raycasts from
 * the camera, plays a sound, has the server broadcast a particle trail, and freezes tagged
 * targets. The last frozen target is tracked, so each new freeze also unfreezes the old one. The
 * spawn pose is kept in SyncVars. Ping inputs raise events on CustomEventManager.
 */
using Mirror;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class PlayerControl : NetworkBehaviour {

    [Header("Object Refs")]
    public hitTest groundSensor;
    public InputActionReference sprintAction;
    [TagSelector]
    public string mainCameraTag;

    [Header("Positions")]
    public Transform cameraPosition;
    public Transform particleStart;

    [Header("Particles")]
    public ParticleSystem particlePathObject;
    /// <summary>
    /// Burst size is floor(half the trail length × this). A 10-unit shot with a value of 4 gives 5
    /// × 4 = 20 particles.
    /// </summary>
    public int particlesPerDistance;

    [Header("Animation")]
    public Animator animator;

    [Header("Sounds")]
    public AudioClip fireFreezeGun1;
    public AudioClip fireFreezeGun2;
    public AudioClip fireFreezeGun3;


    [Space]
	[Header("Movement Options")]
    public float movementDeadzone = 0.01f;
    public float normalSpeed;
    public float sprintSpeedAdd;
    public float jumpVelocity;
    public float turnSmoothTime;

    [Space]
    [Header("Camera Options")]
    [Range(0,10)]
    public float cameraSpeed;
    public bool invertY;
    /// <summary>
    /// Camera pitch is clamped to ±this many degrees. With 80, an accumulated pitch of 85 becomes
    /// 80.
    /// </summary>
    public float verticalRotateMax;

    [Header("Other")]
    public LayerMask invertedRaycastMask;
    private Camera playerCam;
    private Rigidbody rb;
    private Interaction interaction;
    private bool isJumping;

    private Vector2 move;
    private Vector2 look;
    private float turningVel;

    [SyncVar]
    private Vector3 spawnPos;
    [SyncVar]
    private Quaternion spawnOrient;

    /// <summary>
    /// Accumulated camera pitch in degrees. Kept separately so it can be clamped.
    /// </summary>
    float xRot = 0f;

    //non allocating parameters for animator
    private int walkSpeedParam;

    /// <summary>
    /// Local to this client. It is the object this player last froze, passed along so that it gets
    /// unfrozen on the next freeze or on OnUnfreeze.
    /// </summary>
    private GameObject frozenTarget;

    private GameObject menu;


    // Start is called before the first frame update
    void Start()
    {
        if(!isLocalPlayer)
            return;

        isJumping = false;
        
        rb = GetComponent<Rigidbody>();
        interaction = GetComponent<Interaction>();

        GameObject camObj = GameObject.FindGameObjectWithTag(mainCameraTag);
        if(camObj == null){
            Debug.LogError("Main Camera not found or not tagged correctly");
        }
        playerCam = camObj.GetComponent<Camera>();
        playerCam.transform.position  = cameraPosition.position;
        playerCam.transform.rotation = cameraPosition.rotation;
        // The camera becomes a child of the player, so it follows movement and yaw, and Update
        // sets only its local pitch.
        playerCam.transform.SetParent(this.transform);

        Cursor.lockState = CursorLockMode.Locked;

        invertedRaycastMask = ~invertedRaycastMask;

        walkSpeedParam = Animator.StringToHash("MovingSpeed");

        frozenTarget = null;

        // GameObject.Find sees only active objects, while Transform.Find also returns inactive
        // children, so the menu can start hidden under an active parent.
        menu = GameObject.Find("AllSystems");
        menu = menu.transform.Find("EscapeMenuCanvas").gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if(!isLocalPlayer)
            return;

        // The backquote key toggles the cursor between locked and free.
        if (Keyboard.current.backquoteKey.wasPressedThisFrame) {
            if (Cursor.lockState == CursorLockMode.Locked) {
                Cursor.lockState = CursorLockMode.None;
            }
            else {
                Cursor.lockState = CursorLockMode.Locked;
            }
        }

        // Yaw turns the whole body, so forward and right used for movement below follow the view.
        transform.Rotate(new Vector3(0,look.x*cameraSpeed*Time.deltaTime));

        xRot += look.y*cameraSpeed*Time.deltaTime;
        xRot = Mathf.Clamp(xRot, -verticalRotateMax, verticalRotateMax);

        // Pitch is applied only to the camera, leaving the body upright.
        playerCam.transform.localRotation = Quaternion.Euler(xRot,0,0);

        Vector3 movement = new Vector3(0,0,0);
        if(move.magnitude >= 0.01f){
            float curSpeed = normalSpeed;
            if(sprintAction.action.ReadValue<float>() > 0.01){
                curSpeed += sprintSpeedAdd;
                
            }
            movement += this.transform.forward*move.y;
            movement += this.transform.right*move.x;
            // Normalizing stops diagonal input from being faster. Input (1,1) has length about
            // 1.41, and after this any input past the threshold moves at exactly curSpeed.
            movement.Normalize();
            movement = movement * curSpeed;
            animator.SetFloat(walkSpeedParam,1.0f);
        }else{
            movement.z = 0;
            movement.x = 0;
            animator.SetFloat(walkSpeedParam,0.0f);
        }
        if(!isJumping && groundSensor.hit)
            movement.y = 0;
        // Vertical velocity comes from physics, so gravity and jumps survive the horizontal
        // velocity being overwritten.
        movement.y = rb.velocity.y;
        
        rb.velocity = movement;
    }

    void FixedUpdate(){
        if(!isLocalPlayer)
            return;
    }

    public void setSpawnPoint(Transform t){
        spawnPos = t.position;
        spawnOrient = t.rotation;

        return;
    }

    public void resetToSpawn(){
        if(isLocalPlayer){
        // Only the owning client moves the transform. On other instances this does nothing.
        transform.position = spawnPos;
        transform.rotation = spawnOrient;
        }
    }

    // only meant to be called by the server
    [TargetRpc]
    public void RPCResetToSpawn(){
        resetToSpawn();
    }

    #region input 
    private void OnLook(InputValue i){
        if(!isLocalPlayer)
            return;
        look = i.Get<Vector2>();
        if(invertY)
            look.y = -look.y;
    }
    private void OnMove(InputValue i){
        if(!isLocalPlayer)
            return;
        move = i.Get<Vector2>();
    }
    private void OnJump(InputValue i){
        if(!isLocalPlayer)
            return;
        // A jump happens only with the button pressed while the ground sensor reports a hit.
        if(i.Get<float>() > 0.01f && groundSensor.hit){
            Vector3 velocity = rb.velocity;
            velocity.y = jumpVelocity;
            rb.velocity = velocity;
            isJumping = true;
        }
            
        else{
            // Any other call cancels upward motion. If the callback also fires on release, letting
            // go early cuts the jump short.
            Vector3 velocity = rb.velocity;
            if(velocity.y > 0){
                velocity.y = 0;
                rb.velocity = velocity;
            }
            isJumping = false;
        }
    }
    private void OnFire(InputValue i){
        if(!isLocalPlayer)
            return;
        // On a miss, Physics.Raycast leaves a default hit with a null collider, and that is what
        // the check below tests.
        RaycastHit hit = shootRay();
        
		if(hit.collider != null){
            PlayFreezeGunSound();

            sendParticles(hit.point);
            Debug.Log(hit.collider.name+"-"+hit.collider.tag);
            // Particles and sound play for any hit. Only objects tagged "Freezable" or "Enemy" are
            // frozen.
            if(hit.collider.tag.Equals("Freezable") || hit.collider.tag.Equals("Enemy")){
                GameObject target = hit.collider.gameObject;
                // handle frozenTarget unfreeze
                NetworkIdentity targetId = target.GetComponent<NetworkIdentity>();
                if(targetId == null){
                    Debug.LogError("Target does not have a net ID");
                    Debug.Break();
                }
                if(frozenTarget != null){
                    // The old target is sent along so the server unfreezes it before freezing the
                    // new one. Shooting the current target again therefore leaves it frozen.
                    CmdFreeze(targetId,frozenTarget.GetComponent<NetworkIdentity>());
                }else{
                    CmdFreeze(targetId,null);
                }
                
                frozenTarget = target;
                
            }
               
        }else{
            Debug.Log("null");
        }
    }

    [Command]
    private void CmdFreeze(NetworkIdentity toFreezeID, NetworkIdentity unFreezeID){
        // This only matters when CmdUnfreeze doesn't happen (Client disconnects before/during CmdUnfreeze)
        // This ensures that every frozen thing has a unique frozenTarget
        if(unFreezeID != null){
            // Acts on every Freezable component on the object, not just the first.
            Freezable[] toUnfreeze = unFreezeID.GetComponents<Freezable>();
            foreach(Freezable f in toUnfreeze){
                f.unfreeze();
            }
        }
        
        Freezable[] toFreeze = toFreezeID.GetComponents<Freezable>();
            foreach(Freezable f in toFreeze){
                f.freeze();
            }
        
    }

    [Command]
    private void CmdUnfreeze(NetworkIdentity id){
        Freezable[] freezable = id.GetComponents<Freezable>();
        foreach(Freezable f in freezable){
            f.unfreeze();
        }
    }

    private void OnUnfreeze(InputValue i){
        if(!isLocalPlayer)
            return;
        if(frozenTarget != null){
            CmdUnfreeze(frozenTarget.GetComponent<NetworkIdentity>());
        }
        // Cleared even when nothing was frozen, so the next shot sends no unfreeze target.
        frozenTarget = null;
    }

    private void OnOpenCloseMenu(InputValue i){
        if(!isLocalPlayer)
            return;

        Scene currentScene = SceneManager.GetActiveScene();

        // The escape menu toggles in every scene except the one named "MainMenu".
        if (!currentScene.name.Equals("MainMenu")) {
            if (menu.activeSelf) {
                menu.SetActive(false);
            } else {
                menu.SetActive(true);
            }
        }
    }

    #endregion

    private RaycastHit shootRay() {
        RaycastHit hit;
        // A 100-unit ray along the camera's view that hits all layers (~0) and ignores triggers.
        Physics.Raycast(playerCam.transform.position,playerCam.transform.forward,out hit, 100, ~0, QueryTriggerInteraction.Ignore);
        
        return hit;
    }

    [Command]
    private void sendParticles(Vector3 end){
        // The server only relays the call, so every client draws the trail.
        genParticles(end);
    }

    [ClientRpc]
    private void genParticles(Vector3 end){
        // Each client starts from its own copy of this player's particleStart.
        Vector3 start = particleStart.position;
        Vector3 dir = end - start;
        float distanceApart = dir.magnitude/2;
        dir = dir.normalized;
        // The midpoint of the trail. The shape radius is half its length, rotated along its
        // direction, so the emitter spans start to end. For a 10-unit shot, center = start + 5·dir
        // and radius = 5.
        Vector3 center = dir * distanceApart + start;
        Quaternion rot = Quaternion.LookRotation(dir);

        ParticleSystem obj = Instantiate<ParticleSystem>(particlePathObject,center,rot);
        var shape = obj.shape;
        shape.radius = distanceApart;

        int burst = Mathf.FloorToInt(distanceApart*particlesPerDistance);

        obj.emission.SetBurst(0,new ParticleSystem.Burst(0,burst));
    }

    private void OnMovePing(InputValue i)
    {
        if(!isLocalPlayer)
            return;
        RaycastHit hit = shootRay();
        if(hit.collider == null)
            return;
        Vector3 location = hit.point;
		CustomEventManager.current.onMoveHerePing(true, location);
    }
    private void OnFollowPing(InputValue i)
    {
        if(!isLocalPlayer)
            return;
        // The follow ping uses the player's own position, with no raycast.
        CustomEventManager.current.onFollowMePing(true, transform.position);
    }
    private void OnFreezePing(InputValue i)
    {
        if(!isLocalPlayer)
            return;
        RaycastHit hit = shootRay();
        if(hit.collider == null)
            return;
        Vector3 location = hit.point;
		CustomEventManager.current.onFreezeThisPing(true, location);
    }
    private void OnLookPing(InputValue i)
    {
        if(!isLocalPlayer)
            return;
        RaycastHit hit = shootRay();
        if(hit.collider == null)
            return;
        Vector3 location = hit.point;
		CustomEventManager.current.onLookHerePing(true, location);
    }

    //Sound for particle gun
    private void PlayFreezeGunSound()
    {
        AudioSource source = GetComponent<AudioSource>();
        // The integer overload excludes the upper bound, so num is 0, 1 or 2. Each clip has an
        // equal chance and plays at half volume.
        int num = UnityEngine.Random.Range(0, 3);
        if (num < 1)
        {
            source.PlayOneShot(fireFreezeGun1, 0.5f);
           
        }
        else if(num < 2)
        {
            source.PlayOneShot(fireFreezeGun2, 0.5f);
        }
        else
        {
            source.PlayOneShot(fireFreezeGun3, 0.5f);
        }
    }
    
}
