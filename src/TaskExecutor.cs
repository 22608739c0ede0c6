/*
 * Lets callers, possibly on other threads, queue coroutines that Update later starts on Unity's
 * main thread, with a lock guarding the shared queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TaskExecutor : MonoBehaviour {
    Queue<IEnumerator> TaskQueue = new Queue<IEnumerator>();

    object _queueLock = new object();

    void Update() {
        lock (_queueLock) {
            // The whole queue is drained each frame, so every task queued before this point starts
            // in the same Update.
            while (TaskQueue.Count > 0) {
                var task = TaskQueue.Dequeue();
                try {
                    StartCoroutine(task);
                } catch (Exception exc) {
                    Debug.LogException(exc);
                }
            }
        }
    }

    public void ScheduleCoroutine(IEnumerator newTask) {
        lock (_queueLock) {
            // Once 100 tasks are pending, new ones are dropped with an error instead of being
            // queued.
            if (TaskQueue.Count < 100) {
                TaskQueue.Enqueue(newTask);
            } else {
                Debug.LogError("too many tasks");
            }
        }
    }
}
