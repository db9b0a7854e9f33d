/*
 * Plain settable descriptions that DetailedMelrerexWindow reads once, in its constructor and in
 * ShowModule, to build the shell, its tables and its views. Changing a definition after the window
 * is built does not update the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MelrerexAppFramework
{
    public class MelrerexAppDefinition
    {
        public string AppName { get; set; } = "";
        public string AppVersion { get; set; } = "";
        public string Brand { get; set; } = "";
        public string Title { get; set; } = "";
        public string Subtitle { get; set; } = "";
        public string AccentColor { get; set; } = "#EC4899";
        public string DataFileName { get; set; } = "";
        /// <summary>
        /// List order is the sidebar's button order, and the first entry is shown at start.
        /// </summary>
        public List<MelrerexModuleDefinition> Modules { get; set; } = new List<MelrerexModuleDefinition>();
    }

    public class MelrerexModuleDefinition
    {
        /// <summary>
        /// Names the module's table and is matched against the saved file's keys, so renaming it
        /// orphans saved rows.
        /// </summary>
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        public string Subtitle { get; set; } = "";
        public string SingularName { get; set; } = "";
        public string MetricLabel { get; set; } = "";
        public string WorkflowHint { get; set; } = "";
        /// <summary>
        /// Receives the cleared content panel and the window, and replaces the default grid when
        /// set.
        /// </summary>
        public Action<StackPanel, DetailedMelrerexWindow>? CustomViewBuilder { get; set; }
        /// <summary>
        /// Null means no table and no grid; such a module shows nothing below its header unless it
        /// has a custom view.
        /// </summary>
        public List<MelrerexFieldDefinition>? Fields { get; set; }
    }

    public class MelrerexFieldDefinition
    {
        /// <summary>
        /// Becomes the column name and grid binding path, so it must not be _id, _created, _updated
        /// or repeated within a module.
        /// </summary>
        public string Key { get; set; } = "";
        public string Label { get; set; } = "";
        public string Type { get; set; } = "";
        public bool Required { get; set; }
    }
}
