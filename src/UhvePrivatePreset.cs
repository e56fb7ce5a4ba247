/*
 * Wraps a single preset value in a function module that is serialized as XML, with a root
 * namespace built from the parts of its own namespace. The property never holds null: the
 * constructor creates a default preset and the setter replaces null with a new one. Callers can
 * therefore read Preset without checks.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{

  [Guid("BBE67B3A-41CB-4976-910B-E9FF5C17AE3F")]
  [XmlRoot(nameof(UhvePrivatePreset), Namespace = nameof(Agilent)
                                         + "." + nameof(B1500)
                                         + "." + nameof(Instrumentation)
                                         + "." + nameof(Models)
                                         + "." + nameof(TalroBex)
                                         + "." + nameof(Functions))]
  [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
  public class UhvePrivatePreset : FunctionModule
  {

    /// <summary>
    /// Assigned null only through the setter, which substitutes a new preset.
    /// </summary>
    private UhvePreset preset;

    public UhvePrivatePreset() { preset = new UhvePreset(); }

    public UhvePreset Preset
    {
      get { return preset; }
      set { preset = value ?? new UhvePreset(); }
    }

  }

}
