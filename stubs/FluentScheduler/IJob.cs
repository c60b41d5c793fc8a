// Replacement for FluentScheduler's IJob: a piece of work that a schedule runs.
namespace FluentScheduler
{
    /// <summary>Work that a schedule runs; a new instance is made for every run.</summary>
    public interface IJob
    {
        void Execute();
    }
}
