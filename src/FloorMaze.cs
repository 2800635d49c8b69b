/*
 * Checks whether the right items sit in each listed place and, if so, raises the maze and reports
 * a task as done. OnActivateItems starts one check at a time and none after success. The check
 * overlaps a box at each place and counts colliders whose names contain the expected text. When
 * the check fails, it throws every found body upward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// One place to check: a transform whose position and scale define the box, and a substring
/// expected in an item's name.
/// </summary>
[System.Serializable]
public class MazeItemData
{
    public Transform itemToCheck;
    public string itemNameToMatch;
}

public class FloorMaze : MonoBehaviour
{
    [SerializeField] private List<MazeItemData> listOfPlacesToCheck = new List<MazeItemData>();

    [SerializeField] private LayerMask itemCheckMask;


    [Space(5)]
    [SerializeField] private GameObject mazeHolder;

    private bool itemCheckCompleted = false;
    private bool activationInProcess;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnActivateItems()
    {
        if (itemCheckCompleted)
            return;

        if (activationInProcess)
            return;

        activationInProcess = true;
        StartCoroutine(ActivationProcess());
    }


    private IEnumerator ActivationProcess()
    {
        yield return new WaitForEndOfFrame();

        List<Rigidbody> rigList = new List<Rigidbody>();
        int matchCount = 0;
        foreach (var item in listOfPlacesToCheck)
        {
            // Half extents are half the transform's local scale, with no rotation; trigger
            // colliders are skipped.
            Collider[] collList = Physics.OverlapBox(item.itemToCheck.position, item.itemToCheck.localScale * 0.5f, Quaternion.identity, itemCheckMask, QueryTriggerInteraction.Ignore);

            foreach(Collider coll in collList)
            {
                if (coll.name.Contains(item.itemNameToMatch))
                {
                    matchCount++;
                }

                // Every collider found is collected, whether it matches or not.
                rigList.Add(coll.attachedRigidbody);
            }
        }

        // Both totals must equal the number of places. With three places and one correct item
        // each, the counts are 3 and 3; one wrong item gives 2 matches and 3 bodies, and all three
        // are thrown.
        if (matchCount == listOfPlacesToCheck.Count && rigList.Count == listOfPlacesToCheck.Count)
        {
            OnActivateMaze();
        }
        else
        {
            foreach (var item in rigList)
            {
                // VelocityChange ignores mass: 1 or 2 sideways on x and z with a random sign, and
                // 20 to 29 upward.
                item.AddForce(new Vector3(Random.Range(1, 3) * (Random.Range(0,2)==0?1:-1), Random.Range(20, 30), Random.Range(1, 3) * (Random.Range(0, 2) == 0 ? 1 : -1)), ForceMode.VelocityChange);
            }
        }
        // Cleared after either outcome, so the check can run again.
        activationInProcess = false;
    }

    private void OnActivateMaze()
    {
        itemCheckCompleted = true;
        TaskController.Instance.OnCompletedTask(TaskType.PLACE_OBJ_IN_PLACE, 1.0f, TaskObjectType.Action_1);

        // Raises the maze holder to local y 0 over two seconds.
        LeanTween.moveLocalY(mazeHolder, 0, 2.0f).setEase(LeanTweenType.easeOutSine);
    }
}
