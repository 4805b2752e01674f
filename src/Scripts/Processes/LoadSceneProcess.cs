/*
 * Loads the named scene additively, first unloading a copy that is already loaded so only one
 * instance exists. It then makes that scene active so new GameObjects are created in it, reporting
 * progress as 0.1, 0.2 and 1 along the way.
 */
using Daltavio.Processes;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Scripts.Processes
{
    public class LoadSceneProcess : Process
    {
        private readonly string m_SceneName;

        public LoadSceneProcess(string sceneName) : base("Load Scene: " + sceneName)
        {
            m_SceneName = sceneName;
        }

        protected override IEnumerator ProcessFunc()
        {
            var scene = SceneManager.GetSceneByName(m_SceneName);
            // An invalid or not-loaded scene skips the unload, so the first load needs no special
            // case.
            if (scene.IsValid() && scene.isLoaded)
            {
                yield return SceneManager.UnloadSceneAsync(scene);
            }
            ChangeProgress(0.1f);

            var loadOperation = SceneManager.LoadSceneAsync(m_SceneName, LoadSceneMode.Additive);
            loadOperation.allowSceneActivation = true;
            yield return loadOperation;
            ChangeProgress(0.2f);

            // The scene is looked up again because the handle obtained before loading does not
            // refer to the newly loaded instance.
            scene = SceneManager.GetSceneByName(m_SceneName);
            SceneManager.SetActiveScene(scene);
            ChangeProgress(1);
        }
    }
}
