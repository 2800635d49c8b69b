using System.Collections.Generic;

/// <summary>
/// The button visuals of one controller. InputController matches controllerName against the
/// controller's name, and a button's index in listOfButtons is its id.
/// </summary>
[System.Serializable]
public class ControllerData
{
    public string controllerName;
    public List<ControllerDataMap> listOfButtons = new List<ControllerDataMap>();
}
