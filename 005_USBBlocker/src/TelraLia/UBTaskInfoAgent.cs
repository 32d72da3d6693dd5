/*
 * Loads the USB blocker agent's settings and auditing event set from one of two sources, the HKLM
 * registry key named by the agent or the local configuration file, as chosen by the agent's config
 * source. Construction runs the whole sequence: it loads auditing events, checks that the agent is
 * installed and has a source, checks and audits the license, loads the settings, and then
 * optionally reports them into the agent state. Both loaders fill the same inherited fields, and
 * both push the driver configuration to the driver. Without a full license, device classes are cut
 * down to USB sticks only.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32;
using TelraLia;
using PrivaLio;
using PrivaLio.AgentState;
using PrivaLio.UB;
using UBSharedLibrary;
using Registry = Microsoft.Win32.Registry;


namespace TelraLia
{
	/// <summary>
	/// USB devices of all types are allowed by default. The agent's settings of the blocker, loaded
	/// from the registry policy or the local configuration file; the state they are reported in is
	/// the base's, the agent state's blocker section.
	/// </summary>

	public class UBTaskInfoAgent : UBTaskInfoCommon
	{
    /// <summary>
    /// Minutes written to the state's monitoring period, both during the license step and when the
    /// state is reported.
    /// </summary>
    public static int monitorPeriod = 15;

    //Monitor
    public static bool licChecked = true;

		/// <summary>
		/// Read only when blocking is enabled, then reported through the clients information built
		/// in StateFromTaskInfo.
		/// </summary>
		private string domainName = string.Empty;

		public bool bBlockOU = false;
		public string blockOUs = string.Empty;

		/// <summary>
		/// Excluded computers are kept as two parallel strings, one of SIDs and one of display
		/// names, read from separate values of the same source.
		/// </summary>
		public bool bExclComp = false;
    public string exclComps = string.Empty;
    public string exclCompsNames = string.Empty;

		/// <summary>
		/// Picks the loader from the agent's config source; with any other source, including None,
		/// the auditing event set is left unchanged.
		/// </summary>
		public static void LoadAuditingEvents()
		{
			if(InterfaceUB.UBAgent.configSource == AgentProduct.ConfigSource.RegistryPolicy)
				LoadFromRegistryAuditingEvents();
			else
				if(InterfaceUB.UBAgent.configSource == AgentProduct.ConfigSource.LocalFile )
					LoadFromConfigFileAuditingEvents();
		}

		/// <summary>
		/// When the value is missing, GetValue returns the current set, and its string form is
		/// parsed back, so the set is kept rather than cleared.
		/// </summary>
		public static void LoadFromRegistryAuditingEvents()
		{
			string strRegAgentSubKey = InterfaceUB.UBAgent.sRootRegKey;
			RegistryKey ProgramRoot = Registry.LocalMachine;
			RegistryKey ProgramKey = ProgramRoot.OpenSubKey(strRegAgentSubKey );
			if(ProgramKey != null)
			{
				hsAuditingEvents = AuditEvents.EventTypes.Parse(ProgramKey.GetValue(Globals.REG_VALUE_AUDITING_EVENTS, hsAuditingEvents).ToString());
				// The parsed set is also copied into the shared audit info, so audits made after
				// this use it.
				AuditEvents.AuditInfo.ai.auditingEvents = hsAuditingEvents;
			}
			else
			{
				Trace.TraceWarning("Cannot find registry key: " + strRegAgentSubKey);
			}
		}
		/// <summary>
		/// Reads the configuration file on each call; the constructor reads it again later when it
		/// loads the settings.
		/// </summary>
		public static void LoadFromConfigFileAuditingEvents()
		{
			USBBlockerConfig usbbConfig = UBAProduct.smConfig.ReadState(UBAProduct.pathConfig);
			string strEvents = usbbConfig.Configuration.AuditingEvents;
			hsAuditingEvents = AuditEvents.EventTypes.Parse(strEvents);
			AuditEvents.AuditInfo.ai.auditingEvents = hsAuditingEvents;
		}

		#region CONSTRUCTOR
    /// <summary>
    /// Default construction moves the evaluation flag from policy during the license check and
    /// reports the loaded settings into the state.
    /// </summary>
    public UBTaskInfoAgent() : this(true, true) 
		{
		}

		/// <summary>
		/// With updateState the agent state's configuration section reports the loaded settings.
		/// </summary>
		public UBTaskInfoAgent(bool moveEvalFromPolicy, bool updateState)
		{
			LoadAuditingEvents(); //Если после загрузки конфига вызывать этот метод, то потом перезатирается конфиг

			// Stops before the license check when the agent is not installed or has no config
			// source; no settings are loaded and the state is not updated.
			if(!(InterfaceUB.UBAgent.isInstalled == true && InterfaceUB.UBAgent.configSource != AgentProduct.ConfigSource.None))
			{
				Trace.TraceInformation("Termination monitor: product is not installed or registry reading is not allowed: " + InterfaceUB.UBAgent.isInstalled.ToString() + InterfaceUB.UBAgent.configSource.ToString());
				return;
			}

      try
      { //Возможны ситуации, когда агент не проинсталлен
        // и требуется проведение монитора вручную, поэтому
        // обработаем событие
        state.Monitoring.Time = DateTime.Now.ToUniversalTime().ToString(XSGlobals.sDateFormat);
        state.Monitoring.PeriodMinutes = monitorPeriod;
				// On failure, the return below ends construction after the license state and audit
				// have been recorded.
				licChecked = LicAgentHelper.CheckLicenseOfAgent(InterfaceUB.UBAgent, false, moveEvalFromPolicy);
        StateInfoCommon.StateLic(InterfaceUB.UBAgent);
				LicAgentHelper.AuditLic(InterfaceUB.UBAgent, licChecked, LicTesterEnum.LogicModule);

				if(!licChecked)
					return;
      }
      catch(Exception exc)
      {
        // An exception from the license step is only traced, and construction goes on to load
        // settings with the previous licChecked value.
        Trace.TraceError(AgentIdentity.GetCallerName() + "Exception: " + exc.ToString());
      }

			//сохраняются оригинальные параметры Агента
			Trace.TraceInformation("Initializing config from agent...");
			// Only the registry policy and local file sources load settings; any other source
			// leaves the inherited fields as they were.
			if(InterfaceUB.UBAgent.configSource == AgentProduct.ConfigSource.RegistryPolicy)
				LoadFromRegistry(); //2-d stage 1.0 version: FROM REGISTRY
			else
				if(InterfaceUB.UBAgent.configSource == AgentProduct.ConfigSource.LocalFile)
				LoadFromConfigFile();
			Trace.TraceInformation("...DONE");

      //Init State Info
      if (updateState)
        StateFromTaskInfo();
    }
		#endregion

    #region STATE
    /// <summary>
    /// Stamps the monitoring time in UTC using the shared date format, then passes the client and
    /// user access settings to the base so they appear in the state's configuration section.
    /// </summary>
    private void StateFromTaskInfo()
    {
      state.Monitoring.Time = DateTime.Now.ToUniversalTime().ToString(XSGlobals.sDateFormat);
      state.Monitoring.PeriodMinutes = monitorPeriod;
      ClientsInformation = new ClientsInfo { DomainName = domainName, UseBlockOUs = bBlockOU, BlockOUs = blockOUs,
                          UseExcludedComputer = bExclComp, ExclComps = exclComps, ExclCompsNames = exclCompsNames };
      ConfigFromTaskInfo(ClientsInformation, strAccessOfUsers, strAccessOfUsersNames,
                          strDisabledUsers, strDisabledUsersNames);
    }
		#endregion

		#region INIT
		/// <summary>
		/// Fills the inherited settings from the deserialized config file; most fields are read
		/// only when blocking is enabled, and the licensed options are read only for the full
		/// version.
		/// </summary>
		private void LoadFromConfigFile()
		{
			tracer = NEWLINE + "Agent state:";

			USBBlockerConfig usbbConfig = UBAProduct.smConfig.ReadState(UBAProduct.pathConfig);
			
			tracer = tracer + NEWLINE + "- Basic: ";				
				bBlock = usbbConfig.Configuration.Block;
				supportedDevTypes = usbbConfig.Configuration.SupportedDevClasses;
				DrvConfig = usbbConfig.Configuration.DriverConfig;
				// The driver receives its configuration before the enable check, so it is updated
				// even when blocking is disabled.
				InterfaceUBAgent.Driver.SetState(DrvConfig);//to Driver

	  if(!bBlock)
		Trace.TraceInformation("USBBlocker is not started because it's disabled in configuration.");
	  else
	  {
				tracer = tracer + NEWLINE + " - main:";
				//for future options
				domainName = usbbConfig.Configuration.DomainName;
				bUseAccessOfUsers = usbbConfig.Configuration.UseSpecifiedUsers;
				tracer = tracer + NEWLINE + "  UseAccessOfUsers " + bUseAccessOfUsers.ToString(); 
				strAccessOfUsers =  usbbConfig.Configuration.SpecifiedUsers.SIDs;
				tracer = tracer + NEWLINE + "  AccessOfUsers " + strAccessOfUsers;
				Trace.TraceInformation("BlockAcess(" + bUseAccessOfUsers.ToString() + "): " + strAccessOfUsers);

				strAccessOfUsersNames = usbbConfig.Configuration.SpecifiedUsers.Names;

				bExclComp = usbbConfig.Configuration.UseExcludedComputers;
				exclComps = usbbConfig.Configuration.ExcludedComputers.SIDs;
        exclCompsNames = usbbConfig.Configuration.ExcludedComputers.Names;

	    if(InterfaceUB.UBAgent.m_bFullVersion)
		{				
				tracer = tracer + NEWLINE + "- Full license: ";
					//psw
					bUseTempAccess = usbbConfig.Configuration.UseAccessByPasscode;
          tracer = tracer + NEWLINE + "  UseTempAccess " + bUseTempAccess;
					if(bUseTempAccess)
						tempAccess = usbbConfig.Configuration.AccessByPasscode; //Пароль всегда хранится в зашифрованном виде
					// The passcode shows only as "***" in traces; if temporary access is off, the
					// previous tempAccess value is kept and still shows masked when it is not
					// empty.
					tracer = tracer + NEWLINE + "  tempAccess " + (string.IsNullOrEmpty(tempAccess) ? string.Empty : "***");			
				  Trace.TraceInformation("TempAcess(" + bUseTempAccess.ToString() + "): " + (string.IsNullOrEmpty(tempAccess) ? string.Empty : "***"));

          //dev types
          chosenDevTypes = usbbConfig.Configuration.BlockDevClasses;
          Trace.TraceInformation("DevTypes: " + blockDevTypes);
          tracer = tracer + NEWLINE + "  DevTypes " + blockDevTypes;

          //black-white
          bUseBWLists = usbbConfig.Configuration.UseBWLists;
          tracer = tracer + NEWLINE + "  UseBWLists " + bUseBWLists;
          // Black and white lists are loaded only when their use is enabled; otherwise any lists
          // already held are left as they are.
          if (bUseBWLists)
          {
            BWListLoader.LoadFromConfig(this, usbbConfig, BWListType.Black);
            BWListLoader.LoadFromConfig(this, usbbConfig, BWListType.White);
          }

					//Tampering Protection
					bTampering = usbbConfig.Configuration.TamperingProtection;
					tracer = tracer + NEWLINE + "  bTampering " + bTampering;
					
          //block message
          bBlockMessage = usbbConfig.Configuration.UseBlockMessage;
          strBlockMessage = usbbConfig.Configuration.BlockMessage;
				}
				else //EVAL
				{
					//all devices are disabled; only usb sticks may be enabled
					tracer = tracer + NEWLINE + "- Eval license: ";				
						// Evaluation mode replaces the supported classes with a single "USB
						// Sticks" type whose system name is "USB", then merges it into the emptied
						// chosen list, so the loaded class settings are discarded.
						blockDevTypes = "-USB";
            DeviceType dtype = new DeviceType();
            dtype.DisplayName = "USB Sticks";
            dtype.SystemNames.Add("USB");

            supportedDevTypes.Devices.Clear();
            supportedDevTypes.Devices.Add(dtype);

            chosenDevTypes.Devices.Clear();
            chosenDevTypes.Merge(supportedDevTypes);

						Trace.TraceInformation("DevTypes: " + blockDevTypes);
						tracer = tracer + NEWLINE + "  DevTypes " + blockDevTypes;
				}
      }
		  tracer = NEWLINE + "Agent state is loaded";
		}

		/// <summary>
		/// Mirrors LoadFromConfigFile value by value, but reads from the HKLM agent key. Each
		/// GetValue falls back to the field's current value, so a missing value leaves that setting
		/// unchanged.
		/// </summary>
		private void LoadFromRegistry()
		{
			tracer = NEWLINE + "Agent state:";
			
			string strRegAgentSubKey = InterfaceUB.UBAgent.sRootRegKey;
			
			tracer = tracer + NEWLINE + "registry read state from: " + strRegAgentSubKey;

			RegistryKey ProgramRoot = Registry.LocalMachine;
			RegistryKey ProgramKey = ProgramRoot.OpenSubKey(strRegAgentSubKey );
			if(ProgramKey != null)
			{
				tracer = tracer + NEWLINE + "  " + ProgramKey.ToString();

				// Boolean values go through Convert.ToBoolean on their string form, so a stored
				// value that Boolean.Parse rejects, such as "1", throws out of this method.
				bBlock = System.Convert.ToBoolean(ProgramKey.GetValue(Globals.REG_VALUE_BLOCK , bBlock).ToString());
				string strDevTypes = ProgramKey.GetValue(Globals.REG_SUPPORTED_CLASSES , string.Empty).ToString(); 
        try
        {
          // An empty string keeps the current supported types; if the XML fails to parse, the
          // catch reads the older delimited list instead.
          if(strDevTypes.Length > 0) supportedDevTypes = DeviceTypes.LoadFromXmlString(strDevTypes);
        }
        catch
        {
          //support old formats of config
          string[] strTypes = strDevTypes.Split(Globals.delim.ToCharArray(),StringSplitOptions.RemoveEmptyEntries);

          // Each older entry is "system=display": "USB=USB Sticks" yields system name "USB" and
          // display name "USB Sticks". Entries without '=' are skipped, and the results are added
          // to whatever the collection already holds.
          foreach(string type in strTypes)
          {
            //support old format
            string[] strNameValue = type.Split('=');
            if(strNameValue.Length < 2)
              continue;
  
            DeviceType dtype = new DeviceType();
            dtype.DisplayName = strNameValue[1];
            dtype.SystemNames.Add(strNameValue[0]);

            supportedDevTypes.Devices.Add(dtype);
          }
        }
				DrvConfig = ProgramKey.GetValue(Globals.REG_VALUE_UBDRIVERCONFIG, DrvConfig).ToString();
				InterfaceUBAgent.Driver.SetState(DrvConfig);//to Driver

		  if(!bBlock)
		Trace.TraceInformation("USBBlocker is not started because it's disabled in configuration.");
		  else
		  {
				tracer = tracer + NEWLINE + " - main:";
				//for future options
				domainName = ProgramKey.GetValue(Globals.REG_VALUE_DOMAINNAME, domainName).ToString();
        bUseAccessOfUsers = System.Convert.ToBoolean(ProgramKey.GetValue(Globals.REG_VALUE_USE_SPECIFIED_USERS, bUseAccessOfUsers).ToString());
				tracer = tracer + NEWLINE + "  UseAccessOfUsers " + bUseAccessOfUsers.ToString();
				strAccessOfUsers =  ProgramKey.GetValue(Globals.REG_VALUE_SPECIFIED_USERS, strAccessOfUsers).ToString();
				tracer = tracer + NEWLINE + "  AccessOfUsers " + strAccessOfUsers;				      
				Trace.TraceInformation("BlockAcess(" + bUseAccessOfUsers.ToString() + "): " + strAccessOfUsers);
        strAccessOfUsersNames = ProgramKey.GetValue(Globals.REG_VALUE_SPECIFIED_USERS_NAMES, strAccessOfUsersNames).ToString();

        bExclComp = System.Convert.ToBoolean(ProgramKey.GetValue(Globals.REG_VALUE_USE_EXCLUDED_COMPS, bExclComp).ToString());
				exclComps = ProgramKey.GetValue(Globals.REG_VALUE_EXCLUDE_COMPS, exclComps).ToString();
        exclCompsNames = ProgramKey.GetValue(Globals.REG_VALUE_EXCLUDE_COMP_NAMES, exclCompsNames).ToString();

				if(InterfaceUB.UBAgent.m_bFullVersion)
				{
				    tracer = tracer + NEWLINE + "- Full license: ";
					  //psw
					  bUseTempAccess = System.Convert.ToBoolean(ProgramKey.GetValue(Globals.REG_VALUE_USE_TEMP_ACCESS , bUseTempAccess).ToString());
            tracer = tracer + NEWLINE + "  UseTempAccess " + bUseTempAccess;
					  if(bUseTempAccess)
						tempAccess = ProgramKey.GetValue(Globals.REG_VALUE_TEMP_ACCESS, tempAccess).ToString(); //Пароль всегда хранится в зашифрованном виде
					  tracer = tracer + NEWLINE + "  tempAccess " + (string.IsNullOrEmpty(tempAccess) ? string.Empty : "***");			
				    Trace.TraceInformation("TempAcess(" + bUseTempAccess.ToString() + "): " + (string.IsNullOrEmpty(tempAccess) ? string.Empty : "***"));

            //dev types
            blockDevTypes = ProgramKey.GetValue(Globals.REG_VALUE_BLOCK_CLASSES , blockDevTypes).ToString();
            try
            {
              // If the XML fails to parse, each delimited token becomes a type with only a system
              // name and no display name, added to the current chosen types.
              if(blockDevTypes.Length > 0) chosenDevTypes = DeviceTypes.LoadFromXmlString(blockDevTypes);
            }
            catch
            {
              //support old translation
              string[] strTypes = blockDevTypes.ToString().Split(Globals.delim.ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
              foreach(string type in strTypes)
              {
                DeviceType dtype = new DeviceType();
                dtype.SystemNames.Add(type);

                chosenDevTypes.Devices.Add(dtype);
              }
            }
						Trace.TraceInformation("DevTypes: " + blockDevTypes);
						tracer = tracer + NEWLINE + "  DevTypes " + blockDevTypes;					

          //black-white
          bUseBWLists = System.Convert.ToBoolean(ProgramKey.GetValue(Globals.REG_VALUE_USE_BWLIST, bUseBWLists).ToString());
          tracer = tracer + NEWLINE + "  UseBWLists " + bUseBWLists;
          if(bUseBWLists)
          {
            // The open key is handed to the list loader, so it is closed only after these reads
            // finish.
            BWListLoader.LoadFromRegistry(this, ProgramKey, BWListType.Black);
            BWListLoader.LoadFromRegistry(this, ProgramKey, BWListType.White);
          }

          //Tampering Protection
					bTampering = System.Convert.ToBoolean(ProgramKey.GetValue(Globals.REG_VALUE_TAMPERING, bTampering).ToString());
					tracer = tracer + NEWLINE + "  bTampering " + bTampering;

          //block message option
          bBlockMessage = System.Convert.ToBoolean(ProgramKey.GetValue(Globals.REG_VALUE_BLOCK_MESSAGE_OPTION, bBlockMessage).ToString());
          strBlockMessage = ProgramKey.GetValue(Globals.REG_VALUE_BLOCK_MESSAGE, strBlockMessage).ToString();
				}
				else //EVAL
				{
				    //all devices are disabled; only usb sticks may be enabled
				    tracer = tracer + NEWLINE + "- Eval license: ";				
						// Same evaluation restriction as in the file loader: only USB sticks
						// remain supported and chosen.
						blockDevTypes = "-USB";
            DeviceType dtype = new DeviceType();
            dtype.DisplayName = "USB Sticks";
            dtype.SystemNames.Add("USB");

            supportedDevTypes.Devices.Clear();
            supportedDevTypes.Devices.Add(dtype);

            chosenDevTypes.Devices.Clear();
            chosenDevTypes.Merge(supportedDevTypes);

						Trace.TraceInformation("DevTypes: " + blockDevTypes);
						tracer = tracer + NEWLINE + "  DevTypes " + blockDevTypes;
				}	
      }
				// Closed only on the branch where the key was opened; the missing-key branch below
				// just traces and leaves all fields unchanged.
				ProgramKey.Close();
			}
			else
			{
				tracer = tracer + NEWLINE + "AgentRootKey not found";
				Trace.TraceWarning(AgentIdentity.GetCallerName() + "Cannot find registry key: " + strRegAgentSubKey);
			}

			tracer = NEWLINE + "Agent state is loaded";
		}
		#endregion
  }
}
