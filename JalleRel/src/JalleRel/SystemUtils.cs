namespace JalleRel
{
    public class SystemUtils
    {
        public SystemUtils()
        {
        }

        public static unsafe int getCPUCount()
        {
            int result;
            _SYSTEM_INFO system_INFO;
            // GetSystemInfo fills the stack struct through this pointer, so it needs no
            // initialising first.
            Module.GetSystemInfo(&system_INFO);
            result = (int)system_INFO.dwNumberOfProcessors;
            return result;
        }

    }
}
