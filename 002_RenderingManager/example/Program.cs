using System;
using System.IO;

namespace RenderingManagerExample
{
    internal static class Program
    {
        private static void Main()
        {
            string adapterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStandIn.dll");
            ExampleTrinity.Run(adapterPath);
        }
    }
}
