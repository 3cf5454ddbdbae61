// Does the trading terminal's part, which can't be had here: loads the library, finds its exports
// by name and calls them. Arguments: account product licence-server-URL high low open close.
using System;
using System.Globalization;
using System.Reflection;
using RGiesecke.DllExport;
using TalveLia;

namespace Example
{
    public class Program
    {
        static void Main(string[] args)
        {
            MainDll.initek();

            object result = Export("License").Invoke(null, new object[] { args[0], args[1], args[2], "Security", true });
            Console.WriteLine("License: " + result);

            MethodInfo getValue = Export("getValue");
            object[] bar = { 0, Parse(args[3]), Parse(args[4]), Parse(args[5]), Parse(args[6]) };
            for (int lp = 1; lp <= 8; lp++)
            {
                bar[0] = lp;
                Console.WriteLine("getValue " + lp + ": " + getValue.Invoke(null, bar));
            }
        }

        static double Parse(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        // Finds an export as the terminal does: by the name in its DllExport attribute.
        public static MethodInfo Export(string name)
        {
            foreach (MethodInfo method in typeof(MainDll).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                DllExportAttribute export = method.GetCustomAttribute<DllExportAttribute>();
                if (export != null && export.ExportName == name)
                {
                    return method;
                }
            }
            return null;
        }
    }
}
