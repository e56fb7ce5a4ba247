/*
 * Picks the SMUs that get an MpSmuIOffsetCancelItem: Test accepts a descriptor only when its
 * maskless-map entry is an IMpSmu, and Create builds the item after that check or returns null.
 */
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
   using System;

   using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
   using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
   using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

   public class MpSmuIOffsetCancelItemProvider : SmuZeroCancelItemProvider
   {
      public override bool Test( ISetupContext context , ISmuDescriptor dscr )
      {
         // A descriptor the map rejects with ArgumentOutOfRangeException counts as unsupported
         // rather than failing.
         try
         {
            return ( context.Configuration.MasklessMap[ dscr ] is IMpSmu );
         }
         catch ( ArgumentOutOfRangeException )
         {
            return false;
         }
      }

      public override SmuZeroCancelItem Create( ISetupContext context , ISmuDescriptor dscr )
      {
         if ( !Test( context , dscr ) )
         {
            return null;
         }
         return new MpSmuIOffsetCancelItem( context , dscr );
      }
   }
}
