/*
 * Holds a message callback with its data, success flag and client call stack.
 */
using System.Collections.Generic;

public class MultiplayerCallback
{
    public List<object>  mData;
    public MessageCallback mCallback;
	public bool mSuccess;
    public string mClientCallStack;
}
