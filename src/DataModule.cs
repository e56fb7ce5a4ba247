namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions {
    public class DataModule : Library.ServiceInterface.DataModule {
    }
}
