using UnityEngine;

/// <summary>
/// No behaviour of its own; everything comes from ItemBase.
/// </summary>
public class Mattress : ItemBase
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
