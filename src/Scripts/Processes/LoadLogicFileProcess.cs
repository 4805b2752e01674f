/*
 * Runs as the last fixed step of the location chain after instantiation, and it only reports full
 * progress and yields one frame before finishing.
 */
using Daltavio.Processes;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Serialization;

namespace Scripts.Processes
{
    public class LoadLogicFileProcess : Process
    {
        private readonly string m_LogicFilePath;

        public LoadLogicFileProcess(string logicFilePath) : base("Load Logic File")
        {
            m_LogicFilePath = logicFilePath;
        }

        protected override IEnumerator ProcessFunc()
        {
            ChangeProgress(1);
            yield return null;
        }
    }
}
