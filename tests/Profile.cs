using System;
using System.IO;
using Agilent.B1500.Library;
using Xunit;

/// <summary>
/// Tests that use the process-wide context or the profile folder run one at a time, with the
/// profile folder in a new temporary folder.
/// </summary>
[CollectionDefinition("Global")]
public class GlobalCollection
{
    public static string UseTemporaryProfile()
    {
        string folder = Path.Combine(Path.GetTempPath(), "talrobex-tests", Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable(FunctionModule.ProfileVariable, folder);
        return folder;
    }
}
