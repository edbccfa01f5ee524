/*
 * Registers a typed callback that receives data under a name.
 */
using System;


public interface IDataDelegateHandler
{
	void RegisterViewControlForData<T>(string dataName, Action<T> dataReceiver);
}
