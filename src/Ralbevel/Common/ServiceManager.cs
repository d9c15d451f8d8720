using System.Diagnostics;

namespace Ralbevel.Common
{
  /// <summary>
  /// ServiceManager asks the licence server for the services of the product
  /// </summary>
  internal class ServiceManager
  {
    /// <summary>
    /// Gemeinsame Instanz
    /// </summary>
    public static readonly ServiceManager Instance = new ServiceManager();

    private RegSys regSys;

    private ServiceManager()
    {
    }

    /// <summary>
    /// Verbindet mit dem Lizenzserver
    /// </summary>
    /// <param name="freeDemoDays">
    /// Tage der freien Demo
    /// </param>
    /// <param name="registeredDemoDays">
    /// Tage der registrierten Demo
    /// </param>
    public void Init(int freeDemoDays, int registeredDemoDays)
    {
      this.regSys = new RegSys(freeDemoDays, registeredDemoDays);
    }

    /// <summary>
    /// Opens the upgrade address that the licence server names in the browser, once per address.
    /// </summary>
    public void CheckForUpgrade()
    {
      var url = this.regSys.UpgradeNotifierUrl;
      if (string.IsNullOrEmpty(url) || AppHelper.Instance.ExistsInRegistyMultiString("Services", "UpgradeNotifier", url))
      {
        return;
      }

      try
      {
        Process.Start(url);
      }
      catch
      {
      }

      AppHelper.Instance.AddRegistyMultiString("Services", "UpgradeNotifier", url);
    }
  }
}
