/*
 * Lets code pause at a shared checkpoint while the gate is locked. Locking creates a
 * TaskCompletionSource whose task waiters await; unlocking completes it, releasing every waiter at
 * once, and then clears it. The public CheckPoint is a read-only view that forwards the gate's
 * lock and unlock events and offers WaitForUnlock.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Ixtarex.Util
{
    public class ExecutionGate : IDisposable
    {
        public delegate void OnLockDelegate();
        public delegate void OnUnlockDelegate();
        public interface ICheckpoint
        {
            event OnLockDelegate OnLock;
            event OnUnlockDelegate OnUnlock;

            Boolean Locked { get; }

            Task WaitForUnlock(CancellationToken ct);
        }

        private class Checkpoint : ICheckpoint, IDisposable
        {
            public Checkpoint(ExecutionGate parent)
            {
                Gate = parent;

                Gate.OnLock += Gate_OnLock;
                Gate.OnUnlock += Gate_OnUnlock;
            }

            /// <summary>
            /// Returns at once if the gate is open, but still throws if ct is already cancelled.
            /// </summary>
            public async Task WaitForUnlock(CancellationToken ct)
            {
                if (Gate.IsClosed)
                    await Gate.WaitForOpen()?.WithCancellation(true, ct);
                ct.ThrowIfCancellationRequested();
            }

            public void Dispose()
            {
                Gate.OnLock -= Gate_OnLock;
                Gate.OnUnlock -= Gate_OnUnlock;
            }

            private ExecutionGate Gate;

            public Boolean Locked => Gate.Locked;

            public event OnLockDelegate OnLock;
            public event OnUnlockDelegate OnUnlock;

            private void Gate_OnLock()
            {
                OnLock?.Invoke();
            }

            private void Gate_OnUnlock()
            {
                OnUnlock?.Invoke();
            }
        }

        public event OnLockDelegate OnLock;
        public event OnUnlockDelegate OnUnlock;

        private Checkpoint checkPoint;
        public ICheckpoint CheckPoint { get { return checkPoint; } }

        /// <summary>
        /// Non-null exactly while the gate is closed; IsClosed and IsOpen derive from it.
        /// </summary>
        private TaskCompletionSource<Boolean> gateStateSource;

        public ExecutionGate(Boolean locked = false)
        {
            // Created before the initial Locked assignment, so a gate built locked already raises
            // OnLock through the checkpoint's subscription.
            checkPoint = new Checkpoint(this);

            Locked = locked;
        }
        
        private async Task WaitForOpen()
        {
            if (IsOpen)
                return;
            await gateStateSource?.Task;
        }

        /// <summary>
        /// Locking an already closed gate does nothing, so waiters keep the one task that Unlock
        /// will complete; OnLock fires after the source exists, so handlers see Locked as true.
        /// </summary>
        public void Lock()
        {
            if (IsOpen)
            {
                gateStateSource = new TaskCompletionSource<Boolean>();
                OnLock?.Invoke();
            }
        }

        /// <summary>
        /// Unlocking an open gate is a no-op; OnUnlock fires after the source is cleared, so
        /// handlers see Locked as false.
        /// </summary>
        public void Unlock()
        {
            if (IsClosed)
            {
                if (gateStateSource.TrySetResult(true))
                    gateStateSource = null;
                else
                    throw new InvalidOperationException("ExecutionGate failed");
                OnUnlock?.Invoke();
            }
        }

        /// <summary>
        /// Unlocks first, so pending waiters are released before the checkpoint stops forwarding
        /// events.
        /// </summary>
        public void Dispose()
        {
            Unlock();
            checkPoint.Dispose();
        }

        public Boolean Locked
        {
            get 
            { 
                return IsClosed; 
            }
            set 
            { 
                if (value)
                    Lock();
                else
                    Unlock();
            }
        }

        public Boolean IsClosed
        { 
            get 
            { 
                return gateStateSource != null && gateStateSource.Task != null; 
            } 
        }

        public Boolean IsOpen
        { 
            get 
            { 
                return !IsClosed; 
            } 
        }
    }
}
