/*
 * Shows the attached UI Image on Activate and hides it on Press.
 */
using UnityEngine;
using Pritevo.Audio;
using Pritevo.Utility;
using UnityEngine.UI;

public class DeletableButton : MonoBehaviour
{
	public void Activate()
	{
		Image image = GetComponent<Image>();
		image.enabled = true;
	}
	
	public void Press()
	{
		Image image = GetComponent<Image>();
		image.enabled = false;
	}
}
