/*
 * Base for buttons whose Press calls ExecuteCommand, which subclasses override; the base command
 * does nothing.
 */
using UnityEngine;

public abstract class CommandButton : MonoBehaviour
{
	[SerializeField]
	protected ConfirmWindow window = null;

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}

	public void Press()
	{
		ExecuteCommand();
	}

	protected virtual void ExecuteCommand()
	{
	}
}
