using UnityEngine;

/// <summary>
/// The saved-robot logo of level 2: hidden until the robot is saved, then it scales in once.
/// </summary>
public class SaveLogo : MonoBehaviour
{
    [SerializeField] private GameObject logo;

    public void OnRobotSaved()
    {
        if (logo.activeSelf)
        {
            return;
        }
        logo.transform.localScale = Vector3.zero;
        logo.SetActive(true);
        LeanTween.scale(logo, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutBack);
    }
}
