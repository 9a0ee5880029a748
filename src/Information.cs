using System;
using System.Reflection;

namespace MCU_BTLDR
{
    public class Information
    {
        public string fVersion()
        {
            // Yields the assembly name and version joined by "_V".
            return Assembly.GetExecutingAssembly().GetName().Name + "_V" + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
