using System;
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

/// <summary>
/// Keeps a stack of back actions (screens, popups and panels push theirs while open); the device
/// back key (Escape) runs the top one.
/// </summary>
public class BackButtonManager : Singleton<BackButtonManager>
{
    private readonly List<Action> mBackCalls = new List<Action>();

    public void AddBackCall(Action backCall)
    {
        if (backCall != null)
        {
            mBackCalls.Add(backCall);
        }
    }

    /// <summary>
    /// Removes the newest entry equal to the given action (same method and target).
    /// </summary>
    public void RemoveBackCall(Action backCall)
    {
        int index = mBackCalls.LastIndexOf(backCall);
        if (index >= 0)
        {
            mBackCalls.RemoveAt(index);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackPressed();
        }
    }

    /// <summary>
    /// Runs the top back action (it stays on the stack until its owner removes it).
    /// </summary>
    public void OnBackPressed()
    {
        if (mBackCalls.Count > 0)
        {
            mBackCalls[mBackCalls.Count - 1]();
        }
    }
}
