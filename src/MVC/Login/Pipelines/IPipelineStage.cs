/*
 * One step of the launch chain; Run does its work and may start the stage after it.
 */
using System.Threading.Tasks;

namespace MVC.Login.Pipelines
{
    public interface IPipelineStage
    {
        Task Run();
    }
}
