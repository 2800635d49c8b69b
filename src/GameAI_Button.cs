/*
 * An interactable item that runs the base interaction and then passes the interactor to the
 * onCallback listeners.
 */
using UnityEngine;

public class GameAI_Button : ItemBase
{
	public InteractGameObjectEvent onCallback;

	public override void Interact(GameObject interactor)
	{
		base.Interact(interactor);

		if(onCallback != null)
        {
			onCallback.Invoke(interactor);
		}
	}
}
