using System;
using System.Diagnostics;

namespace SigIDpActiveX
{
    /// <summary>
    /// A named scope for a using block: traces its entry when made and its exit when disposed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Tracer : IDisposable
    {
        private readonly string _name;

        public Tracer(string name)
        {
            _name = name;
            Trace.WriteLine("Entering " + _name);
        }

        public void Dispose()
        {
            Trace.WriteLine("Leaving " + _name);
        }
    }
}
