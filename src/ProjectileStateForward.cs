using UnityEngine;

/// <summary>
/// Empty component with no behaviour.
/// </summary>
public class ProjectileStateForward : MonoBehaviour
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
