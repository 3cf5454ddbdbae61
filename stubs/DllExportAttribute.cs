// Stand-in for RGiesecke.DllExport (UnmanagedExports), whose package isn't served here and whose tool runs on Windows only.
// It only marks the methods with their export names: no native exports are made here.
using System;
using System.Runtime.InteropServices;

namespace RGiesecke.DllExport
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DllExportAttribute : Attribute
    {
        public DllExportAttribute(string exportName)
        {
            ExportName = exportName;
        }

        public string ExportName { get; private set; }

        public CallingConvention CallingConvention { get; set; }
    }
}
