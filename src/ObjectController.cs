/*
 * Turns mouse input into object rotation and taping. A left-button press starts a coroutine that
 * rotates the focus object every frame until the button is released. If the press lands on a
 * non-HoverZone collider during wrapping, a DuctTape is created on the current wrappable and fed
 * cursor hits each frame. Hits on the same face move its pending point; other hits commit a new
 * path point. While taping, a timer counts down, and at zero it calls CustomerManager.NextState.
 * StartTaping resets that timer when the wrapping state begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectController : MonoBehaviour
{
    public static ObjectController singleton;
    /// <summary>
    /// Height at which tape sits above the surface; DuctTape also reads it as its probe offset.
    /// </summary>
    public float ductTapeDistance = 0.05f;
    public Transform focusObject;
    [SerializeField]
    private Transform sceneRoot;
    [SerializeField]
    private float rotationSpeed = 1f;
    private bool rotating = false;
    private bool taping = false;
    [SerializeField]
    private float tapingTime = 10;
    private Vector2 anchorPoint;
    private DuctTape currentTape;
    [SerializeField]
    private DuctTape ductTapePrefab;
    private Plane objectPlane;
    [SerializeField]
    private Transform virtualCursor;
    private float tapingTimer = 0;
    public Image timerImage;

    private void Awake() {
        if(singleton == null) singleton = this;
        // The plane is fixed at the camera and object positions as they are during Awake.
        objectPlane = new Plane(-Camera.main.transform.forward, focusObject.transform.position);
    }

    // Update is called once per frame
    void Update()
    {
        // Each press starts a new coroutine; release clears rotating, and the loop exits at its
        // next check.
        if(Input.GetMouseButtonDown(0)) {
            StartCoroutine(Rotating());
        }
        if(Input.GetMouseButtonUp(0)) {
            rotating = false;
        }
    }

    public void StartTaping() {
        tapingTimer = tapingTime;
        timerImage.fillAmount = tapingTimer / tapingTime;
        Debug.Log("Start Taping: " + tapingTimer);
    }

    IEnumerator Rotating() {
        rotating = true;
        anchorPoint = Input.mousePosition;
		RaycastHit hit = ScreenRaycast(anchorPoint);

		// Tape starts only on a press made in the wrapping state. Presses in other states just
		// rotate the object.
		if (hit.collider != null && !hit.collider.CompareTag("HoverZone") && CustomerManager.singleton.currentState == GameState.wrapping) {
            taping = true;
            currentTape = CreateDuctTape(hit.point + hit.normal * ductTapeDistance, hit.normal);       
        }
        else {
            taping = false;
        }

        // The loop ends on release, or when the state returns to objectAppears.
        while(CustomerManager.singleton.currentState != GameState.objectAppears && rotating){
            Vector2 mousePos = Input.mousePosition;
            Vector2 cursorDelta = mousePos - anchorPoint;
            // Rotation follows the cursor's offset from the press point, not the per-frame
            // movement, so holding the cursor off the anchor keeps the object spinning. Example:
            // 100 px right, rotationSpeed 1, deltaTime 0.02 gives 2 degrees per frame about world
            // Y.
            focusObject.Rotate(new Vector3(-cursorDelta.y, cursorDelta.x, 0) * rotationSpeed * Time.deltaTime, Space.World);
            if(taping) {
                RaycastHit newHit = ScreenRaycast(mousePos);
                virtualCursor.transform.position = newHit.point;
                if(newHit.collider != null && !newHit.collider.CompareTag("HoverZone")) {
                    Plane lastTapePointPlane = currentTape.LatestTapePointPlane();
                    Vector3 pos = newHit.point + newHit.normal * ductTapeDistance;
                    Debug.DrawLine(pos, pos + newHit.normal * 2, Color.blue);
                    // A hit counts as the same face when it lies within 0.03 of the last plane and
                    // its normal is within 2 degrees of that plane's normal.
                    if(Mathf.Abs(lastTapePointPlane.GetDistanceToPoint(pos)) < 0.03f && Vector3.Angle(lastTapePointPlane.normal, newHit.normal) < 2) {
                        currentTape.MoveFloatingPoint(pos, newHit.normal);
                    }
                    else {
                        Debug.Log("DIFFERENT PLANE");
                        Debug.Log("distance to plane: " + lastTapePointPlane.GetDistanceToPoint(pos) +
                        "\nnormal angle: " + Vector3.Angle(lastTapePointPlane.normal, newHit.normal));

                        currentTape.AddPathPoint(pos, newHit.normal);
                    }
                }
                // Clamped to 0..tapingTime. Example: with tapingTime 10 at 50 fps, the timer runs
                // out after about 500 frames of taping.
                tapingTimer = Mathf.Clamp(tapingTimer - Time.deltaTime, 0, tapingTime);
                timerImage.fillAmount = tapingTimer / tapingTime;
                if(tapingTimer <= 0) {
                    // Clearing taping first makes NextState fire once per expiry rather than on
                    // every following frame.
                    taping = false;
                    CustomerManager.singleton.NextState();
                }
            }
            yield return null;
        }
    }

    private DuctTape CreateDuctTape(Vector3 position, Vector3 normal) {
        // Parented to the current wrappable, so the tape turns with it. Its up axis is then
        // aligned to the surface normal.
        DuctTape ductTape = Instantiate(ductTapePrefab, position, Quaternion.identity, CustomerManager.singleton.currentWrappable.transform);
        ductTape.transform.up = normal;
        ductTape.Initialize(position, normal);
        return ductTape;
    }

    public RaycastHit ScreenRaycast(Vector2 mousePos) {
        Ray ray = Camera.main.ScreenPointToRay(mousePos);
		RaycastHit hit;
		// Uses Unity's default layer mask over 100 units, unlike DuctTape's layer-1 casts; on a
		// miss the hit has a null collider.
		Physics.Raycast(ray, out hit, 100f);
        return hit;
    }
}
