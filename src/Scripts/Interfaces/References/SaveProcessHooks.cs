using System;
using System.Collections.Generic;
using Daltavio.Processes;

namespace Scripts.Interfaces.References
{
    /// <summary>Processes that plugins add to location saving (SaveLocationProcess): each function creates one, run before or after the saving steps.</summary>
    public class SaveProcessHooks
    {
        /// <summary>
        /// Both start empty; plugins append functions that create processes, not process instances.
        /// </summary>
        public List<Func<Process>> PreSaveProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostSaveProcessHooks = new List<Func<Process>>();
    }
}
