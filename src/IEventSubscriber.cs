/*
 * Accepts a parameterless handler and runs coroutines given as enumerators.
 */
using System;
using System.Collections;

public interface IEventSubscriber
{
	void Subscribe(System.Action handler);


	void StartCoroutine(IEnumerator coroutine);

}
