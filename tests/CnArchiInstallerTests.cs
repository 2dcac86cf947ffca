using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;


namespace CnArchiSetup
{

  /// <summary>
  /// Tests de l'installer, appelé comme le fait l'hôte d'installation
  /// </summary>
  public class CnArchiInstallerTests : IDisposable
  {
    const string Fermez = "Fermez AutoCAD avant de relancer l'installation";
    const string Activez = "Activez le produit avant de relancer l'installation";

    private readonly string programData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    //-------------------------------------------------------------------------

    public CnArchiInstallerTests()
    {
      // Common AppData suit ProgramData (stubs/registry)
      Directory.CreateDirectory(programData);
      Environment.SetEnvironmentVariable("ProgramData", programData);
    }

    public void Dispose()
    {
      Directory.Delete(programData, true);
    }

    //-------------------------------------------------------------------------

    /// <summary>
    /// Vérifie pendant que le faux AutoCAD (stubs/acad.sh) tourne, puis l'arrête par son id.
    /// Un shell le démarre et attend sa fin : Mono ne nomme pas ACAD un de ses propres fils.
    /// </summary>
    private static void WhileAcadRuns(Action check)
    {
      string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/acad.sh");
      Process shell = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"$0 & echo $!; wait\" " + script)
      { UseShellExecute = false, RedirectStandardOutput = true });
      int id = int.Parse(shell.StandardOutput.ReadLine());
      for (int i = 0; i < 100 && !Process.GetProcessesByName("ACAD").Any(p => p.Id == id); i++)
        Thread.Sleep(50);
      try
      {
        check();
      }
      finally
      {
        Process.GetProcessById(id).Kill();
        shell.WaitForExit();
      }
    }

    private static string Install()
    {
      return Record.Exception(() => new CnArchiInstaller().Install(new Hashtable()))?.Message;
    }

    //-------------------------------------------------------------------------

    [Fact]
    public void InstallRefusesWhileAcadRuns()
    {
      WhileAcadRuns(() => Assert.Equal(Fermez, Install()));
    }

    [Fact]
    public void InstallRefusesWithoutValidActivationFile()
    {
      // Pas de License.xml
      Assert.Equal(Activez, Install());

      string dir = Path.Combine(programData, "LanlaVan");
      Directory.CreateDirectory(dir);
      string lic = Path.Combine(dir, "License.xml");
      // Pas d'élément Codes
      File.WriteAllText(lic, "<License><Archi/></License>");
      Assert.Equal(Activez, Install());
      // Code de requête qui n'a pas 16 chiffres hexadécimaux
      File.WriteAllText(lic, "<License><Archi><Codes Request=\"0123456789ABCDEG\" Activation=\"0\"/></Archi></License>");
      Assert.Equal(Activez, Install());
    }

    [Fact]
    public void UninstallRefusesWhileAcadRunsThenGoesThrough()
    {
      WhileAcadRuns(() => Assert.Equal(Fermez, Record.Exception(() => new CnArchiInstaller().Uninstall(null))?.Message));
      new CnArchiInstaller().Uninstall(null);
    }
  }
}
