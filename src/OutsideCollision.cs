/*
 * When a listed collider enters the trigger, reports one unit of progress on the configured task
 * type.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutsideCollision : MonoBehaviour
{
    public List<Collider> hitOutside = new List<Collider>();
    [Space(5f), Header("Task Params")]
    public TaskType taskType = TaskType.COLLECT_ITEM;

    private void OnTriggerEnter(Collider obj)
    {
        if (hitOutside.Contains(obj))
        {
            TaskController.Instance.OnCompletedTask(taskType, 1f, TaskObjectType.None);
        }
    }
}
