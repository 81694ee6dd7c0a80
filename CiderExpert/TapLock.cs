using System.Threading;

namespace CalleVo
{
    /// <summary>
    /// A page or view that handles one tap at a time: it holds its TapLock, which the extensions create on first use.
    /// </summary>
    public interface ITapLock
    {
        TapLock TapLockVars { get; set; }
    }

    public class TapLock
    {
        internal int Taken;
    }

    public static class TapLockExtensions
    {
        // True when the tap may go on; false while an earlier tap is still being handled.
        public static bool AcquireTapLock(this ITapLock owner)
        {
            if (owner.TapLockVars == null)
                owner.TapLockVars = new TapLock();
            // Only the caller that turns Taken from 0 to 1 gets true. A tap arriving while it is 1
            // gets false until ReleaseTapLock resets it.
            return Interlocked.CompareExchange(ref owner.TapLockVars.Taken, 1, 0) == 0;
        }

        public static void ReleaseTapLock(this ITapLock owner)
        {
            if (owner.TapLockVars != null)
                Interlocked.Exchange(ref owner.TapLockVars.Taken, 0);
        }
    }
}
