// Stand-in for Android (Mono.Android): Bundle and the main loop (Looper, Handler).
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public class Bundle { }

    public sealed class Looper
    {
        [ThreadStatic] static Looper s_myLooper;
        internal readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; private set; }

        public static Looper MyLooper() => s_myLooper;

        // Gives this thread a looper, and a SynchronizationContext that posts to it so awaits come back here.
        public static void Prepare()
        {
            s_myLooper = new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(s_myLooper));
        }

        public static void PrepareMainLooper()
        {
            Prepare();
            MainLooper = s_myLooper;
        }

        // Runs posted work on this thread until Quit; work that throws ends Loop with its exception, as it ends an app.
        public static void Loop()
        {
            foreach (var action in s_myLooper.Queue.GetConsumingEnumerable())
                action();
        }

        public void Quit() => Queue.CompleteAdding();
    }

    public class Handler
    {
        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }

        // False once the looper has quit.
        public bool Post(Action action)
        {
            try
            {
                Looper.Queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => Post(action));
            return !Looper.Queue.IsAddingCompleted;
        }
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper) { _looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => new Handler(_looper).Post(() => d(state));
    }
}
