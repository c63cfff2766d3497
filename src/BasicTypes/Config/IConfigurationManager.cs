/*
 * Central access to configuration. Generic methods return the file, the current or previous
 * config, the modified flag, or remove the file for a given IConfig type. Non-generic methods work
 * with Hashtable maps for updates, server updates and the map to send. ConfigRefreshed signals a
 * refresh, and a settable send flag and a last modified time sit beside these.
 */
using System;
using System.Collections;

namespace DotNetAgent.BasicTypes.Config
{
  public interface IConfigurationManager
  {
    void RefreshConfiguration();

    void StopListening();

    String GetConfigFile<T>() where T : class, IConfig;

    T GetCurrentConfig<T>() where T : class, IConfig;
        
    T GetPrevConfig<T>() where T : class, IConfig;

    bool GetIsConfigModified<T>() where T : class, IConfig;

    event EventHandler<EventArgs> ConfigRefreshed;

    void UpdateConfiguration(Hashtable configMap);

    Hashtable GetConfigMap();


    Hashtable GetHiddenConfigMap();

    Hashtable GetConfigMapToSend();

    bool GetIsConfigModified();

    void UpdateConfigFromServer(Hashtable configMap);

    void SetCanSendConfig(bool canSendConfig);

    bool GetCanSendConfig();
        
    long GetLastModifiedTime ();

    void RemoveConfigFile<T>() where T : class, IConfig;

  }
}
