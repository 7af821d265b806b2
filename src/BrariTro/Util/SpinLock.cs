using System.Threading;

namespace BrariTro.Util
{
    /// <summary>
    /// A short lock between the network thread and the game thread: spins, then yields, until it is free.
    /// </summary>
    public class SpinLock
    {
        int taken;
        int spins;

        public SpinLock(int spins)
        {
            this.spins = spins;
        }

        public void Lock()
        {
            while (Interlocked.CompareExchange(ref taken, 1, 0) != 0)
            {
                Thread.SpinWait(spins);
                if (Volatile.Read(ref taken) != 0)
                    Thread.Yield();
            }
        }

        public void Unlock()
        {
            Volatile.Write(ref taken, 0);
        }
    }
}
