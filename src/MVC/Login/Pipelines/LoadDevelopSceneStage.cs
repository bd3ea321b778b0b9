/*
 * The final launch stage: it starts loading DevelopScene and returns a completed task without
 * waiting for the load.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MVC.Login.Pipelines
{
    public class LoadDevelopSceneStage : IPipelineStage
    {
        public Task Run()
        {
            Debug.Log($"стадия {GetType()}");
            SceneManager.LoadSceneAsync("DevelopScene");
            return Task.CompletedTask;
        }
    }
}
