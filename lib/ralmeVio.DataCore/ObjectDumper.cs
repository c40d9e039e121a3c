using System;
using System.Diagnostics;

namespace ralmeVio.DataCore
{
    /// <summary>Writes an error, with its inner exceptions and stack, to the trace listeners.</summary>
    public static class ObjectDumper
    {
        public static void Error(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }
}
