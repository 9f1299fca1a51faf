/*
 * Small timing helpers: the absolute gap between two tick counts, and a blocking sleep of the
 * given milliseconds.
 */
namespace LandaDex
{
    public static class DelayUtil
    {
        public static int GetTickCountDiff(int aStart, int aStop)
        {
            int iTickCount;
            // The order of the arguments does not matter: 100 and 40 give 60 either way.
            if (aStart <= aStop)
            {
                iTickCount = aStop - aStart;
            }
            else
            {
                iTickCount = aStart - aStop;
            }
            return iTickCount;
        }

        public static void DoDelay(int aMsec)
        {
            System.Threading.Thread.Sleep(aMsec);
        }
    }
}
