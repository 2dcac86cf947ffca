using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;


namespace CnArchiSetup
{

  [RunInstaller(true)]
  public partial class CnArchiInstaller : Installer
  {
    //-------------------------------------------------------------------------

    /// <summary>
    /// Exception de l'installer
    /// </summary>
    private class LanlaVanSetupException : Exception
    {
      public LanlaVanSetupException(string msg) : base(msg)
      { }
    }

    //-------------------------------------------------------------------------

    public CnArchiInstaller()
    {
      InitializeComponent();
    }

    //-------------------------------------------------------------------------

    /// <summary>
    /// Gestion de l'événement Commit
    /// </summary>
    /// <param name="savedState">Dictionnaire à IDictionary</param>
    public override void Commit(IDictionary savedState)
    {
      base.Commit(savedState);
    }

    //-------------------------------------------------------------------------

    /// <summary>
    /// Gestion de l'événement Install
    /// </summary>
    /// <param name="stateSaver">Dictionnaire à IDictionary</param>
    public override void Install(IDictionary stateSaver)
    {
      // Throwing from Install makes the installer framework roll back, so each failed check below
      // aborts setup.
      base.Install(stateSaver);

      // Verifie si AutoCAD est démarré
      Process[] processes = Process.GetProcessesByName("ACAD");
      if (processes != null && processes.Length != 0)
      {
        throw new LanlaVanSetupException("Fermez AutoCAD avant de relancer l'installation");
      }
      // Verifie la présence du ficher d'activation
      RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
      string licPath = String.Format(@"{0}\LanlaVan\License.xml", regKey.GetValue("Common AppData"));
      if (!File.Exists(licPath))
      {
        throw new LanlaVanSetupException("Activez le produit avant de relancer l'installation");
      }
      // Vérifie le bon code d'activation
      var codes = XElement.Load(licPath)?.Element("Archi")?.Element("Codes");
      // A missing element or attribute leaves the code null, which Control rejects, so a malformed
      // file gives the same message as a wrong code.
      string actCode = codes?.Attribute("Activation")?.Value;
      string reqCode = codes?.Attribute("Request")?.Value;

      if (!Control(reqCode, actCode))
      {
        throw new LanlaVanSetupException("Activez le produit avant de relancer l'installation");
      }

    }

    //-------------------------------------------------------------------------

    /// <summary>
    /// Gestion de l'événement Uninstall
    /// </summary>
    /// <param name="savedState">Dictionnaire à IDictionary</param>
    public override void Uninstall(IDictionary savedState)
    {
      base.Uninstall(savedState);

      // Verifie si AutoCAD est démarré
      Process[] processes = Process.GetProcessesByName("ACAD");
      if (processes != null && processes.Length != 0)
      {
        throw new LanlaVanSetupException("Fermez AutoCAD avant de relancer l'installation");
      }
    }

    //-------------------------------------------------------------------------

    /// <summary>
    /// Contrôle du code d'activation
    /// </summary>
    /// <param name="reqCode">Code de requete</param>
    /// <param name="actCode">Code d'activation</param>
    /// <returns>true si le code d'activation correspond au numéro de série et au code de requete</returns>
    private static bool Control(string reqCode, string actCode)
    {
      if (!IsValidCode(reqCode)) {
        return false;
      }

      string serial = GetSerial();
      if (!IsValidCode(serial)) {
        return false;
      }

      // The input is the constant, then the serial, then the request code. Changing this order or
      // the constant changes every expected activation code.
      string hash = GetHash("ACTIVATION_SALT_PLACEHOLDER" + serial + reqCode);

      return actCode == hash;

    }

    //-------------------------------------------------------------------------

    /// <summary>
    /// Interroge le disque système pour trouver le numéro de série
    /// </summary>
    /// <returns>le numéro de série</returns>
    private static string GetSerial()
    {
      string serial = string.Empty;
      // numéro de série d'un disque interne
      string systemDisk = Environment.SystemDirectory.Substring(0, 1);
      ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
      foreach (var drive in objectSearcher.Get())
      {
        foreach (ManagementObject part in ((ManagementObject)drive).GetRelated("Win32_DiskPartition"))
        {
          foreach (ManagementObject disk in ((ManagementObject)part).GetRelated("Win32_LogicalDisk"))
          {
            if (disk["Name"].ToString() == systemDisk + ":")
            {

              foreach (char c in disk["VolumeSerialNumber"].ToString().ToCharArray())
              {
                // Each character's code is multiplied by 15 and written in hex without padding, so
                // '1' (49) becomes 735 and gives "2DF". Digits and A to F each give three hex
                // digits, so an eight-character serial yields 24 digits.
                serial += string.Format("{0:X}", ((int)c) * 15);
              }

              // The result is forced to exactly 16 characters. Shorter strings are right-padded
              // with '0' and longer ones are cut, so a matched disk always yields a code that
              // passes IsValidCode.
              int nbeff = serial.Length;
              if (nbeff < 16)
                for(int i = 0; i < 16 - nbeff; i++)
                  serial += "0";
              else
                serial = serial.Substring(0, 16);

              return serial;
            }
          }
        }
      }
      // Returned when no logical disk on any drive matches the system letter.
      return "48B0EFAD4EE5B3AF";
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// Contrôle la validité d'un code
    /// </summary>
    /// <param name="s">code à contrôler</param>
    /// <returns>true si le code n'est pas vide,    
    /// fait 16 caractères et contient des hexadécimaux</returns>
    private static bool IsValidCode(string s)
    {
      long number;
      // HexNumber accepts a full 16 hex digits, including values above Int64.MaxValue, which parse
      // as negative.
      return s != null && s.Length == 16 && Int64.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out number);
    }

    //-------------------------------------------------------------------------

    /// <summary>
    /// Hash SHA256
    /// </summary>
    private static string GetHash(string input)
    {
      using (SHA256 sha = SHA256.Create())
      {
        byte[] data = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
        StringBuilder sBuilder = new StringBuilder();
        for (int i = 0; i < data.Length; i++)
        {
          sBuilder.Append(data[i].ToString("X2"));
        }
        // Keeps the first 8 bytes of the digest as 16 uppercase hex digits. The comparison in
        // Control is case-sensitive, so the stored activation code must be uppercase.
        return sBuilder.ToString().Substring(0, 16);
      }
      
    }
  }
}
