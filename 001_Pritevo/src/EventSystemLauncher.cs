/*
 * Activate switches on the child GameObject named EventSystem.
 */
using UnityEngine;

public class EventSystemLauncher : MonoBehaviour
{
	void Activate ()
	{
		transform.FindChild("EventSystem").gameObject.SetActive(true);
	}
}
