/*
 * Drives the camera in LateUpdate in one of two ways, chosen by cameraMode. The orbital way
 * circles a target transform that is reparented to the selected block, with pinch zoom and
 * one-finger drag rotation. The other way is free flight, with right-mouse look and axis movement.
 * Nothing runs unless the GUI state is InGame. Pausing detaches the target and flags it to be
 * reattached on resume, which also switches the position smoothing. Callers set TargetDistance and
 * AdjustDistance to ease the orbit distance toward a new value.
 */
using UnityEngine;


public class CameraManagement : MonoBehaviour {
    public BlocksManager blockManager;
    public GUIManager guiManager;
    public Transform target;
    

    public float distance = 10.0f;
    public float focusDistance = 10.0f;
    /// <summary>
    /// Isso indica a distancia final que a camera vai assumir
    /// quando aplicar o focus no level
    /// </summary>
    private float targetDistance = 10.0f;
    public float minDistance = 4.0f;
    // default: 250
    public float xSpeed = 250.0f;
    // default: 120
    public float ySpeed = 120.0f;
    
    /// <summary>
    /// Pitch limits in degrees. Only touch rotation clamps y; mouse look in free mode does not.
    /// </summary>
    float yMinLimit = -35f;
    float yMaxLimit = 80f;

    private float followSpeed = 10f;
    private float quakeMovementSpeed = 30f;
    private float quakeRotationSpeed = 300f;
    private bool needToUpdateTarget = true;
      
    float x;
    float y;
    private Vector3 targetPosition;
    private float speedSmoothing = 1f;
    private bool smoothDistance = false;
    private bool adjustingDistance = false;
    private float maxDeltaPinch = 10f;
    private float zoomPinchSpeed = 15f;
    private float rotationTouchSpeed = 2.5f;
    /// <summary>
    /// Seconds of Moved-phase time before a one-finger drag starts rotating. Only frames in the
    /// Moved phase add to timeSinceTouchBegan, so a finger held still never counts toward it.
    /// </summary>
    private float tapGracePeriod = 0.1f;

    private CameraMode cameraMode;
    private float xAxis;
    private float yAxis;
    private float deltaPinchDistance;
    private float lastPinchDistance;
    private bool moving = false;
    private float timeSinceTouchBegan = 0f;
    
    public bool AdjustDistance {
        set {
            adjustingDistance = value;
        }
    }

    public float TargetDistance {
        get {
            return targetDistance;
        }
        set {
            targetDistance = value;
        }
    }
    
    public CameraMode Mode {
        get {
            return cameraMode;
        }
        set {
            cameraMode = value;
        }
    }

    public bool Moving {
        get {
            return moving;
        }
    }
    /// <summary>
    /// Inicializa x e y a partir da rotacao atual da camera.
    /// </summary>
	void Start () {
        // Yaw goes to x and pitch goes to y, matching Quaternion.Euler(y, x, 0) below, so the
        // first frame keeps the current orientation.
        Vector3 angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x;
    }

    void Update() {

    }

    /// <summary>
    /// Calcula novas posicoes para a camera orbitar em torno do bloco.
    /// Deslocamento da camera eh proporcional ao mouse.
    /// </summary>
	void LateUpdate () {
        if (guiManager.State != GUIState.InGame) {
            return;
        }
        if (!BlocksManager.IsPaused()) {
            // Runs once after each resume. Parenting the target to the block makes it follow the
            // block. The flag is cleared even when no block is selected, so the target keeps its
            // current parent.
            if (needToUpdateTarget) {
                Block block = blockManager.GetSelectedBlock();
                if (block) {
                    target.parent = block.transform;
                }
                needToUpdateTarget = false;
                smoothDistance = true;
            }
        } else {
            target.parent = null;
            needToUpdateTarget = true;
            smoothDistance = false;
        }

        targetPosition = target.position;

        if (cameraMode == CameraMode.Orbital && target) {
            if (adjustingDistance) {
                // Eases toward targetDistance plus the last pinch offset, since deltaPinchDistance
                // is not reset between gestures. The adjustment ends once the distance is within
                // 0.01 of targetDistance.
                distance = Mathf.Lerp(distance, targetDistance + deltaPinchDistance * zoomPinchSpeed * Time.smoothDeltaTime, Time.smoothDeltaTime * followSpeed);
                if (Mathf.Abs(distance - targetDistance) <= 0.01f) {
                    adjustingDistance = false;
                }
            }
            
            // Pinch zoom: http://unity3d.com/support/documentation/ScriptReference/Touch.html
            if (Input.touchCount == 2) {
                // A two-finger gesture cancels any programmatic adjustment, so the manual zoom
                // below always runs here.
                adjustingDistance = false;
                
                Touch[] touches = Input.touches;
                // Resets the baseline when a finger lands, so the first delta is zero rather than
                // a jump from the previous gesture.
                if (touches[0].phase == TouchPhase.Began || touches[1].phase == TouchPhase.Began) {
                    lastPinchDistance = Vector2.Distance(touches[0].position, touches[1].position);
                }
                float pinchDistance = Vector2.Distance(touches[0].position, touches[1].position);
                
                // Positive when the fingers move together, which increases distance and zooms out.
                // Example: 200 px down to 190 px gives 10, which is right at the clamp of
                // maxDeltaPinch.
                deltaPinchDistance = lastPinchDistance - pinchDistance;
                lastPinchDistance = pinchDistance;

                if (deltaPinchDistance >= maxDeltaPinch) {
                    deltaPinchDistance = maxDeltaPinch;
                }
                if (deltaPinchDistance <= -maxDeltaPinch) {
                    deltaPinchDistance = -maxDeltaPinch;
                }

                if (!adjustingDistance) {
                    // Example: delta 10, speed 15 and a frame of 0.016 s give an offset of 2.4.
                    // The lerp factor is 0.016 × 10 = 0.16, so distance grows by about 0.38.
                    distance = Mathf.Lerp(distance, distance + deltaPinchDistance * zoomPinchSpeed * Time.smoothDeltaTime, Time.smoothDeltaTime * followSpeed);
                }

                blockManager.FreezeInteraction();
            }

            if (Input.touchCount == 1) {
                if (Input.touches[0].phase == TouchPhase.Began) {
                    timeSinceTouchBegan = 0f;
                }

                if (Input.touches[0].phase == TouchPhase.Moved) {
                    timeSinceTouchBegan += Time.deltaTime;

                    if (timeSinceTouchBegan > tapGracePeriod) {
                        x += Input.touches[0].deltaPosition.x * rotationTouchSpeed;
                        y -= Input.touches[0].deltaPosition.y * rotationTouchSpeed;
                        y = ClampAngle(y, yMinLimit, yMaxLimit);
                        blockManager.FreezeInteraction();
                    }
                }
            }
            // The minimum distance applies after both zoom paths.
            distance = Mathf.Max(distance, minDistance);

            Quaternion rotation = Quaternion.Euler(y, x, 0);
            // Places the camera distance units behind the target along the rotated back axis.
            Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + targetPosition;

            // Suaviza animacao quando alterar o foco de camera do heliport para o quake ou vice-versa
            if (smoothDistance) {
                // Speed grows with the square of the camera-to-target gap. At the 4-unit minimum
                // this is 16 × 10 = 160, so t exceeds 1, Lerp clamps it, and the camera snaps into
                // place.
                speedSmoothing = Mathf.Pow(Vector3.Distance(transform.position, target.position), 2) * followSpeed;
                position = Vector3.Lerp(transform.position, position, Time.smoothDeltaTime*speedSmoothing);
            }
            else {
                // The squared gap is clamped to at most 1, so speed is at most 10 and t is about
                // 0.16 per frame at 60 fps, giving a gradual follow.
                speedSmoothing = Mathf.Clamp(Mathf.Pow(Vector3.Distance(transform.position, target.position), 2), 0, 1) * followSpeed;
                position = Vector3.Lerp(transform.position, position, Time.smoothDeltaTime*speedSmoothing);
            }

            transform.rotation = rotation;
            transform.position = position;
        } else {
            // Quando tem que mudar para a camera free form
            if (Input.GetMouseButton(1)) {
                x += Input.GetAxis("Mouse X")*quakeRotationSpeed*Time.smoothDeltaTime;
                y -= Input.GetAxis("Mouse Y")*quakeRotationSpeed*Time.smoothDeltaTime;
                Quaternion rotation = Quaternion.Euler(y, x, 0);
                transform.rotation = rotation;
            }
            
            // Aims quakeMovementSpeed units along the input direction. The lerp below covers
            // roughly smoothDeltaTime of that gap each frame, about 0.5 units at full input and 60
            // fps.
            Vector3 movement = transform.position + quakeMovementSpeed*(Input.GetAxis ("Horizontal")*transform.right + Input.GetAxis ("Vertical")*transform.forward);
            transform.position = Vector3.Lerp(transform.position, movement, Time.smoothDeltaTime);
        }
	}

    /// <summary>
    /// Wraps the angle back by 360 only once it passes ±360, then clamps it. With limits of -35 to
    /// 80, the clamp decides the result.
    /// </summary>
    private static float ClampAngle(float angle, float min, float max) {
        if (angle < -360F)
            angle += 360F;
        if (angle > 360F)
            angle -= 360F;
        return Mathf.Clamp(angle, min, max);
    }
}
