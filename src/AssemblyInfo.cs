using System;
using System.Reflection;

namespace SelraNia
{
    /// <summary>
    /// Facts of the running program for reports and the about box.
    /// </summary>
    public class AssemblyInfo
    {
        public Version Version => Assembly.GetExecutingAssembly().GetName().Version;
    }
}
