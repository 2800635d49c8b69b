using UnityEngine;

/// <summary>
/// The home robot that GameProgress keeps (on an object with a Rigidbody). It holds the button
/// that saves a robot at home.
/// </summary>
public class RobotHome : MonoBehaviour
{
    [SerializeField]
    private GameObject saveRobotButton;

    public GameObject OnGetSaveRobotButton()
    {
        return saveRobotButton;
    }
}
