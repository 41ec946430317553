/*
 * Shows a loading control while a delegate runs on the thread pool, and removes the control from
 * its parent when the work ends, fails or is canceled. The extension method creates the control,
 * adds it to a container, positions it and awaits its RunAsync. The control keeps one linked token
 * source and one registration as state shared by Cancel and cleanup.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UserInterface.Controls.Widgets
{
    [UIAsset("./Menus/Templates/Controls/Widgets/LoadingControl.ui")]
    public class LoadingControl : Control
    {
        private CancellationTokenSource cancellationTokenSource;
        private CancellationTokenRegistration tokenCancellationRegistration;
        private SwfSprite SwfSprite;
        public LoadingControl()
        {
        }
        public async Task<TResult> RunAsync<TResult>(Func<Task<TResult>> func, CancellationToken cancellationToken = default, int timeout = Timeout.Infinite)
        {
            // Throws before any state is created if the caller's token is already canceled.
            cancellationToken.ThrowIfCancellationRequested();
            // The linked source lets the caller's token, the timeout and Cancel all cancel the
            // same run.
            this.cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            if (timeout != Timeout.Infinite)
            {
                this.cancellationTokenSource.CancelAfter(timeout);
            }

            // On cancellation the control removes itself at once, without waiting for the task to
            // finish.
            tokenCancellationRegistration = this.cancellationTokenSource.Token.Register(() => this.HandleCancellation());
            try
            {
                // The token can only stop func from being scheduled; func is not given the token.
                return await Task.Run(func, this.cancellationTokenSource.Token);
            }
            finally
            {
                this.RemoveLoading();
            }
        }

        public void Cancel()
        {
            this.cancellationTokenSource?.Cancel();
        }

        private void HandleCancellation()
        {
            this.RemoveLoading();
        }

        private void OnCancelTask()
        {
            this.cancellationTokenSource.Cancel();
        }

        private void RemoveLoading()
        {
            this.tokenCancellationRegistration.Dispose();
            this.cancellationTokenSource = null;

            this.Parent?.RemoveChild(this);
        }

        private void InitializeEvents()
        {
        }
    }

    public static class LoadingExtensions
    {
        public static async Task<TResult> RunAsync<TResult>(this DisplayObjectContainer container, Func<Task<TResult>> func, CancellationToken cancellationToken = default, Vector3 position = default(Vector3))
        {
            LoadingControl loading = DisplayObject.Create<LoadingControl>();
            container.AddChild(loading);

            // A zero vector counts as no position, so the control is centered in the container's
            // viewport.
            if (position == default(Vector3))
                position = new Vector3(container.LocalViewport.Center, 0);

            loading.Translation = position;

            return await loading.RunAsync(func, cancellationToken);
        }
    }
}
