using System;
using System.Collections;


namespace CnArchiSetup
{

  /// <summary>
  /// Exemple : fait la part de l'hôte d'installation
  /// </summary>
  class Program
  {
    //-------------------------------------------------------------------------

    /// <summary>
    /// Installe sans argument, désinstalle avec /u
    /// </summary>
    /// <param name="args">Arguments de la ligne de commande</param>
    /// <returns>0 si tout s'est bien passé, 1 sinon</returns>
    static int Main(string[] args)
    {
      CnArchiInstaller installer = new CnArchiInstaller();
      try
      {
        if (args.Length == 0)
        {
          IDictionary state = new Hashtable();
          try
          {
            installer.Install(state);
          }
          catch
          {
            installer.Rollback(state);
            throw;
          }
          installer.Commit(state);
        }
        else if (args[0] == "/u")
        {
          installer.Uninstall(null);
        }
      }
      catch (Exception e)
      {
        Console.Error.WriteLine(e.Message);
        return 1;
      }
      return 0;
    }
  }
}
