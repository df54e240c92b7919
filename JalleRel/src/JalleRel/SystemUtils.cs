/*
 * Reports how many processors Windows sees, using a native GetSystemInfo call.
 */
namespace JalleRel
{
    public class SystemUtils
    {
        public SystemUtils()
        {
        }

        public static unsafe int getCPUCount()
        {
            // Not initialized here; the native call fills it through its address.
            _SYSTEM_INFO systemInfo;
            NativeMethods.GetSystemInfo(&systemInfo);
            return (int)systemInfo.dwNumberOfProcessors;
        }

    }
}
