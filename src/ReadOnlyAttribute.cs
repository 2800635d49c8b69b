using UnityEngine;

/// <summary>
/// Marks a field that the Inspector shows but does not let the user edit. It has no effect at run
/// time.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{

}
