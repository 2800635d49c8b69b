/*
 * Holds one task's settings and marks the task completed when OnTaskTypeCompleted reports a
 * matching type whose value passes extraValue. An extraValue of 0 accepts any value. A negative
 * one needs a value at or below it; a positive one needs a value at or above it.
 */
using UnityEngine;

public class TaskData : MonoBehaviour
{
    public TaskType Type;
    public int ID;
    public Sprite Icon;
    [HideInInspector] public bool isCompleted = false;
    public float extraValue = 0.0f;
    public bool isMainTask = true;

    [Space(7)] public int db_index = -1;

    [Space(7)] public GameObject referenceToFeatures;
    public bool initOnAwake = false;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void OnTaskTypeCompleted(TaskType _type, float _value)
    {
        if (_type == this.Type)
        {
            var success = true;

            // Example: with extraValue -5, a value of -7 passes and -3 fails; with extraValue 10,
            // 12 passes and 8 fails.
            if (extraValue != 0)
            {
                if (extraValue < 0)
                {
                    if (_value > extraValue)
                    {
                        success = false;
                    }
                }
                else
                {
                    if (_value < extraValue)
                    {
                        success = false;
                    }
                }
            }

            if (success == true)
            {
                if (this.isCompleted == false)
                {
                    this.isCompleted = true;
                }
            }
        }
    }
}
