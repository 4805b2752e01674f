using System;
using System.Collections.Generic;
using Daltavio.Processes;

namespace Scripts.Interfaces.References
{
    /// <summary>Processes that plugins add to location loading (LoadLocationProcess): each function creates one, run after the step it is named after.</summary>
    public class LoadProcessHooks
    {
        /// <summary>
        /// All lists start empty and are public, so plugins append to them directly; a stage whose
        /// list stays empty adds no processes.
        /// </summary>
        public List<Func<Process>> PreLoadProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostLoadLocationDataProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostLoadLocationProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostLoadAssetExportListProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostLoadProcessHooks = new List<Func<Process>>();
    }
}
