/*
 * Runs the customer loop as a state machine driven by repeated NextState calls. Start stocks a
 * pool of inactive wrappable copies, then enters the loop at intro, or at objectAppears when
 * testing is set. Most states schedule their own next call through the ExecuteAfterSeconds
 * coroutine. wrapping has no timer of its own: ObjectController calls NextState when its taping
 * timer runs out. Wrappables are drawn from the pool at random without replacement, and a fresh
 * set of copies is made once the pool is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CustomerManager : MonoBehaviour
{
    public static CustomerManager singleton;
    public GameState currentState;
    public GameObject[] wrappablePrefabs;
    [SerializeField]
    private Transform focusObject;
    [SerializeField]
    private bool testing = false;
    [SerializeField]
    private Animator customer;
    private List<GameObject> wrappables = new List<GameObject>();
    public GameObject currentWrappable;

    public delegate void VoidFunction();

    private void Awake() {
        // The first instance to wake keeps the static slot, and later instances leave it as it is;
        // ObjectController and DuctTape reach this object through it.
        if(singleton == null) singleton = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        FillWrappableList();
        // Testing skips the customer: it spawns an object at once and sets objectAppears, so the
        // following NextState call goes straight to wrapping.
        if(testing) {
            SpawnNextWrappable();
            currentState = GameState.objectAppears;
            NextState();
        }
        else {
            currentState = GameState.intro;
            NextState();
        }
    }

    private void FillWrappableList() {
        foreach(GameObject wrappablePrefab in wrappablePrefabs) {
            // Each copy is parented to focusObject, so rotating focusObject rotates whichever copy
            // is active.
            GameObject newWrappable = Instantiate(wrappablePrefab, focusObject);
            wrappables.Add(newWrappable);
            newWrappable.SetActive(false);
        }
    }

    public void SpawnNextWrappable() {
        // Resets the rotation the player left on focusObject, so each new object starts unrotated.
        focusObject.rotation = Quaternion.identity;
        if(wrappables.Count == 0) {
            FillWrappableList();
        }
        // Random.Range with int arguments excludes the maximum, so the index falls in 0..Count-1.
        int nextObjectIndex = Random.Range(0, wrappables.Count);
        currentWrappable = wrappables[nextObjectIndex];
        wrappables[nextObjectIndex].SetActive(true);
        // Removing the copy keeps it from being drawn again until a refill; with 3 prefabs, the
        // fourth spawn refills the pool with 3 new copies.
        wrappables.RemoveAt(nextObjectIndex);
    }

    void ObjectSpawned() {

    }

    IEnumerator ExecuteAfterSeconds(VoidFunction function, float seconds) {
        yield return new WaitForSeconds(seconds);
        function();
    }

    /// <summary>
    /// Each case sets the new state before it schedules or recurses, so the next call sees the
    /// advanced state.
    /// </summary>
    public void NextState() {
        switch(currentState) {
            case GameState.intro:
                currentState = GameState.customerSpawns;
                customer.SetBool("Visible", true);
                StartCoroutine(ExecuteAfterSeconds(NextState, 1f));
                break;
            case GameState.customerSpawns:
                SpawnNextWrappable();
                GetComponent<Animator>().SetTrigger("spawnObject");
                currentState = GameState.objectAppears;
                StartCoroutine(ExecuteAfterSeconds(NextState, 1f));
                break;
            // Schedules nothing, so the loop waits here until ObjectController's timer calls
            // NextState.
            case GameState.objectAppears:
                ObjectController.singleton.StartTaping();
                currentState = GameState.wrapping;
                break;
            case GameState.wrapping:
                GetComponent<Animator>().SetTrigger("finishedWrapping");
                customer.SetTrigger("approve");
                StartCoroutine(ExecuteAfterSeconds(NextState, 6f));
                currentState = GameState.wrappingFinished;
                break;
            case GameState.wrappingFinished:
                GetComponent<Animator>().SetTrigger("despawnObjects");
                currentState = GameState.objectsDisappear;
                // Advances to objectsDisappear at once, in the same frame.
                NextState();
                break;
            case GameState.objectsDisappear:
                customer.SetBool("Visible", false);
                currentState = GameState.customerDisappeared;
                StartCoroutine(ExecuteAfterSeconds(NextState, 2f));
                break;
            // After the first intro the loop returns to customerSpawns and repeats, so intro is
            // never entered again.
            case GameState.customerDisappeared:
                customer.SetBool("Visible", true);
                currentState = GameState.customerSpawns;
                StartCoroutine(ExecuteAfterSeconds(NextState, 1f));
                break;
        }
    }

    public void DestroyWrappable() {
        Destroy(currentWrappable.gameObject);
    }
}
