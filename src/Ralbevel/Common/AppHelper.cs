using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;

namespace Ralbevel.Common
{
  /// <summary>
  /// AppHelper Helper class to access additional settings
  /// </summary>
  internal class AppHelper
  {
    /// <summary>
    /// Gemeinsame Instanz
    /// </summary>
    public static readonly AppHelper Instance = new AppHelper();

    private string company;

    private string title;

    private string productID;

    private string registryPath;

    private string installerVersion;

    private RegistryKey currentUserRegistryKey;

    /// <summary>
    /// Initializes a new instance of the <see cref="AppHelper"/> class.
    /// </summary>
    private AppHelper()
    {
      // Company, title and product ID stay null when the matching assembly attribute is missing.
      var assemblyCompany =
          Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute)) as
          AssemblyCompanyAttribute;
      if (assemblyCompany != null)
      {
        this.company = assemblyCompany.Company;
      }

      var assemblyTitle =
          Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
      if (assemblyTitle != null)
      {
        this.title = assemblyTitle.Title;
      }

      var assemblyDescription =
          Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute)) as
          AssemblyDescriptionAttribute;
      if (assemblyDescription != null)
      {
        this.productID = assemblyDescription.Description;
      }

      // Lese Version des Installers aus XML-Datei
      const string FileName = "install.xml";
      // install.xml is looked for in the application base directory. If the file is absent or
      // unreadable, installerVersion stays null.
      var fileFullName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
      if (File.Exists(fileFullName))
      {
        try
        {
          var doc = new XmlDocument();
          // With no resolver, loading does not fetch external DTDs or entities referenced by the
          // file.
          doc.XmlResolver = null;
          doc.Load(fileFullName);
          var docEle = doc.DocumentElement;
          if (docEle != null)
          {
            try
            {
              // If /InstallData/Version has no Value attribute, SelectSingleNode returns null and
              // .Value throws. That exception is swallowed here and installerVersion stays null.
              this.installerVersion = docEle.SelectSingleNode("/InstallData/Version/@Value").Value;
            }
            catch (Exception)
            {
            }
          }
        }
        catch (Exception)
        {
        }
      }

      // With company "A" and title "B" this gives "Software\A\B" under HKEY_CURRENT_USER.
      this.registryPath = string.Format("Software\\{0}\\{1}", this.company, this.title);
      // The key is opened writable but not created. If it does not exist, the field is null.
      this.currentUserRegistryKey = Registry.CurrentUser.OpenSubKey(this.registryPath, true);
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="AppHelper"/> class.
    /// </summary>
    ~AppHelper()
    {
      // The per-user key stays open for the lifetime of the shared instance and is closed only
      // here.
      if (this.currentUserRegistryKey != null)
      {
        this.currentUserRegistryKey.Close();
      }
    }

    #region Special Folder Eigenschaften

    /// <summary>
    /// Ordner für Benutzeranwendungsdaten
    /// </summary>
    /// <param name="subfolder">
    /// Unterordner
    /// </param>
    /// <param name="create">
    /// Flag, ob der Ordner angelegt werden soll
    /// </param>
    /// <returns>
    /// Pfad zum Ordner
    /// </returns>
    public string GetUserProgramDataFolder(string subfolder = null, bool create = false)
    {
      // Example: subfolder "Cache" gives "<roaming AppData>\<company>\<title>\Cache".
      return GetFolderPath(Environment.SpecialFolder.ApplicationData, subfolder, create);
    }

    /// <summary>
    /// Ordner für gemeinsame Anwendungsdaten
    /// </summary>
    /// <param name="subfolder">
    /// Unterordner
    /// </param>
    /// <param name="create">
    /// Flag, ob der Ordner angelegt werden soll
    /// </param>
    /// <returns>
    /// Pfad zum Ordner
    /// </returns>
    public string GetCommonProgramDataFolder(string subfolder = null, bool create = false)
    {
      // This is the all-users data folder, laid out the same way as the per-user folder.
      return GetFolderPath(Environment.SpecialFolder.CommonApplicationData, subfolder, create);
    }

    /// <summary>
    /// Ordner
    /// </summary>
    /// <param name="folder">
    /// The folder.
    /// </param>
    /// <param name="subfolder">
    /// Unterordner
    /// </param>
    /// <param name="create">
    /// Flag, ob der Ordner angelegt werden soll
    /// </param>
    /// <returns>
    /// Pfad zum Ordner
    /// </returns>
    private string GetFolderPath(Environment.SpecialFolder folder, string subfolder = null, bool create = false)
    {
      var dir = Path.Combine(Environment.GetFolderPath(folder), this.company);
      dir = Path.Combine(dir, this.title);
      // A null or empty subfolder returns the <company>\<title> folder itself.
      if (!string.IsNullOrEmpty(subfolder))
      {
        dir = Path.Combine(dir, subfolder);
      }

      // Without create, the returned path may not exist. CreateDirectory also creates any missing
      // parent folders.
      if (create && !Directory.Exists(dir))
      {
        Directory.CreateDirectory(dir);
      }

      return dir;
    }

    #endregion Special Folder Eigenschaften

    #region Windows Registry Eigenschaften

    /// <summary>
    /// Liest einen beliebigen Registrierungswert aus.
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="registryValueKind">
    /// Typ
    /// </param>
    /// <param name="defaultValue">
    /// Defaultwert
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    private object GetRegistyValue(string section, string key, RegistryValueKind registryValueKind, object defaultValue = null)
    {
      // Any failure yields defaultValue. This covers a missing key, a missing value (GetValueKind
      // throws) and denied access.
      try
      {
        // A null section reads straight from the per-user key, which stays open. Otherwise the
        // section below it is opened, created if missing, and closed after the read.
        var currentUserKey = section == null ? this.currentUserRegistryKey : this.currentUserRegistryKey.CreateSubKey(section);
        using (section == null ? null : currentUserKey)
        {
          // The value is returned only when its stored kind matches. For example, a DWord stored
          // under a name read as String gives the default.
          if (currentUserKey.GetValueKind(key) == registryValueKind)
          {
            return currentUserKey.GetValue(key, defaultValue);
          }
        }
      }
      catch (Exception)
      {
      }

      return defaultValue;
    }

    /// <summary>
    /// Schreibt einen beliebigen Registrierungswert.
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="registryValueKind">
    /// Typ
    /// </param>
    /// <param name="value">
    /// The value.
    /// </param>
    private void SetRegistyValue(string section, string key, RegistryValueKind registryValueKind, object value)
    {
      // Write failures are swallowed, so the caller cannot tell whether the value was stored.
      try
      {
        var currentUserKey = section == null ? this.currentUserRegistryKey : this.currentUserRegistryKey.CreateSubKey(section);
        using (section == null ? null : currentUserKey)
        {
          currentUserKey.SetValue(key, value, registryValueKind);
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Liest eine mehrzeilige Zeichenkette aus
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="defaultValue">
    /// Defaultwert
    /// </param>
    /// <returns>
    /// The <see cref="string[]"/>.
    /// </returns>
    public string[] GetRegistyMultiString(string section, string key, string defaultValue = null)
    {
      // The fallback is a string, not a string[], so this returns null whenever the value is
      // missing or of another kind.
      return this.GetRegistyValue(section, key, RegistryValueKind.MultiString, defaultValue) as string[];
    }

    /// <summary>
    /// Prüft, ob ein Wert in einem mehrzeiligen Wert enthalten ist.
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <returns>
    /// The <see cref="bool"/>.
    /// </returns>
    public bool ExistsInRegistyMultiString(string section, string key, string value)
    {
      var rawValue = this.GetRegistyMultiString(section, key, null);
      if (rawValue == null)
      {
        return false;
      }

      // ReSharper disable once CoVariantArrayConversion
      Array.Sort(rawValue);
      var index = Array.BinarySearch(rawValue, value);
      if (index >= 0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    ///  Hängt einen Wert an einem mehrzeiligen Zeichenkette an
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="value">
    /// Wert, der hinzugefügt werden soll
    /// </param>
    public void AddRegistyMultiString(string section, string key, string value)
    {
      var rawValue = this.GetRegistyMultiString(section, key);
      if (rawValue != null)
      {
        // The existing entries are sorted first and the new one is appended. Example: {"b","a"}
        // plus "0" is stored as {"a","b","0"}.
        Array.Sort(rawValue);
        // A value already present leaves the registry untouched, so entries stay unique.
        if (Array.BinarySearch(rawValue, value) >= 0)
        {
          return;
        }

        Array.Resize(ref rawValue, rawValue.Length + 1);
        rawValue[rawValue.Length - 1] = value;
      }
      else
      {
        // The first entry creates a one-element MultiString value.
        rawValue = new string[1];
        rawValue[0] = value;
      }

      this.SetRegistyValue(section, key, RegistryValueKind.MultiString, rawValue);
    }

    /// <summary>
    /// Zeichenkette aus der Registrierungsdatenbank lesen (Zeichenkette).
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="defaultValue">
    /// Defaultwert
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    public string GetRegistyString(string section, string key, string defaultValue = null)
    {
      return this.GetRegistyValue(section, key, RegistryValueKind.String, defaultValue) as string;
    }

    /// <summary>
    /// Zeichenkette in die Registrierungsdatenbank schreiben (Zeichenkette).
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="value">
    /// Wert der geschrieben werden soll
    /// </param>
    public void SetRegistyString(string section, string key, string value)
    {
      this.SetRegistyValue(section, key, RegistryValueKind.String, value);
    }

    /// <summary>
    /// Integer aus der Registrierungsdatenbank lesen (Integer).
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="defaultValue">
    /// Defaultwert
    /// </param>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public int GetRegistyInt(string section, string key, int defaultValue = 0)
    {
      // Any stored kind other than DWord, or a missing value, returns defaultValue.
      return (int)this.GetRegistyValue(section, key, RegistryValueKind.DWord, defaultValue);
    }

    /// <summary>
    /// Integer in die Registrierungsdatenbank schreiben (Integer).
    /// </summary>
    /// <param name="section">
    /// Abschnitt
    /// </param>
    /// <param name="key">
    /// Schlüssel
    /// </param>
    /// <param name="value">
    /// Wert der geschrieben werden soll
    /// </param>
    public void SetRegistyInt(string section, string key, int value)
    {
      this.SetRegistyValue(section, key, RegistryValueKind.DWord, value);
    }

    #endregion Windows Registry Eigenschaften
  }
}
