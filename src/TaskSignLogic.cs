/*
 * The first time OnTaskCompleted gets both the matching task type and the matching ID, the sign
 * fades its to-do image out and its completed image in over 0.5 s. Every later call is ignored.
 */
using UnityEngine;

public class TaskSignLogic : MonoBehaviour
{
    [Header("Assigned Task")]

    public int taskID;
    public TaskType taskValue;

    [Space(10)]
    public GameObject taskToDo;
    public GameObject taskCompleted;

    bool didComplete = false;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void OnTaskCompleted(TaskType _taskValue, int _taskID)
    {
        if(didComplete == true)
        {
            return;
        }

        if(_taskValue == this.taskValue)
        {
            if(this.taskID == _taskID)
            {
                didComplete = true;
                OnChangePictures();
            }
        }
    }

    void OnChangePictures()
    {
        LeanTween.alpha(taskToDo, 0f, .5f);
        LeanTween.alpha(taskCompleted, 1f, .5f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
