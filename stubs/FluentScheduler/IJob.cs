// Stand-in for FluentScheduler's IJob (the FluentScheduler package, which no registry serves here):
// a job object whose Execute runs one time per scheduled run.
namespace FluentScheduler
{
    public interface IJob
    {
        void Execute();
    }
}
