/*
 * Keeps one configuration handler per config interface type in a dictionary keyed by Type, and
 * Initialize registers six of them from a directory and two fixed agent paths. Each accessor looks
 * up the handler for T, casts it back to IConfigurationHandler<T>, and returns its value or a
 * default (null, long.MinValue, false or String.Empty), logging exceptions instead of throwing.
 * Bulk calls (refresh, stop, update, multiplier) walk every stored handler and dispatch to those
 * that implement IConfigurationListener or IConfigUpdate. The map builders merge server, agent and
 * hidden maps of several types into one Hashtable, where later sources overwrite earlier keys.
 * Server updates are applied to the handlers and then written back to the application config file.
 * An optional debug-mode deadline is kept here, and RefreshConfiguration turns debug mode off in
 * the file once that deadline passes.
 */
namespace DotNetAgent.Config
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  using WelreRel.DotNetAgent.Logging;
  using global::DotNetAgent.BasicTypes.Config;
  using System.Collections.Concurrent;
  using global::DotNetAgent.Util;

  public class ConfigurationManager : IConfigurationManager
  {
    /// <summary>
    /// Raised with EventArgs.Empty after every handler has refreshed and before the debug-mode
    /// check. It is not raised if any listener's refresh throws, because control jumps straight to
    /// the catch.
    /// </summary>
    public event EventHandler<EventArgs> ConfigRefreshed;

    /// <summary>
    /// Hours taken from the application config's DebugModeInterval when the debug timer starts. It
    /// is zeroed by ResetDebugModeInterval and used only to compute the deadline and for logging.
    /// </summary>
    private long debugModeInterval = 0;

    /// <summary>
    /// UTC moment after which debug mode is switched off. DateTime.MinValue means no timer is
    /// running, and CheckDebugModeTimer treats that value as the signal to start one.
    /// </summary>
    private DateTime nextDebugModeClearInterval = DateTime.MinValue;

    /// <summary>
    /// Values are stored as object because each handler has a different generic type. Readers cast
    /// them back to IConfigurationHandler&lt;T&gt;, or test them for IConfigurationListener or
    /// IConfigUpdate.
    /// </summary>
    private Dictionary<Type, object> configHandlerList = null;

    /// <summary>
    /// Leaves the map empty, so every getter returns its default until Initialize registers
    /// handlers.
    /// </summary>
    public ConfigurationManager()
    {
      this.configHandlerList = new Dictionary<Type, object>();
    }

    /// <summary>
    /// Chains to this() so the dictionary exists before Initialize adds handlers to it.
    /// </summary>
    public ConfigurationManager(string configDir) : this()
    {
      this.Initialize(configDir);
    }

    /// <summary>
    /// Drops only the handler registered under typeof(T) and leaves the file on disk in place
    /// (RemoveConfigFile deletes files). After removal, every getter for T returns its default.
    /// </summary>
    public void RemoveConfig<T>(string configFile) where T : class, IConfig
    {
      try
      {
        if (this.configHandlerList.ContainsKey(typeof(T)))
        {
          this.configHandlerList.Remove(typeof(T));
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception removing from ConfigurationManager for type {1} : {0} ", e.Message, typeof(T));
      }
    }

    /// <summary>
    /// Returns null in three cases: when T is not registered, when the stored handler is not an
    /// IConfigurationHandler&lt;T&gt;, or when the lookup throws. Several callers dereference the
    /// result directly, so an unregistered type shows up there as a NullReferenceException that
    /// those callers catch.
    /// </summary>
    public T GetCurrentConfig<T>() where T : class, IConfig
    {
      object configHandler = null;
      T config = null;
      try
      {
        this.configHandlerList.TryGetValue(typeof(T), out configHandler);
        if (configHandler != null)
        {
          // The handler is stored as object, so an `as` cast yields null on a type mismatch
          // instead of throwing.
          IConfigurationHandler<T> _configHandler = configHandler as IConfigurationHandler<T>;
          if (_configHandler != null) config = _configHandler.CurrentConfig;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetCurrentConfig : {0} ", e.Message);
      }
      return config;
    }

    /// <summary>
    /// Takes the later of the application and agent config times. An unregistered type contributes
    /// long.MinValue, so Max picks the other one. For example, application 1000 with agent missing
    /// gives 1000, and both missing gives long.MinValue.
    /// </summary>
    public long GetLastModifiedTime()
    {
      return Math.Max(GetLastModifiedTime<IAPMApplicationConfig>(), GetLastModifiedTime<IAgentConfig>());
    }

    private long GetLastModifiedTime<T>() where T : class, IConfig
    {
      object configHandler = null;
      // long.MinValue is the sentinel, so any real time wins in the Math.Max of
      // GetLastModifiedTime().
      long lastModifiedTime = long.MinValue;
      try
      {
        this.configHandlerList.TryGetValue(typeof(T), out configHandler);
        if (configHandler != null)
        {
          IConfigurationHandler<T> _configHandler = configHandler as IConfigurationHandler<T>;
          if (_configHandler != null) lastModifiedTime = _configHandler.LastModifiedTime;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetLastModifiedTime : {0} ", e.Message);
      }
      return lastModifiedTime;
    }

    /// <summary>
    /// Yields false when T is unregistered, its handler has another type, or the lookup throws.
    /// </summary>
    private bool GetCanSendConfig<T>() where T : class, IConfig
    {
      object configHandler = null;
      bool canSendConfig = false;
      try
      {
        this.configHandlerList.TryGetValue(typeof(T), out configHandler);
        if (configHandler != null)
        {
          IConfigurationHandler<T> _configHandler = configHandler as IConfigurationHandler<T>;
          if (_configHandler != null) canSendConfig = _configHandler.CanSendConfig;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetCanSendConfig : {0} ", e.Message);
      }
      return canSendConfig;
    }

    /// <summary>
    /// Silently does nothing when no handler is registered for T.
    /// </summary>
    private void SetCanSendConfig<T>(bool canSendConfig) where T : class, IConfig
    {
      object configHandler = null;
      try
      {
        this.configHandlerList.TryGetValue(typeof(T), out configHandler);
        if (configHandler != null)
        {
          IConfigurationHandler<T> _configHandler = configHandler as IConfigurationHandler<T>;
          if (_configHandler != null) _configHandler.CanSendConfig = canSendConfig;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.SetCanSendConfig : {0} ", e.Message);
      }
    }

    /// <summary>
    /// This public wrapper only ever touches the application config's flag. The other handlers'
    /// flags are left unchanged.
    /// </summary>
    public void SetCanSendConfig(bool canSendConfig)
    {
      SetCanSendConfig<IAPMApplicationConfig>(canSendConfig);
    }

    /// <summary>
    /// Reads only the application config's flag, and returns false if that handler is absent.
    /// </summary>
    public bool GetCanSendConfig()
    {
      return GetCanSendConfig<IAPMApplicationConfig>();
    }

    /// <summary>
    /// Reports the handler's IsConfigurationModified flag. Returns false for an unregistered T, so
    /// callers cannot tell "unchanged" from "not registered".
    /// </summary>
    public bool GetIsConfigModified<T>() where T : class, IConfig
    {
      object configHandler = null;
      bool isModified = false;
      try
      {
        this.configHandlerList.TryGetValue(typeof(T), out configHandler);
        if (configHandler != null)
        {
          IConfigurationHandler<T> _configHandler = configHandler as IConfigurationHandler<T>;
          if (_configHandler != null) isModified = _configHandler.IsConfigurationModified;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetIsConfigModified : {0} ", e.Message);
      }
      return isModified;
    }

    /// <summary>
    /// Fixed to the application config. The result matches
    /// GetIsConfigModified&lt;IAPMApplicationConfig&gt;().
    /// </summary>
    public bool GetIsConfigModified()
    {
      bool isModified = false;
      try
      {
        object configHandler = null;
        this.configHandlerList.TryGetValue(typeof(IAPMApplicationConfig), out configHandler);
        if (configHandler != null)
        {
          IConfigurationHandler<IAPMApplicationConfig> _configHandler = configHandler as IConfigurationHandler<IAPMApplicationConfig>;
          if (_configHandler != null) isModified = _configHandler.IsConfigurationModified;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetIsConfigModified : {0} ", e.Message);
      }
      return isModified;
    }

    /// <summary>
    /// Returns the handler's PrevConfig, or null on the same conditions as GetCurrentConfig.
    /// </summary>
    public T GetPrevConfig<T>() where T : class, IConfig
    {
      object configHandler = null;
      T config = null;
      try
      {
        this.configHandlerList.TryGetValue(typeof(T), out configHandler);
        if (configHandler != null)
        {
          IConfigurationHandler<T> _configHandler = configHandler as IConfigurationHandler<T>;
          if (_configHandler != null) config = _configHandler.PrevConfig;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetPrevConfig : {0} ", e.Message);
      }
      return config;
    }

    /// <summary>
    /// Returns String.Empty when T is not registered. File.Exists("") is false, so the file-writing
    /// callers then skip their work.
    /// </summary>
    public string GetConfigFile<T>() where T : class, IConfig
    {
      object configHandler = null;
      string file = String.Empty;
      try
      {
        this.configHandlerList.TryGetValue(typeof(T), out configHandler);
        if (configHandler != null)
        {
          IConfigurationHandler<T> _configHandler = configHandler as IConfigurationHandler<T>;
          if (_configHandler != null) file = _configHandler.ConfigurationFile;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetConfigFile : {0} ", e.Message);
      }
      return file;
    }

    /// <summary>
    /// Handlers refresh first so that event subscribers and the debug-mode check see the new
    /// values. A throw from any listener stops the remaining listeners and also skips both the
    /// event and the debug check.
    /// </summary>
    public void RefreshConfiguration()
    {
      try
      {
        // The loop body only reads the dictionary. Adding or removing entries during this foreach
        // would throw InvalidOperationException.
        foreach (Type theKey in this.configHandlerList.Keys)
        {
          object entry = this.configHandlerList[theKey];
          if (entry != null)
          {
            IConfigurationListener listener = entry as IConfigurationListener;
            if (listener != null) listener.RefreshConfiguration();
          }
        }
        // Copying the delegate to a local before the null check keeps the invocation from hitting
        // null if the last subscriber detaches in between.
        EventHandler<EventArgs> handler = ConfigRefreshed;
        if (handler != null) { handler(this, EventArgs.Empty); }
        CheckDebugModeTimer();
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.RefreshConfiguration : {0} ", e.Message);
      }
    }

    /// <summary>
    /// There is no try/catch here, so an exception from one listener reaches the caller and the
    /// later listeners are not stopped.
    /// </summary>
    public void StopListening()
    {
      foreach (Type theKey in this.configHandlerList.Keys)
      {
        object entry = this.configHandlerList[theKey];
        if (entry != null)
        {
          IConfigurationListener listener = entry as IConfigurationListener;
          if (listener != null) listener.StopListening();
        }
      }
    }

    /// <summary>
    /// Hands the same Hashtable to each handler that implements IConfigUpdate, in dictionary
    /// enumeration order. What each handler takes from the map is up to that handler.
    /// </summary>
    public void UpdateConfiguration(Hashtable configMap)
    {
      try
      {
        foreach (Type theKey in this.configHandlerList.Keys)
        {
          object entry = this.configHandlerList[theKey];
          if (entry != null)
          {
            IConfigUpdate updater = entry as IConfigUpdate;
            if (updater != null) updater.UpdateConfiguration(configMap);
          }
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.UpdateConfiguration : {0} ", e.Message);
      }
    }

    /// <summary>
    /// Same dispatch as UpdateConfiguration, but forwards the map to each handler's
    /// UpdateMultiplier.
    /// </summary>
    public void UpdateMultiplier(Hashtable multiplierMap)
    {
      try
      {
        foreach (Type theKey in this.configHandlerList.Keys)
        {
          object entry = this.configHandlerList[theKey];
          if (entry != null)
          {
            IConfigUpdate updater = entry as IConfigUpdate;
            if (updater != null) updater.UpdateMultiplier(multiplierMap);
          }
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.UpdateConfiguration : {0} ", e.Message);
      }
    }

    /// <summary>
    /// Merge order is agent, application, merge patterns, drop patterns, background transaction,
    /// then updater, and within each type server, then agent, then hidden. Later writes win: key
    /// "x" = 1 in the agent server map and "x" = 2 in the application hidden map gives 2. If any of
    /// these types is unregistered, the NullReferenceException ends the merge and only the entries
    /// copied so far are returned.
    /// </summary>
    public Hashtable GetConfigMap()
    {
      Hashtable configMap = new Hashtable();
      try
      {
        // Each GetCurrentConfig call repeats the dictionary lookup. The null test guards only the
        // inner map, not the config object itself.
        if (this.GetCurrentConfig<IAgentConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAgentConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IAgentConfig>().AgentConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAgentConfig>().AgentConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IAgentConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAgentConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IAPMApplicationConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAPMApplicationConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IAPMApplicationConfig>().AgentConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAPMApplicationConfig>().AgentConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IAPMApplicationConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAPMApplicationConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ITransactionRewriterConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ITransactionRewriterConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ITransactionRewriterConfig>().AgentConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ITransactionRewriterConfig>().AgentConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ITransactionRewriterConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ITransactionRewriterConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ISequenceDropperConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ISequenceDropperConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ISequenceDropperConfig>().AgentConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ISequenceDropperConfig>().AgentConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ISequenceDropperConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ISequenceDropperConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IBackgroundTransactionConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IBackgroundTransactionConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IBackgroundTransactionConfig>().AgentConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IBackgroundTransactionConfig>().AgentConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IBackgroundTransactionConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IBackgroundTransactionConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IUpdaterConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IUpdaterConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IUpdaterConfig>().AgentConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IUpdaterConfig>().AgentConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IUpdaterConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IUpdaterConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetConfigMap : {0} ", e.Message);
      }
      return configMap;
    }

    /// <summary>
    /// Collects hidden maps from only four types: application, merge patterns, drop patterns and
    /// background transaction. Agent and updater hidden maps are left out. Later types overwrite
    /// earlier keys, and a missing type ends the merge with a partial result.
    /// </summary>
    public Hashtable GetHiddenConfigMap()
    {
      Hashtable configMap = new Hashtable();
      try
      {
        if (this.GetCurrentConfig<IAPMApplicationConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAPMApplicationConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ITransactionRewriterConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ITransactionRewriterConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ISequenceDropperConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ISequenceDropperConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IBackgroundTransactionConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IBackgroundTransactionConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetHiddenConfigMap : {0} ", e.Message);
      }
      return configMap;
    }

    /// <summary>
    /// Starts from the updater's CustomAgentConfigMap, then layers the server and hidden maps
    /// (never the agent maps) of the application, merge patterns, drop patterns, background
    /// transaction and updater configs. Because the custom map goes first, a server or hidden key
    /// of the same name replaces the custom value. For example, custom "k" = a and application
    /// server "k" = b sends b.
    /// </summary>
    public Hashtable GetConfigMapToSend()
    {
      Hashtable configMap = new Hashtable();
      try
      {
        if (this.GetCurrentConfig<IUpdaterConfig>().CustomAgentConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IUpdaterConfig>().CustomAgentConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IAPMApplicationConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAPMApplicationConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IAPMApplicationConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IAPMApplicationConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ITransactionRewriterConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ITransactionRewriterConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ITransactionRewriterConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ITransactionRewriterConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ISequenceDropperConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ISequenceDropperConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<ISequenceDropperConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<ISequenceDropperConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IBackgroundTransactionConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IBackgroundTransactionConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IBackgroundTransactionConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IBackgroundTransactionConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IUpdaterConfig>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IUpdaterConfig>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<IUpdaterConfig>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<IUpdaterConfig>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetAgentSpecificConfigMap : {0} ", e.Message);
      }
      return configMap;
    }

    /// <summary>
    /// A null map is ignored. Handlers receive the map first, and only then is the application file
    /// rewritten from that handler's current maps, so the write reflects whatever the update
    /// changed. Only the application config file is written here.
    /// </summary>
    public void UpdateConfigFromServer(Hashtable configMap)
    {
      try
      {
        if (configMap != null)
        {
          UpdateConfiguration(configMap);
          UpdateConfigurationFile<IAPMApplicationConfig>();
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception while updating configuration. {0}", e.Message);
        AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace);
      }
    }

    /// <summary>
    /// Deletes the registered path, then a file of the same name in the agent directory, and each
    /// delete is skipped when its file is absent. With an unregistered T, the name is empty and the
    /// combined path is the directory itself, for which File.Exists returns false. The handler
    /// itself stays registered.
    /// </summary>
    public void RemoveConfigFile<T>() where T : class, IConfig
    {
      try
      {
        string configFile = GetConfigFile<T>();
        if (File.Exists(configFile)) File.Delete(configFile);

        string configFileName = Path.GetFileName(configFile);
        configFile = Path.Combine(AgentUtility.GetDotNetAgentPath(), configFileName);
        if (File.Exists(configFile)) File.Delete(configFile);
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at Deleting config file. {0}", e.Message);
      }
    }

    /// <summary>
    /// A null or empty directory falls back to the agent path, and a file path is reduced to its
    /// parent directory. The agent and updater configs always come from their own fixed paths,
    /// whatever configDir is given.
    /// </summary>
    protected void Initialize(string configDir)
    {
      if (string.IsNullOrEmpty(configDir)) configDir = AgentUtility.GetDotNetAgentPath();
      try
      {
        // File.GetAttributes throws when the path does not exist. The catch then logs it, no
        // handlers are registered and the debug timer is not started.
        var attr = File.GetAttributes(configDir);
        if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
        {
          configDir = Path.GetDirectoryName(configDir);
        }

        // AddConfig keeps the first handler registered for each type, so a second Initialize adds
        // nothing new but still reruns StartDebugModeTimer.
        AddConfig<IAgentConfig>(AgentUtility.GetAPMInsightConfigPath());
        AddConfig<IAPMApplicationConfig>(Path.Combine(configDir, "apmapplication.conf"));
        AddConfig<ITransactionRewriterConfig>(Path.Combine(configDir, "transaction_merge_patterns.conf"));
        AddConfig<ISequenceDropperConfig>(Path.Combine(configDir, "transaction_drop_patterns.conf"));
        AddConfig<IBackgroundTransactionConfig>(Path.Combine(configDir, "background_transaction.conf"));
        AddConfig<IUpdaterConfig>(AgentUtility.GetUpdateConfigPath());

        // The application handler must already be registered before this call, since
        // StartDebugModeTimer reads its config. A null config there throws into this method's
        // catch.
        StartDebugModeTimer();
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception adding to ConfigurationManager for folder {1} : {0} ", e.Message, configDir);
      }
    }

    /// <summary>
    /// Sets the deadline debugModeInterval hours after the current UTC time. For example, an
    /// interval of 2 at 10:00 UTC gives 12:00 UTC. An interval of 0 sets the deadline at the
    /// current time, and a negative interval sets it in the past, so in both cases it is already
    /// due at a later check.
    /// </summary>
    private void StartDebugModeTimer()
    {
      if (GetCurrentConfig<IAPMApplicationConfig>().DebugModeEnabled)
      {
        AgentLogger.Instance.Log.Debug("Starting debug mode..");
        this.debugModeInterval = GetCurrentConfig<IAPMApplicationConfig>().DebugModeInterval;
        this.nextDebugModeClearInterval = DateTime.UtcNow.AddHours(this.debugModeInterval);
        AgentLogger.Instance.Log.DebugFormat("Debug mode will be disabled in {0} hour(s)", this.debugModeInterval);
      }
    }

    /// <summary>
    /// Runs on every RefreshConfiguration. While debug mode is enabled, it starts a timer if none
    /// is running and then checks whether the deadline has passed. When debug mode is disabled, the
    /// timer is cleared, so re-enabling it later gets a fresh deadline.
    /// </summary>
    private void CheckDebugModeTimer()
    {
      if (GetCurrentConfig<IAPMApplicationConfig>().DebugModeEnabled)
      {
        if (nextDebugModeClearInterval == DateTime.MinValue)
        {
          StartDebugModeTimer();
        }
        // This also runs right after a timer was started in the same call, so an already-past
        // deadline (zero or negative interval) can be acted on immediately.
        if (nextDebugModeClearInterval < DateTime.UtcNow)
        {
          ResetDebugModeConfig();
        }
      }
      else
      {
        ResetDebugModeInterval();
      }
    }

    /// <summary>
    /// Puts both fields back to the "no timer" state that CheckDebugModeTimer tests for.
    /// </summary>
    private void ResetDebugModeInterval()
    {
      this.debugModeInterval = 0;
      this.nextDebugModeClearInterval = DateTime.MinValue;
    }

    /// <summary>
    /// Writes only debug.mode.enabled=false into the application file and clears the timer, without
    /// changing the in-memory config. If the handler still reports debug mode as enabled at the
    /// next check, a new deadline is started. When the file does not exist, the expired deadline is
    /// kept and each refresh retries.
    /// </summary>
    private void ResetDebugModeConfig()
    {
      try
      {
        string configFile = GetConfigFile<IAPMApplicationConfig>();
        if (File.Exists(configFile))
        {
          var configMap = new Dictionary<string, object>()
          {
            {"debug.mode.enabled", false }
          };
          UpdateConfigFile(configFile, configMap);
          ResetDebugModeInterval();
          AgentLogger.Instance.Log.Debug("Disabling debug mode..");
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception while Resetting debug mode config. {0}", e.Message);
        AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace);
      }
    }

    /// <summary>
    /// The first registration for a type wins. If the ConfigurationHandler constructor throws, the
    /// error is logged and the type stays unregistered, so its getters return defaults.
    /// </summary>
    private void AddConfig<T>(string configFile) where T : class, IConfig
    {
      try
      {
        if (!this.configHandlerList.ContainsKey(typeof(T)))
        {
          IConfigurationHandler<T> configHandler = new ConfigurationHandler<T>(configFile);
          this.configHandlerList[typeof(T)] = configHandler;
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception adding to ConfigurationManager for type {1} : {0} ", e.Message, typeof(T));
      }
    }

    /// <summary>
    /// Merges T's server, agent and hidden maps (hidden values win on shared keys), writes them
    /// into T's file, and then has the handler record a new last-modified time. Nothing happens
    /// when the file is missing or T is unregistered.
    /// </summary>
    private void UpdateConfigurationFile<T>() where T : class, IConfig
    {
      try
      {
        string configFile = GetConfigFile<T>();
        if (File.Exists(configFile))
        {
          Dictionary<string, object> configMap = GetConfigMap<T>();
          UpdateConfigFile(configFile, configMap);
          SetLastModifiedTime<T>();
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception while writing to config file. {0}", e.Message);
        AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace);
      }
    }

    /// <summary>
    /// Exceptions from the writer are not caught here; they reach the callers, and each caller logs
    /// them.
    /// </summary>
    private void UpdateConfigFile(string configFile, Dictionary<string, object> configMap)
    {
      PropertyFileWriter configWriter = new PropertyFileWriter(configMap, configFile);
      configWriter.ReplaceProperties(configFile);
    }

    /// <summary>
    /// Asks T's handler to record its last-modified time, and does nothing if no matching handler
    /// is registered.
    /// </summary>
    private void SetLastModifiedTime<T>() where T : class, IConfig
    {
      object configHandler = null;
      try
      {
        this.configHandlerList.TryGetValue(typeof(T), out configHandler);
        if (configHandler != null)
        {
          IConfigurationHandler<T> _configHandler = configHandler as IConfigurationHandler<T>;
          if (_configHandler != null) _configHandler.SetLastModifiedTime();
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.SetLastModifiedTime : {0} ", e.Message);
      }
    }

    /// <summary>
    /// Single-type version of GetConfigMap that builds a Dictionary: server first, then agent, then
    /// hidden, with later keys overwriting earlier ones. For an unregistered T, the
    /// NullReferenceException is caught and an empty map is returned.
    /// </summary>
    private Dictionary<string, object> GetConfigMap<T>() where T : class, IConfig
    {
      Dictionary<string, object> configMap = new Dictionary<string, object>();
      try
      {
        if (this.GetCurrentConfig<T>().ServerConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<T>().ServerConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<T>().AgentConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<T>().AgentConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
        if (this.GetCurrentConfig<T>().HiddenConfigMap != null)
        {
          foreach (KeyValuePair<string, object> entry in this.GetCurrentConfig<T>().HiddenConfigMap)
          {
            configMap[entry.Key] = entry.Value;
          }
        }
      }
      catch (Exception e)
      {
        AgentLogger.Instance.Log.ErrorFormat("Exception at ConfigurationManager.GetConfigMap<T> : {0} ", e.Message);
      }
      return configMap;
    }
  }
}
