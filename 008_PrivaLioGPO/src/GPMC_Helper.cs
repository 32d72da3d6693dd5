using System;


namespace PrivaLio.GPO
{
	/// <summary>
	/// Define GPO configuration types
	/// </summary>
	public enum GPOConfiguration
	{
		/// <summary>Computer configuration</summary>
		Computer,
		/// <summary>User configuration</summary>
		User,
		/// <summary>A newly created policy (022 GPOAndAgentsInstaller)</summary>
		NewGPO
	}

	/// <summary>
	/// Enumerated type describing the status of the agent distributive.
	/// </summary>
	public enum AgentDistributiveStatus
	{
		/// <summary>The distributive has not changed.</summary>
		NoChange,
		/// <summary>The distributive is new.</summary>
		New,
		/// <summary>The distributive is fresh.</summary>
		Fresh
	}
	
	/// <summary>
	///  Enumerated type platform supported by the deployed installation package.
	/// </summary>
	public enum InstallPackagePlatform
	{
		/// <summary>The package has all the files required to support any Intel 32-bit architecture. </summary>
		Intel = 1282, 
	}

	/// <summary>
	/// Enumerated type specifying how packages are removed.
	/// </summary>
	public enum RemovalMethod
	{
		/// <summary>The package will be removed as soon as possible, if not in use.</summary>
		Immediately,
		/// <summary>The package will be removed only after it is no longer in use. </summary>
		ContinueUse
	}

	/// <summary>
	/// Enumerated type specifying how packages are installed when the computer start-up or user logon.
	/// </summary>
	public enum InstallDeploymentMethod
	{
		/// <summary>The package is published. Advertised packages are installed by the user. </summary>
		Published,
		/// <summary>The package is assigned. Application packages that are installed to computers are automatically advertised during the computer startup process.</summary>
		Assigned,
		/// <summary>The package is removed. </summary>
		Removed,
		/// <summary>The name 019 uses for Assigned.</summary>
		egDEPLOY_ASSIGNED_APPLICATION = Assigned

	}

	/// <summary>
	/// Enumerated type that specifies the user interface displayed to the user during installation.
	/// </summary>
	public enum InstallUiLevel
	{
		/// <summary>No dialog boxes or log windows are displayed during installation.</summary>
		NONE = 2,
		/// <summary>Only dialog boxes (also commonly called modal boxes) and progress bars are displayed during installation.</summary>
		BASIC = 3,
		/// <summary>(This is the default setting.) All installation dialog boxes and messages that are normally displayed, the progress bar, and the log window are displayed during installation.</summary>
		FULL = 5
	}
	
	/// <summary>
	/// Enumerated type defining flags for a Windows Installer package.
	/// </summary>
	[Flags]
	public enum PackageFlags
	{
		/// <summary>The package is a beta 3 package. These packages were deployed using Windows 2000 beta software.</summary>
		PF_BETA3_W2K = 0x00000010,
		/// <summary>The package was automatically installed.</summary>
		PF_AUTO_INSTALL = 0x00000040,
		/// <summary>The name 019 uses for PF_AUTO_INSTALL: installed for every user automatically.</summary>
		egAssignToOneTimePerMachine = PF_AUTO_INSTALL,
		/// <summary>The package is assigned to user and have the Troubleshoot option available in Add/Remove programs.</summary>
		PF_ASSIGNED = 0x00000400,
		/// <summary>The uninstall is missing for this package.</summary>
		PF_UNINSTALL_UNMANAGED = 0x00000004,
		/// <summary>The package is published.</summary>
		PF_PUBLISHED = 0x00000008,
		/// <summary>A package appears in Add/Remove programs.</summary>
		PF_SHOW_ADD_REMOVE = 0x00000020,
		/// <summary>This package is no longer in scope. This flag
		///  will be cleared when the package is again in scope.</summary>
		PF_ORPHANED = 0x00000080,
		/// <summary>The package has been uninstalled by the administrator and is no longer available.</summary>
		PF_TREAT_UNINSTALLED = 0x00000100,
		/// <summary>The package will only be installed to a client whose policy is set to Pilot.</summary>
		PF_PILOT_ONLY = 0x00000200,
		/// <summary>The package has been removed from the domain and will be
		///     removed from clients when their applications are refreshed.</summary>
		PF_ORPHANED_ON_REMOVE = 0x00000800,
		/// <summary>The package will be removed when it is no longer managed.</summary>
		PR_UNINSTALL_ON_REMOVE = 0x00001000,
		/// <summary>All products that the package updates will be upgraded.</summary>
		PF_FULL_INSTALL = 0x00002000,
		/// <summary>No products will be upgraded by this package.</summary>
		PF_UPGRADE = 0x00004000,
		/// <summary>Make it a minimal installation.</summary>
		PF_MINIMAL_UI = 0x00008000,
		/// <summary>Sets up a 32-bit package on 64-bit systems.</summary>
		PF_32_BIT_ONLY = 0x00010000,
		/// <summary>The package can run on any language.</summary>
		PF_ANY_LANGUAGE = 0x00020000,
		/// <summary>The package has upgrade products.</summary>
		PF_HAS_UPGRADES = 0x00040000,
		/// <summary>The package includes a full user interface.</summary>
		PF_FULL_UI = 0x00080000,
		/// <summary>The .class extension will not be installed by this package.</summary>
		PF_PRESERVE_CLASSES = 0x00100000,
		/// <summary>The UNKOWN package.</summary>
		PF_UNKNOWN = 0x40000000
	}
}
