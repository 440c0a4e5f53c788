using UnityEngine;

/// <summary>
/// Empty marker component; it defines no behaviour.
/// </summary>
public class Wrappable : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
