/*
 * Process that asks the scene's LogicRunner to save its node trees. The constructor's paths are
 * stored but not passed to that call.
 */
using System.Collections;
using Newtonsoft.Json;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins.Serialization;

namespace WorldBuilder.Core.Processes
{
    public class SaveLogicFileProcess : Process
    {
        private readonly string m_LogicFilePath;

        private readonly string m_FilePath;
        public SaveLogicFileProcess(string logicFilePath, string filePath) : base("Save Logic File to: " + filePath)
        {
            m_LogicFilePath = logicFilePath;
            m_FilePath = filePath;
        }
        
        /// <summary>
        /// Looks up the first LogicRunner, has it save its node trees, then yields one frame.
        /// </summary>
        protected override IEnumerator ProcessFunc()
        {
            LogicRunner logicRunner = GameObject.FindAnyObjectByType<LogicRunner>();
            logicRunner.SaveNodeTrees();
            
            yield return null;
        }
    }
}
