/*
 * Tests the framework's thread wrapper. Start launches ten named threads, each of which waits one
 * second and then emits one log, one warning, one error and one assert. Update checks every frame
 * whether any of them is still running.
 */
using Cyrotor;
using System.Collections;
using System.Threading;
using UnityEngine;

public class ThreadingTest : Cyrotor.Unity.Framework.Behaviour
{
    private Cyrotor.Threading.Thread[] threads;

    private int numberOfThread = 10;

    protected override IEnumerator Start()
    {
        Diagnostics.Log("Start of test threading.");
        this.threads = new Cyrotor.Threading.Thread[this.numberOfThread];
        for (int i = 0; i < this.numberOfThread; i++)
        {
            // The thread names run from Thread0 to Thread9.
            this.threads[i] = new Cyrotor.Threading.Thread("Thread" + i, new ThreadStart(this.Job));
            this.threads[i].Start();
        }
        yield break;
    }

    protected virtual void Update()
    {
        if (this.threads != null)
        {
            // The loop stops at the first live thread. The end message is logged on each frame in
            // which no thread is alive, because the threads array stays set.
            bool anyThreadAlive = false;
            for (int i = 0; i < this.threads.Length; i++)
            {
                Cyrotor.Threading.Thread thread = this.threads[i];
                if (thread.IsAlive)
                {
                    anyThreadAlive = true;
                    break;
                }
            }
            if (!anyThreadAlive)
            {
                Diagnostics.Log("End of test threading.");
            }
        }
    }

    protected void Job()
    {
        Thread currentThread = Thread.CurrentThread;
        Thread.Sleep(1000);
        Diagnostics.Log("{0}: Log", currentThread.Name);
        Diagnostics.LogWarning("{0}: Warning", currentThread.Name);
        Diagnostics.LogError("{0}: Error", currentThread.Name);
        int num = 9;
        // Because num is 9, the checked condition is always false, so this assert always fails.
        Diagnostics.Assert(num != 9, "{0}: Assert", currentThread.Name);
    }
}
