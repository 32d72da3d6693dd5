/*
 * Exposes WCF operations over the computer table for a status grid: paged, sorted and searched
 * listing, row counts, and state refresh requests. Each operation does its database work inside
 * HostingEnvironment.Impersonate through the one shared DatabaseInstance. Fetched rows pass
 * through RepackElement, which first calls RepackXMLInfo to parse the stored agent info. That
 * parse also sets the computer's CurrentStatus, which RepackElement then maps to a grid state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Diagnostics;
using System.Globalization;
using System.IO;

using LightClasses;
using DBManager;
using DBManager.DatabaseElements;
using LightClasses.Structuries;
using PrivaLio.AgentState;
using LightClasses.Structuries.USBBlocker;
using System.Web.Hosting;

namespace WebServer
{
	[AspNetCompatibilityRequirements(RequirementsMode=AspNetCompatibilityRequirementsMode.Required)]
	[ServiceContract(Namespace="")]
	public partial class StatusListService
	{
		/// <summary>
		/// Static, so every call on every service instance shares this one database object.
		/// </summary>
		static private readonly DBManager.DatabaseInstance DBInstance = new DBManager.DatabaseInstance();

		public static readonly string REG_KEY = "Software\\EllaVan\\USBBlocker";
		private static readonly string UPDATE_REQUEST = "UpdateRequest";

		/// <summary>
		/// Building a WebTraceListener makes its constructor register a listener with Trace, so the
		/// Trace.WriteLine calls below reach the log file.
		/// </summary>
		static StatusListService()
		{
			WebTraceListener listener = new WebTraceListener();
		}

		[OperationContract]
		public LightClasses.GridDataClass[] GetElements(int pageNo, int pageCount, IEnumerable<SortColumn> orders,
																string searchString, GridDataClass.State state)
		{
			// Database work runs under the identity from HostingEnvironment.Impersonate, and
			// disposing the context at the end of the using block reverts it.
			using (HostingEnvironment.Impersonate())
			{
				string searchStr = string.Empty;
				if (!string.IsNullOrEmpty(searchString))
					searchStr = searchString;

				List<KeyValuePair<string, bool>> listOfSorting = new List<KeyValuePair<string, bool>>();
				// Only the ID, Name and Status columns map to database fields; any other column id
				// hits continue and is left out. The bool is true for ascending order.
				foreach (var sorting in orders)
				{
					string field = string.Empty;
					switch(sorting.ID)
					{
						case ColumnID.ID:
							field = "PC_NAME";
							break;
						case ColumnID.Name:
							field = "Name";
							break;
						case ColumnID.Status:
							field = "LAST_UPDATE";
							break;
						default:
							continue;
					}

					listOfSorting.Add(new KeyValuePair<string, bool>(field, sorting.Order == ColumnOrder.ASC));
				}

				// Only Running and Waiting pass their enum value; every other state leaves -1 as
				// the filter value.
				int requestedStatus = -1;
				switch (state)
				{
					case GridDataClass.State.Running:
						requestedStatus = (int)GridDataClass.State.Running;
						break;
					case GridDataClass.State.Waiting:
						requestedStatus = (int)GridDataClass.State.Waiting;
						break;
				}

				// Both bounds come from the page number and pageCount: pageNo 2 with pageCount 25
				// passes 50 and 75.
				var elements = DBInstance.GetComputers(pageCount*pageNo, (pageNo+1)*pageCount, listOfSorting, searchStr, requestedStatus);
				List<GridDataClass> rows = new List<GridDataClass>();
				foreach (var element in elements)
				{
					// A row that fails to convert is traced and dropped, so one bad record does
					// not fail the whole page.
					try
					{
						rows.Add(RepackElement(element));
					}
					catch (Exception ex)
					{
						Trace.WriteLine("WRN: somethings is wrong with element " + ex.Message + " ; " + ex.StackTrace);
					}
				}

				return rows.ToArray();
			}
		}

		[OperationContract]
		public LightClasses.GridDataClass GetElement(int id)
		{
			using (HostingEnvironment.Impersonate())
			{
				return RepackElement(DBInstance.GetComputer(id));
			}
		}

		[OperationContract]
		public bool RefreshElements(IEnumerable<int> ids)
		{
			using (HostingEnvironment.Impersonate())
			{
				try
				{
					// The fixed ID=-1 clause gives each id an OR to attach to: ids 3 and 7 yield
					// WHERE ID=-1 OR ID=3 OR ID=7, and no ids leave only the base clause.
					var request = new System.Text.StringBuilder("SELECT ID FROM COMPUTER WHERE ID=-1");
					foreach (var id in ids)
						request.Append(" OR ID=" + id.ToString());

					SendStateUpdate(request.ToString());
					return true;
				}
				catch (Exception ex)
				{
					Trace.WriteLine("ERROR: " + ex.Message + " ; " + ex.StackTrace);
					return false;
				}
			}
		}

		[OperationContract]
		public LightClasses.GridDataClass RefreshSingle(int id)
		{
			using (HostingEnvironment.Impersonate())
			{
				try
				{
					// Sends the refresh first, then reads the row back through GetElement; any
					// exception gives null.
					var requestStr = "SELECT * FROM COMPUTER WHERE ID=" + id.ToString();
					var isdone = SendStateUpdate(requestStr.ToString());
					return GetElement(id);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("ERROR: " + ex.Message + " ; " + ex.StackTrace);
					return null;
				}
			}
		}

		[OperationContract]
		public bool AddNewComputers()
		{
			using (HostingEnvironment.Impersonate())
			{
				try
				{
					var requestStr = "SELECT * FROM COMPUTER";
					var isdone = SendStateUpdate(requestStr);
					return true;
				}
				catch (Exception ex)
				{
					Trace.WriteLine("ERROR: " + ex.Message + " ; " + ex.StackTrace);
					return false;
				}
			}
		}

		[OperationContract]
		public bool RefreshAll()
		{
			using (HostingEnvironment.Impersonate())
			{
				try
				{
					var requestStr = string.Empty;
					var isdone = SendStateUpdate(requestStr);
					return true;
				}
				catch (Exception ex)
				{
					Trace.WriteLine("ERROR: " + ex.Message + " ; " + ex.StackTrace);
					return false;
				}
			}
		}

		[OperationContract]
		[OperationBehavior(Impersonation = ImpersonationOption.Required)]
		public int RowsCount(string searchString, GridDataClass.State state)
		{
			using (HostingEnvironment.Impersonate())
			{
				// Same state-to-filter mapping as GetElements, but the search string is passed as
				// given, without the null-to-empty step used there.
				int dbstatus = -1;
				switch (state)
				{
					case GridDataClass.State.Running:
						dbstatus = (int)GridDataClass.State.Running;
						break;
					case GridDataClass.State.Waiting:
						dbstatus = (int)GridDataClass.State.Waiting;
						break;
				}

				int rows = DBInstance.RowCount(searchString, dbstatus);
				return rows;
			}
		}

		[OperationContract]
		[OperationBehavior(Impersonation = ImpersonationOption.Required)]
		public StatusCount StatusCount(GridDataClass.State state)
		{
			using (HostingEnvironment.Impersonate())
			{
				int status = -1;
				switch (state)
				{
					case GridDataClass.State.Running:
						status = (int)GridDataClass.State.Running;
						break;
					case GridDataClass.State.Waiting:
						status = (int)GridDataClass.State.Waiting;
						break;
				}

				// Counts all rows with an empty search and echoes back the requested state, not
				// the mapped filter value.
				var res = new StatusCount();
				res.Count = DBInstance.RowCount(string.Empty, status);
				res.Status = state;

				return res;
			}
		}

		private GridDataClass RepackElement(Computer oldElement)
		{
			if (oldElement == null)
				return null;

			string oldAdditionalInfo = oldElement.AdditionalInfo;
			// Must run before the switch below, because RepackXMLInfo writes CurrentStatus and the
			// switch reads it. Statuses other than Running and PossiblyDown leave the grid state
			// Undefined.
			var oldInfo = RepackXMLInfo(oldAdditionalInfo, oldElement);
			var newElement = new GridDataClass(oldElement.ID, oldElement.Name, GridDataClass.State.Undefined, oldInfo);
			newElement.HasBlockedDevice = oldElement.HasBlockedDevice;

			switch (oldElement.CurrentStatus)
			{
				case Computer.Status.Running:
					newElement.Status = GridDataClass.State.Running;
					break;
				case Computer.Status.PossiblyDown:
					newElement.Status = GridDataClass.State.Waiting;
					break;
			}

			return newElement;
		}

		private static USBBlockerStateInfo RepackXMLInfo(string strInfo, Computer compInfo)
		{
			try
			{
				// Text holding the agent doctype is read as agent state XML; anything else is
				// plain status text in the else branch. A null string throws here and ends in the
				// fallback at the bottom.
				if (strInfo.Contains("!DOCTYPE AGENTINFO"))
				{
					StateManager<StateOfAgent> stateManager = new StateManager<StateOfAgent>(new StateOfAgent());
					var encoding = Encoding.ASCII;
					StreamReader reader = new StreamReader(new MemoryStream(encoding.GetBytes(strInfo)));
					var agentState = stateManager.ReadState(reader);
					var blockerState = agentState.USBBlockerState;
					if (blockerState == null)
					{
						compInfo.CurrentStatus = Computer.Status.PossiblyDown;
						// With no blocker section the computer is marked PossiblyDown, and the raw
						// text is shown unless it exceeds 200 characters, in which case
						// UNREACHABLE is shown.
						return new USBBlockerStateInfo() { StatusInfo = (strInfo.Length > 200 ? "UNREACHABLE" : strInfo), InnerXML = strInfo };
					}

					var stateInfo = new USBBlockerStateInfo();
					stateInfo.Version = blockerState.Version.Version;
					stateInfo.InnerXML = strInfo;
					var result = stateInfo;

					var addedDevices = new List<AttachedDevice>();
					foreach (var item in blockerState.Environ.Devices)
					{
						string pluggedInBy = "UNKNOWN";
						// A missing user or empty name becomes UNKNOWN; Blocked equal to true
						// reads Blocked, any other value reads Allowed.
						if (item.PluggedInBy != null && !string.IsNullOrEmpty(item.PluggedInBy.Name))
							pluggedInBy = item.PluggedInBy.Name;

						addedDevices.Add(new AttachedDevice()
							{
								Access = (item.Blocked == true ? "Blocked" : "Allowed"),
								DeviceName = item.FriendlyName,
								PluggedInBy = pluggedInBy,
								Reason = item.Reason,
								Type = item.DevType
							});
					}

					result.AttachedDevices = addedDevices;

					{
						var loggedOnUsers = new List<UserInfo>();
						foreach (var item in blockerState.Environ.RegistredUsers)
							loggedOnUsers.Add(new UserInfo() { Name = item.Name, Type = item.Session });

						result.LoggedOnUsers = loggedOnUsers;

						{
							DateTime parsedDate;
							// AssumeUniversal treats the time as UTC but returns it as local time,
							// so ToUniversalTime converts it back before the comparison. A gap
							// over 40 minutes marks PossiblyDown: a monitoring time of 12:00 seen
							// at 12:45 gives 45, while 12:30 gives 15 and counts as Running.
							if (DateTime.TryParseExact(blockerState.Monitoring.Time, XSGlobals.sDateFormat, new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal, out parsedDate))
							{
								parsedDate = parsedDate.ToUniversalTime();
								var dif = (DateTime.Now.ToUniversalTime() - parsedDate).TotalMinutes;
								if (dif > 40)
								{
									result.StatusInfo = ResourceStrings.GetStringTwo();
									compInfo.CurrentStatus = Computer.Status.PossiblyDown;
								}
								else
									compInfo.CurrentStatus = Computer.Status.Running;
							}
							else
							{
								result.StatusInfo = "UNREACHABLE";
								compInfo.CurrentStatus = Computer.Status.PossiblyDown;
								Trace.WriteLine("DATE FORMAT PARSE FAILED. STR: " + blockerState.Monitoring.Time + " FORMAT: " + XSGlobals.sDateFormat + " ;");
								Trace.WriteLine("CAN PARSE TO: " + parsedDate.ToString());
							}

							// Checked last, so it overrides the time-based status, and it also
							// sets CurrentStatusString.
							if (blockerState.AgentState == USBAgentStateEnum.WaitingForUpdatesToBeApplied)
							{
								compInfo.CurrentStatus = Computer.Status.PossiblyDown;
								result.StatusInfo = compInfo.CurrentStatusString = ResourceStrings.GetStringOne();
							}

							return result;
						}
					}
				}
				else
				{
					// Non-agent text always marks the computer PossiblyDown and is returned as
					// both display text and XML.
					compInfo.CurrentStatus = Computer.Status.PossiblyDown;
					var plainInfo = new USBBlockerStateInfo();
					plainInfo.StatusInfo = strInfo;
					plainInfo.InnerXML = strInfo;

					return plainInfo;
				}

			}
			catch (Exception ex)
			{
				// On any exception the fallback below returns the raw text; status changes already
				// made on compInfo stay.
				Trace.WriteLine("ERROR_PARSE_1: " + ex.Message);
			}

			{
				var result = new USBBlockerStateInfo();
				result.StatusInfo = strInfo;
				result.InnerXML = strInfo;

				return result;
			}
		}

		static internal bool SendStateUpdate(string request)
		{
			return RunDBRequest(request, true);
		}

	}
}
