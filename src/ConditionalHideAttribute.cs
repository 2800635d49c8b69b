using UnityEngine;

/// <summary>
/// Marks a field that the Inspector shows only while the bool field named conditionalSourceField
/// is true. hideInInspector hides it instead of greying it out. It has no effect at run time.
/// </summary>
public class ConditionalHideAttribute : PropertyAttribute
{
    public string conditionalSourceField;
    public bool hideInInspector;

    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
    {
        this.conditionalSourceField = conditionalSourceField;
        this.hideInInspector = hideInInspector;
    }
}
