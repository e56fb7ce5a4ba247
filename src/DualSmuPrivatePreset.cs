/*
 * Stores the dual HC SMU presets as an XML-serializable function module and converts them to and
 * from lists for the preset manager. The setter and constructor replace null with an empty array,
 * so DualHcSmus never returns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    [XmlRoot(ElementName = "DualSmuPrivatePreset", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [Guid("71DA9757-4471-4599-8310-F99F9EEFE121")]
    public class DualSmuPrivatePreset : FunctionModule
    {
        DualSmuPreset[] dualHcSmuPresets;

        public DualSmuPrivatePreset()
        {
            this.dualHcSmuPresets = new DualSmuPreset[0];
        }

        public DualSmuPreset[] DualHcSmus
        {
            get { return this.dualHcSmuPresets; }
            set { this.dualHcSmuPresets = (value == null) ? new DualSmuPreset[0] : value; }
        }

        public List<DualSmuPreset> ListDualHcSmus()
        {
            // Builds a new list, so adding or removing items does not change the stored array,
            // though the preset objects are shared.
            return new List<DualSmuPreset>(this.dualHcSmuPresets);
        }

        public void ListDualHcSmus(List<DualSmuPreset> presets)
        {
            // Replaces the array with a copy of the list's current items.
            this.dualHcSmuPresets = Verify.NotNull(presets).ToArray();
        }
    }
}
