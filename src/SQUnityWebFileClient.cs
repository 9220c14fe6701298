/*
 * Routes the completion callbacks of file get, save and delete calls onto coroutine frames driven
 * by a caller-supplied executor. Each call wraps its callback so that completion only queues it
 * under a lock. A shared coroutine then runs the queued callbacks on later frames. An operation
 * counter keeps that coroutine alive until every started call has been delivered, after which it
 * ends and the next call starts a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

// Used to deliver callbacks on the main thread without requiring a
// developer to implement MonoBehavior code.
public class SQUnityWebFileClient : TFWebFileServer {

  /// <summary>
  /// Its two methods have the same signatures as the MonoBehaviour coroutine methods.
  /// </summary>
  public interface CoroutineExecutor {
    Coroutine StartCoroutine(IEnumerator routine);
    void StopCoroutine(Coroutine routine);
  }

  public SQUnityWebFileClient(CoroutineExecutor inCoroutineExecutor) {
    coroutineExecutor = inCoroutineExecutor;
  }

  ~SQUnityWebFileClient() {
    callbackProcessor = null;
  }

  public override void GetFile(string uri, WebHeaderCollection headers,
                               bool decrypt,
                               FileCallbackHandler callback,
                               object userData = null) {
    // Counting the operation before starting it keeps the processor running until this call's
    // callback has been delivered.
    AddCoroutineProcessCallbacks();
    base.GetFile(uri, headers, decrypt, BindCallback(callback), userData);
  }

  public override void SaveFile(string uri, string contents,
                                WebHeaderCollection headers,
                                FileCallbackHandler callback,
                                object userdata = null) {
    AddCoroutineProcessCallbacks();
    base.SaveFile(uri, contents, headers, BindCallback(callback), userdata);
  }

  public override void DeleteFile(string uri, WebHeaderCollection headers,
                                  FileCallbackHandler callback,
                                  object userData = null) {
    AddCoroutineProcessCallbacks();
    base.DeleteFile(uri, headers, BindCallback(callback), userData);
  }

  private FileCallbackHandler BindCallback(FileCallbackHandler callback) {
    // The wrapper defers the real callback: completion only enqueues it, and the coroutine runs it
    // later.
    return (TFWebFileResponse response) => {
      lock (callbackQueue) {
        callbackQueue.Enqueue(() => { callback(response); });
      }
    };
  }

  private void AddCoroutineProcessCallbacks() {
    ++opCount;
    if (callbackProcessor == null)
      callbackProcessor = coroutineExecutor.StartCoroutine(
          CoroutineProcessCallbacks());
  }

  private IEnumerator CoroutineProcessCallbacks() {
    // The first yield delays processing by one frame.
    yield return null;

    while (opCount > 0 || callbackQueue.Count > 0) {
      yield return null;

      // Drains every queued callback in one frame; the lock covers only the dequeue, so callbacks
      // run outside it.
      while (true) {
        Action a;
        lock (callbackQueue) {
          if (callbackQueue.Count == 0) break;
          a = callbackQueue.Dequeue();
        }
        try {
          a();
        } catch (Exception e) {
          // A throwing callback is logged, and the count still drops, so the loop can end.
          Debug.LogException(e);
        }
        --opCount;
      }
    }

    // Clearing this lets the next operation start a fresh coroutine.
    callbackProcessor = null;
  }

  private int opCount = 0;
  private Coroutine callbackProcessor = null;
  private CoroutineExecutor coroutineExecutor = null;
  private Queue<Action> callbackQueue = new Queue<Action>();
}
