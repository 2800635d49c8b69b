using System.Collections.Generic;
using UnityEngine;

public class Cable : MonoBehaviour
{
    public LineRenderer line; //this is the LineRenderer Component
    public List<Transform> linePoints;    //this is a list of Transform Component. Each one is meant to be given in the editor for the designated point that the Line Renderer should go through
    public Transform connectionEndFollow; //the transform the last point of the cable follows
    public Rigidbody connectionEnd; // cable can have a specific an end

    [Header("Simple")]
    public bool initPoints = false;

    void Awake()
    {
        // Every direct child is appended in hierarchy order, after any points set in the editor.
        // The point count is fixed here, so points added later are not drawn.
        if (initPoints)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                linePoints.Add(transform.GetChild(i));
            }
        }

        //This gets the size of the list and assigns it to the Line Renderer as it's number of points in the line
        line.positionCount = linePoints.Count;
    }

    void FixedUpdate()
    {
        //This for loop goes through each point and gives it the necessary position by getting it from each point for the given index(i)
        for (int i = 0; i < linePoints.Count; i++)
        {
            // A destroyed point keeps its last drawn position.
            if(linePoints[i] != null)
                line.SetPosition(i, linePoints[i].position);
        }

        //This sets the position of the last point to the position of connectionEndFollow, so it follows that object as it moves
        if (connectionEndFollow != null && linePoints[linePoints.Count-1] != null)
        {
            // The end point moves after the line is drawn, so the line trails by one physics step.
            // Needs at least one point.
            linePoints[linePoints.Count - 1].position = connectionEndFollow.position;
        }
    }

    public void OnDeatach()
    {
        // connectionEnd must be assigned. Once following stops, gravity lets the end fall.
        connectionEndFollow = null;
        connectionEnd.useGravity = true;
        connectionEnd.isKinematic = false;
    }
}
