// Stand-in for FluentScheduler's JobExceptionInfo (the FluentScheduler package, which no registry serves here):
// the name of the job that threw and its exception.
using System;

namespace FluentScheduler
{
    public class JobExceptionInfo
    {
        public string Name { get; internal set; }

        public Exception Exception { get; internal set; }
    }
}
