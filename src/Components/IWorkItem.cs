/*
 * Declares a single Perform call for queued units of work.
 */
namespace BrariTro.Episode1.Components
{
    public interface IWorkItem
    {
        void Perform();
    }
}
