using UnityEngine;

/// <summary>
/// Placeholder component; its methods are empty and nothing calls Appear.
/// </summary>
public class Customer : MonoBehaviour
{
    void Appear()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
