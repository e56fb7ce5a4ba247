/*
 * Null-argument checks that return their argument so they can be used inline, as in constructor
 * chaining. Each overload passes the value to Throw.ForNull and returns it unchanged. Typed
 * overloads keep the caller's static type, and the generic overload serves other types.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{

  class Verify
  {
    public static DatumDescriptorSet NotNull(DatumDescriptorSet data)
    {
      Throw.ForNull(data);
      return data;
    }

    public static IResourceDescriptor NotNull(IResourceDescriptor descriptor)
    {
      Throw.ForNull(descriptor);
      return descriptor;
    }

    public static IDescriptor NotNull(IDescriptor descriptor)
    {
      Throw.ForNull(descriptor);
      return descriptor;
    }

    public static ISetupContext NotNull(ISetupContext context)
    {
      Throw.ForNull(context);
      return context;
    }

    public static object NotNull(object obj)
    {
      Throw.ForNull(obj);
      return obj;
    }

    public static T NotNull<T>(T x) { Throw.ForNull(x); return x; }
  }

}
