/*
 * Data holders for the USB blocker's grid view: rows of type GridDataClass with a State, a
 * blocked-device flag and extra info; per-machine attached-device and logged-on-user lists; a
 * status and count pair; sort settings; license flags; and database connection settings. Display
 * texts come from StringLookup.ae, keyed by integer constants. GridDataClass.ConvertStatus turns a
 * State into text, and StatusCount.ToString and GridDataClass.StatusString both build on it.
 * Beyond constructor defaults there is no logic, so any field a constructor does not set stays
 * null, zero or false until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Collections;
using System.ComponentModel;
using System.CodeDom.Compiler;
using Microsoft.Win32;
using System.IO;

namespace LightClasses.Structuries.USBBlocker
{
	/// <summary>
	/// One attached device described only by text fields; the empty constructor sets nothing, so
	/// every property is null until assigned.
	/// </summary>
	public class AttachedDevice
	{
		// Fields
		private string _deviceName;
		private string _type;
		private string _pluggedInBy;
		private string _access;
		private string _reason;

		// Constructors
		public AttachedDevice()
		{
		}

		// Properties
		public string DeviceName
		{
			get { return _deviceName; }
			set { _deviceName = value; }
		}

		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public string PluggedInBy
		{
			get { return _pluggedInBy; }
			set { _pluggedInBy = value; }
		}

		public string Access
		{
			get { return _access; }
			set { _access = value; }
		}

		public string Reason
		{
			get { return _reason; }
			set { _reason = value; }
		}
	}
}

namespace LightClasses.Structuries.USBBlocker
{
	/// <summary>
	/// A logged-on user's name and type, both null until a caller sets them.
	/// </summary>
	public class UserInfo
	{
		// Fields
		private string _name;
		private string _type;

		// Constructors
		public UserInfo()
		{
		}

		// Properties
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}
	}
}

namespace LightClasses.Structuries.USBBlocker
{
	public class StatusCount
	{
		// Fields
		private GridDataClass.State _status;
		private int _count;

		// Constructors
		public StatusCount()
		{
		}

		// Properties
		public GridDataClass.State Status
		{
			get { return _status; }
			set { _status = value; }
		}

		public int Count
		{
			get { return _count; }
			set { _count = value; }
		}

		// Methods
		public override string ToString()
		{
			// A positive count fills a two-argument format with the status text and the number, so
			// Warnings with Count 3 yields the Warnings text plus 3; a count of zero or below
			// returns the bare ConvertStatus text.
			if (Count > 0)
			{
				string format = StringLookup.ae(1421151824);
				return string.Format(format, GridDataClass.ConvertStatus(Status), Count);
			}
			return GridDataClass.ConvertStatus(Status);
		}
	}
}

namespace LightClasses.Structuries.USBBlocker
{
	/// <summary>
	/// Constructor defaults give each instance empty lists, so callers can add devices and users
	/// without null checks; InnerXML is never set here and stays null.
	/// </summary>
	public class USBBlockerStateInfo
	{
		// Fields
		private static readonly string StatusNames = StringLookup.ae(1421151970);
		/// <summary>
		/// Static readonly, so the lookup runs once when the type is first used and every new
		/// instance starts with the same Version and StatusInfo text.
		/// </summary>
		private static readonly string currentVersion = StringLookup.ae(1421151874);
		private string _statusInfo;
		private ICollection<AttachedDevice> _attachedDevices;
		private ICollection<UserInfo> _loggedOnUsers;
		private string _version;
		private string _innerXml;

		// Constructors
		public USBBlockerStateInfo()
		{
			// The lists are List<T> behind ICollection properties; the setters can replace them
			// with any collection, including null.
			LoggedOnUsers = new List<UserInfo>();
			AttachedDevices = new List<AttachedDevice>();
			Version = currentVersion;
			StatusInfo = StatusNames;
		}

		// Properties
		public string StatusInfo
		{
			get { return _statusInfo; }
			set { _statusInfo = value; }
		}

		public ICollection<AttachedDevice> AttachedDevices
		{
			get { return _attachedDevices; }
			set { _attachedDevices = value; }
		}

		public ICollection<UserInfo> LoggedOnUsers
		{
			get { return _loggedOnUsers; }
			set { _loggedOnUsers = value; }
		}

		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}

		public string InnerXML
		{
			get { return _innerXml; }
			set { _innerXml = value; }
		}
	}
}

namespace LightClasses
{
	/// <summary>
	/// One grid row: ID, name, State, a blocked-device flag, the older single USBBlockerStateInfo
	/// and the newer AdditionalInfos collection.
	/// </summary>
	public class GridDataClass
	{
		// Fields
		private string _name;
		private State _status;
		private bool _hasBlockedDevice;
		private int _id;
		private LightClasses.Structuries.USBBlocker.USBBlockerStateInfo _additionalInfo;
		private ICollection<object> _additionalInfos;

		// Constructors
		public GridDataClass()
			: this(-1, string.Empty, State.Errors, new List<object>())
		{
		}

		/// <summary>
		/// Stores the given collection as passed and always creates a fresh USBBlockerStateInfo, so
		/// AdditionalInfo is non-null for rows built here. The parameterless constructor chains
		/// here with ID -1, an empty name, State.Errors and a new empty list.
		/// </summary>
		public GridDataClass(int id, string name, State status, ICollection<object> additionalInfos)
		{
			Name = name;
			ID = id;
			Status = status;
			AdditionalInfos = additionalInfos;
			AdditionalInfo = new LightClasses.Structuries.USBBlocker.USBBlockerStateInfo();
		}

		/// <summary>
		/// Keeps the given state info as passed, even null, and always gives AdditionalInfos a new
		/// empty list.
		/// </summary>
		[Obsolete("Leaved for previous versions")]
		public GridDataClass(int id, string name, State status, LightClasses.Structuries.USBBlocker.USBBlockerStateInfo additionalInfo)
		{
			Name = name;
			ID = id;
			Status = status;
			AdditionalInfo = additionalInfo;
			AdditionalInfos = new List<object>();
		}

		// Properties
		public virtual string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public State Status
		{
			get { return _status; }
			set { _status = value; }
		}

		public bool HasBlockedDevice
		{
			get { return _hasBlockedDevice; }
			set { _hasBlockedDevice = value; }
		}

		public int ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public string StatusString
		{
			// Computed on each read, so it follows later changes to Status.
			get { return ConvertStatus(Status); }
		}

		[Obsolete("Leaved for previous versions of USB Blocker")]
		public LightClasses.Structuries.USBBlocker.USBBlockerStateInfo AdditionalInfo
		{
			get { return _additionalInfo; }
			set { _additionalInfo = value; }
		}

		public ICollection<object> AdditionalInfos
		{
			get { return _additionalInfos; }
			set { _additionalInfos = value; }
		}

		// Methods
		public static string ConvertStatus(State status)
		{
			// Alias members share values with these cases, so Running reads as the AllRight text
			// and Waiting and Error read as the Errors text.
			switch (status)
			{
				case State.Errors:
					return StringLookup.ae(1421151808);
				case State.Warnings:
					return StringLookup.ae(1421151860);
				case State.AllRight:
					return StringLookup.ae(1421151846);
				case State.Unknown:
					return StringLookup.ae(1421151768);
				// FileNotFound, PendingInstall, AllElements and any out-of-range cast value land
				// here and show the same text as Errors.
				default:
					return StringLookup.ae(1421151808);
			}
		}

		// Nested Types
		public enum State
		{
			/// <summary>
			/// A member assigned from another member has the same number, so the two are equal in
			/// comparisons and match the same switch case; only Unknown through PendingInstall are
			/// distinct codes 0 to 5.
			/// </summary>
			Unknown = 0,
			AllRight = 1,
			Warnings = 2,
			Errors = 3,
			FileNotFound = 4,
			PendingInstall = 5,
			// The names 017 and 021 use for the same values: Running and Waiting are the codes
			// the database stores (1 and 3); AllElements asks for every state.
			Undefined = Unknown,
			Running = AllRight,
			Warning = Warnings,
			Error = Errors,
			Waiting = Errors,
			/// <summary>
			/// At -1 it matches no other member, so ConvertStatus gives it the default text.
			/// </summary>
			AllElements = -1,
		}
	}
}

namespace LightClasses.Structuries
{
	public class License
	{
		// Fields
		private bool _isEvaluationVersion;
		private int _daysLeft;
		private bool _isFreeVersion;

		// Constructors
		public License()
		{
			// A new License reads as an evaluation with zero days left; IsFreeVersion keeps the
			// field default of false.
			IsEvaluationVersion = true;
			DaysLeft = 0;
		}

		// Properties
		public bool IsEvaluationVersion
		{
			get { return _isEvaluationVersion; }
			set { _isEvaluationVersion = value; }
		}

		public int DaysLeft
		{
			get { return _daysLeft; }
			set { _daysLeft = value; }
		}

		public bool IsFreeVersion
		{
			get { return _isFreeVersion; }
			set { _isFreeVersion = value; }
		}
	}
}

namespace LightClasses.Structuries
{
	/// <summary>
	/// ID has the value 0, the same as None, so a SortColumn set to either name compares equal.
	/// </summary>
	public enum ColumnID
	{
		// Fields
		None = 0,
		Name = 1,
		Status = 2,
		HasBlockedDevice = 3,
		AdditionalInfo = 4,
		// 021's name for the first column.
		ID = None,
	}
}

namespace LightClasses.Structuries
{
	/// <summary>
	/// ASC has the value 0, the same as Ascending.
	/// </summary>
	public enum ColumnOrder
	{
		// Fields
		Ascending = 0,
		Descending = 1,
		// 021's name.
		ASC = Ascending,
	}
}

namespace LightClasses.Structuries
{
	/// <summary>
	/// The parameterless constructor chains with None and Ascending, both 0, so a default instance
	/// equals one whose enum fields were never set.
	/// </summary>
	public class SortColumn
	{
		// Fields
		private ColumnID _id;
		private ColumnOrder _order;

		// Constructors
		public SortColumn()
			: this(ColumnID.None, ColumnOrder.Ascending)
		{
		}

		public SortColumn(ColumnID id, ColumnOrder order)
		{
			ID = id;
			Order = order;
		}

		// Properties
		public ColumnID ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public ColumnOrder Order
		{
			get { return _order; }
			set { _order = value; }
		}
	}
}

namespace LightClasses.Structuries
{
	/// <summary>
	/// Connection and report settings as plain properties; strings are null and
	/// UseIntegratedAuthorization is false until set, and nothing here checks which combination of
	/// credentials or integrated authorization is filled in.
	/// </summary>
	public class DatabaseConnectionInfo
	{
		// Fields
		private string _server;
		private string _databaseName;
		private string _username;
		private string _password;
		private bool _useIntegratedAuthorization;
		private string _reportServer;
		private string _reportManager;

		// Constructors
		public DatabaseConnectionInfo()
		{
		}

		// Properties
		public string Server
		{
			get { return _server; }
			set { _server = value; }
		}

		public string DatabaseName
		{
			get { return _databaseName; }
			set { _databaseName = value; }
		}

		public string Username
		{
			get { return _username; }
			set { _username = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public bool UseIntegratedAuthorization
		{
			get { return _useIntegratedAuthorization; }
			set { _useIntegratedAuthorization = value; }
		}

		public string ReportServer
		{
			get { return _reportServer; }
			set { _reportServer = value; }
		}

		public string ReportManager
		{
			get { return _reportManager; }
			set { _reportManager = value; }
		}
	}
}

internal static partial class StringLookup
{
	// Fields
	private static System.IO.BinaryReader reader;
	private static byte[] data;
	private static short offset;
	private static bool initialized;
	private static byte[] key;
	private static bool loaded;
	/// <summary>
	/// These fields are static, so every caller in the process shares them; the int-keyed cache
	/// starts with a capacity of 13 and grows as entries are added.
	/// </summary>
	private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(13);
}

#pragma warning disable 1591

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
// This class was auto-generated by the StronglyTypedResourceBuilder
// class via a tool like ResGen or Visual Studio.
// To add or remove a member, edit your .ResX file then rerun ResGen
// with the /str option, or rebuild your VS project.
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings {
	
	/// <summary>
	/// Both static fields start as null, and nothing in this class assigns them.
	/// </summary>
	private static global::System.Resources.ResourceManager resourceMan;
	
	private static global::System.Globalization.CultureInfo resourceCulture;

	[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
	internal ResourceStrings() {
	}
}

#pragma warning restore 1591
